/*
 * Hosts an editable rich text document for the DDocs view on UWP: the renderer builds a Syncfusion
 * rich text box and a status bar that shows the selection's color, size and alignment, loads the
 * view model's document (preferring a matching temp copy) and restores the last stored selection.
 * Plugins drive the editor through MessagingCenter messages that insert text, run editing
 * commands, change color and start reading aloud, and every handler acts on the static Rtb editor.
 * Text-to-speech events then move a word or sentence highlight, using index fields that the read
 * messages reset, while content changes feed the prediction engine and set the shift key state.
 * OnElementChanged must run for a new element before messages can reach the editor, and when an
 * element is removed it saves the temp copy, stores the selection and unsubscribes everything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Xam.Plugin.SimpleColorPicker;
using Syncfusion.UI.Xaml.RichTextBoxAdv;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;
using Matrix.Helpers;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Plugins;
using Matrix.Shared.Plugins.Text;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Matrix.UWP;
using Matrix.UWP.Renderers;
using Matrix.View.Controls.IControls.DDocs;
using Matrix.View.Controls.IControls.PredictionCell;
using RenderDocument = Syncfusion.UI.Xaml.RichTextBoxAdv.SfRichTextBoxAdv;
using WindowsColor = Windows.UI.Color;
using Color = Xamarin.Forms.Color;
using Syncfusion.DocIORenderer;
using Syncfusion.Pdf;
using System.Text.RegularExpressions;
using Matrix.UWP.CustomControls;
using Autofac;
using Matrix.Shared.Models;

[assembly: ExportRenderer(typeof(DDocs), typeof(DDocsRenderer))]
namespace Matrix.UWP.Renderers
{
    /// <summary>
    /// Renderer that gives each DDocs element a new SfRichTextBoxAdvExtensionControl with a toolbar
    /// row above it, and keeps the color, reading-position and document state that the message
    /// handlers share.
    /// </summary>
    public class DDocsRenderer : ViewRenderer<DDocs, SfRichTextBoxAdvExtension>
    {
        /// <summary>
        /// Cast to the concrete UWP engine at construction; Rtb_ContentChanged and
        /// PushPredictedText use it to split the text into words and to request suggestions.
        /// </summary>
        PredictionEngine_UWP _predictionEngine;
        /// <summary>
        /// Resolved once from the Autofac container; its CurrentUser.Name names the per-user folder
        /// under the profiles path where new, saved and PDF files go.
        /// </summary>
        ICurrentStateService CurrentStateService;
        /// <summary>
        /// Position in TextColors used by the FontColor action; it starts at 0, so the first
        /// FontColor press already moves to index 1.
        /// </summary>
        int _colorIndex;
        /// <summary>
        /// Index into Blocks of the paragraph being highlighted word by word; ReadAndHighlightWord
        /// and ReadAndHighlightPhrase reset it to 0.
        /// </summary>
        int _paragraphIndex;
        int _blocksIndex;
        /// <summary>
        /// Character offset inside the current paragraph where the word highlight is placed; it
        /// becomes the third part of the "0;paragraph;offset" position strings.
        /// </summary>
        int _currentOffset;
        /// <summary>
        /// While false, highlight offsets are taken straight from the speech event; once the error
        /// path in OnCurrentReadWordChanged sets it true, offsets are built by adding word lengths
        /// instead. The read messages set it back to false.
        /// </summary>
        bool _changeOffset;

        /// <summary>
        /// Read from the player service on every access, so it always reflects the service's
        /// current helper; StreamTo uses it for UserDocuments, renaming and LastNewDocName.
        /// </summary>
        public TextDocumentsHelper CurrentIControlHelper => AppViewModel.App.PlayerService.CurrentTextDocumentsHelper;
        /// <summary>
        /// Cast from the registered ItextInjector; FillTextEntry reads its shift state and
        /// PushPredictedText injects a cursor move through it.
        /// </summary>
        private TextInjector TextInjectorInstance { get; set; }
        /// <summary>
        /// Set at the end of InitializeElements to the current user's profile folder; PrintToPDF
        /// writes the PDF into it.
        /// </summary>
        private StorageFolder _currentUserDocumentFolder { get; set; }
        /// <summary>
        /// Word list from the most recent PushPredictedText call, with an empty entry appended when
        /// the text ended in a space.
        /// </summary>
        List<string> splittedText { get; set; }
        /// <summary>
        /// Names the parts of a semicolon-separated hierarchical index by their position, so
        /// GetOffsetedTextPosition can pick one to shift; for "0;2;5" the section part is 0, the
        /// block part is 2 and the offset part is 5.
        /// </summary>
        private enum TextHiericalIndex
        {
            SectionIndex,
            BlockIndex,
            OffsetInParagraph
        }
        /// <summary>
        /// Backed by CurrentTextStyleProperty, which is registered without metadata, so it reads
        /// null until something sets it.
        /// </summary>
        public string CurrentTextStyle
        {
            get { return (string)GetValue(CurrentTextStyleProperty); }
            set { SetValue(CurrentTextStyleProperty, value); }
        }
        public static readonly DependencyProperty CurrentTextStyleProperty =
            DependencyProperty.Register("CurrentTextStyle", typeof(string), typeof(DDocsRenderer), null);



        /// <summary>
        /// Defaults to true through its metadata; InitializeElements copies it into
        /// HorizontalMenuStack.IsVisible only when it first creates the stack, so a later change
        /// does not show or hide an existing bar.
        /// </summary>
        public bool IsTextStatusBarVisible
        {
            get { return (bool)GetValue(TextStatusBarVisibilityProperty); }
            set { SetValue(TextStatusBarVisibilityProperty, value); }
        }
        public static readonly DependencyProperty TextStatusBarVisibilityProperty =
            DependencyProperty.Register("IsTextStatusBarVisible", typeof(bool), typeof(DDocsRenderer), new PropertyMetadata(true));
        private Xamarin.Forms.StackLayout HorizontalMenuStack { get; set; }
        private SfRichTextBoxAdvExtensionControl CustomRtbControl { get; set; }
        /// <summary>
        /// Static, so every renderer instance shares one editor reference; each new element in
        /// OnElementChanged replaces it with the newly created control's editor.
        /// </summary>
        public static SfRichTextBoxAdvExtension Rtb { get; set; }
        /// <summary>
        /// Resolved through DependencyService when the renderer is created; supplies the profiles
        /// folder path, file creation and directory lookup.
        /// </summary>
        public IFolderManager FolderManager { get; set; } = DependencyService.Get<IFolderManager>();
        /// <summary>
        /// Set in OnElementChanged; StreamTo and PrintToPDF get the view model from its Context.
        /// </summary>
        DDocs CurrentDDoc { get; set; }
        /// <summary>
        /// Fixed palette of eight colors that the FontColor action steps through in order.
        /// </summary>
        private List<WindowsColor> TextColors { get; set; }
        private Xamarin.Forms.Label TextSizeLabel { get; set; }
        private Xamarin.Forms.Label TextAlignStatusLabel { get; set; }
        /// <summary>
        /// Reads and writes the bound size label's text; TextSizeLabel only exists after
        /// InitializeElements, so using this earlier throws a NullReferenceException.
        /// </summary>
        public string CurrentFontSize
        {
            get => TextSizeLabel.Text;
            set => TextSizeLabel.Text = value;
        }
        private Xamarin.Forms.Frame TextColorFrame { get; set; }
        public IReadOnlyList<StorageFile> UserDocuments { get; private set; }
        ///<summary>
        ///<para>Gets or sets a value indicating whether words should be highlighted.</para>
        ///<para>This property determines whether text-to-speech should highlight a word per time or selected phrase or nothing.</para>
        ///</summary>
        ///<value>
        ///<c>true</c> if words should be highlighted; <c>false</c> otherwise.
        ///</value>
        public bool HighlightWord { get; private set; }
        /// <summary>
        /// True while the text is read sentence by sentence; ReadAllText and Rtb_ContentChanged
        /// return early while it is set, and OnCurrentPhraseEndReached clears it after the last
        /// sentence.
        /// </summary>
        public bool HighlightPhrase { get; private set; }
        /// <summary>
        /// Sentences produced by the split in the ReadAndHighlightPhrase handler;
        /// OnCurrentPhraseEndReached walks through them.
        /// </summary>
        public string[] CurrentSplittedText { get; private set; }
        /// <summary>
        /// Index of the sentence being spoken; the phrase message does not reset it, so a new
        /// phrase reading starts from this stored value, which returns to 0 only after the last
        /// sentence ends.
        /// </summary>
        public int CurrentSplittedTextIndex { get; private set; }
        /// <summary>
        /// Snapshot of the document's sections, taken when word highlighting starts.
        /// </summary>
        SectionAdvCollection Sections { get; set; }
        /// <summary>
        /// Blocks of the first section only; word highlighting addresses paragraphs by their index
        /// in this collection and always uses section 0 in its position strings.
        /// </summary>
        public BlockAdvCollection Blocks { get; private set; }
        public ParagraphAdv CurrentParagraph { get; private set; }
        /// <summary>
        /// Resolves the state service on every read, so the settings of the current user at that
        /// moment are used.
        /// </summary>
        private UserSettings _userSettings => Matrix.App.Container.Resolve<ICurrentStateService>().CurrentUserSettings;

        /// <summary>
        /// Resolves the services the handlers need and fills the color palette; it does not touch
        /// Rtb, which is created later in OnElementChanged.
        /// </summary>
        public DDocsRenderer() : base()
        {
            CurrentStateService = Matrix.App.Container.Resolve<ICurrentStateService>();
            // The property is still null at construction, so this always creates an empty list.
            splittedText = splittedText ?? new List<string>();
            // An explicit cast, so a registered ItextInjector of another type throws
            // InvalidCastException here.
            TextInjectorInstance = (TextInjector)DependencyService.Get<ItextInjector>();
            _predictionEngine = (PredictionEngine_UWP)DependencyService.Get<IPredictionEngine>();
            _colorIndex = 0;
            TextColors = TextColors ?? new List<WindowsColor>() {
                WindowsColor.FromArgb(255, 0, 0, 0),     // Black
                WindowsColor.FromArgb(255, 7, 11,255),   //Blue
                WindowsColor.FromArgb(255, 255,0, 55),    //Red
                WindowsColor.FromArgb(255, 255,229, 0),  //Yellow
                WindowsColor.FromArgb(255, 255,165,0),   //Orange
                WindowsColor.FromArgb(255, 34,196,5),    //Green
                WindowsColor.FromArgb(255, 196, 25, 173),    //Purple
                WindowsColor.FromArgb(255, 33, 229, 255)         //Cyan
            };
        }

        /// <summary>
        /// Handles both sides of an element swap inside one try block: the old element's document
        /// and selection are stored and its handlers removed, then a new editor is built, loaded
        /// and wired for the new element. Any exception is caught and ignored.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<DDocs> e)
        {
            base.OnElementChanged(e);

            try
            {
                if (e.OldElement != null)
                {

                    if (e.OldElement is DDocs oldDDocs)
                    {
                        DDocsViewModel dDocsVM = oldDDocs.Context as DDocsViewModel;
                        if (dDocsVM.CurrentIControlHelper.TempDocument != null)
                        {
                            // Writes the current editor contents into the temp document, which the
                            // next OnElementChanged loads when its name matches the current
                            // document.
                            Rtb.Save(dDocsVM.CurrentIControlHelper.TempDocument as StorageFile);
                        }
                        // The selection is kept as hierarchical index strings so LoadDocAsync can
                        // rebuild it in the reloaded document.
                        dDocsVM.CurrentIControlHelper.Start = Rtb.Selection.Start.HierarchicalIndex;
                        dDocsVM.CurrentIControlHelper.End = Rtb.Selection.End.HierarchicalIndex;
                    }
                    //Unsubscribe
                    UnsubscribeFromMessaging();
                    if (Rtb != null)
                        Rtb.ContentChanged -= Rtb_ContentChanged;
                    // The same handler delegates added for the new element are removed here, so
                    // speech events stop reaching this renderer.
                    DependencyService.Get<ITextToSpeech>().CurrentReadWordChanged -= OnCurrentReadWordChanged;
                    DependencyService.Get<ITextToSpeech>().CurrentPhraseEndReached -= OnCurrentPhraseEndReached;
                    DependencyService.Get<ITextToSpeech>().StopSpeech();
                    // Not awaited; the cursor is hidden about 500 ms later, and only in key
                    // interaction mode.
                    HideCursor(500);


                }
                //Set_UWP_Element
                if (e.NewElement is DDocs newDDocs)
                {
                    DDocsViewModel dDocsVM = newDDocs.Context as DDocsViewModel;
                    // A new control and editor are made for every new element, and the static Rtb
                    // is pointed at the new editor before anything loads into it.
                    CustomRtbControl = new SfRichTextBoxAdvExtensionControl();
                    Rtb = CustomRtbControl.Rtb;

                    // The temp file is used only when its name is the current document's display
                    // name plus "_temp.docx"; for a current file "Letter.docx" the temp copy must
                    // be named "Letter_temp.docx", otherwise the current document itself is
                    // loaded.
                    if (dDocsVM.CurrentIControlHelper.TempDocument is StorageFile tempFile && dDocsVM.CurrentIControlHelper.CurrentDocument is StorageFile currentFile
                        && tempFile.Name == currentFile.DisplayName + "_temp" + ".docx")
                    {
                        // Not awaited, so the rest of the setup continues while the file loads.
                        LoadDocAsync(dDocsVM, tempFile);
                    }
                    else if (dDocsVM.CurrentIControlHelper.CurrentDocument is StorageFile document)
                    {
                        LoadDocAsync(dDocsVM, document);
                    }
                    // Subscribed on every new editor; this handler drives shift state and word
                    // prediction.
                    Rtb.ContentChanged += Rtb_ContentChanged;
                    // The toolbar and editor are added to the DDocs here; a reused DDocs that already
                    // has children has them replaced, so the new editor is the one shown.
                    if (newDDocs.Children.Any())
                    {
                        newDDocs.Children.Clear();
                        HorizontalMenuStack?.Children.Clear();
                    }
                    if (!newDDocs.Children.Any())
                    {
                        // Builds or reuses the toolbar and binds its labels to the new editor
                        // before the toolbar is placed.
                        InitializeElements(Rtb);

                        // The toolbar goes at position (0, 0) and the editor's Forms view at (0,
                        // 1) of the DDocs children.
                        newDDocs.Children.Add(HorizontalMenuStack, 0, 0);
                        newDDocs.Children.Add(CustomRtbControl.ToView(), 0, 1);
                    }
                    CurrentDDoc = newDDocs;
                    // Speech events and plugin messages are connected last, after Rtb and
                    // CurrentDDoc are set, because every handler uses them.
                    DependencyService.Get<ITextToSpeech>().CurrentReadWordChanged += OnCurrentReadWordChanged;
                    DependencyService.Get<ITextToSpeech>().CurrentPhraseEndReached += OnCurrentPhraseEndReached;
                    SubscribeToMessaging();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Loads the file into Rtb, then restores the stored selection, applies the last chosen
        /// text color and requests focus. Errors at any step are caught and ignored, so a failed
        /// load leaves the editor as it was.
        /// </summary>
        async Task LoadDocAsync(DDocsViewModel dDocsVM, object documentFile)
        {
            try
            {
                await Rtb.LoadAsync(documentFile as StorageFile);

                if ((dDocsVM?.CurrentIControlHelper.Start != null))
                {
                    if (dDocsVM?.CurrentIControlHelper.End != null)
                    {
                        // Both stored indexes must resolve in the loaded document; a selection
                        // stored for a different or longer document would otherwise fail here, and
                        // then no selection is restored.
                        if (Rtb.Document.GetTextPosition(dDocsVM.CurrentIControlHelper.Start) != null &&
                          Rtb.Document.GetTextPosition(dDocsVM.CurrentIControlHelper.End) != null)
                        {

                            Rtb.Selection.Select(Rtb.Document.GetTextPosition(dDocsVM.CurrentIControlHelper.Start),
                            Rtb.Document.GetTextPosition(dDocsVM.CurrentIControlHelper.End));
                        }

                    }

                }
                // SetcoloerToSelectedtext
                var helper = dDocsVM.CurrentIControlHelper as TextDocumentsHelper;
                if (helper != null)
                {
                    // Reapplies the last chosen color to the selection so new typing continues in
                    // it; SetCustomTextColor also writes the same color back to the helper.
                    SetCustomTextColor(Color.FromHex(helper.LastSelectedTextColorHex));
                }
                // SetFocus does not need a sender; focusing here makes the editor show its caret
                // after loading.
                SetFocus(null);// Make the focus to be painted this solve the problem of cursor robblems
            }

            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Only in key interaction mode, after waiting the given milliseconds, the window's pointer
        /// cursor is set to null so the mouse pointer disappears.
        /// </summary>
        async Task HideCursor(int time)
        {
            if (_userSettings.GridInteractionType == GridInteractionType.Keys)
            {
                await Task.Delay(time);
                Windows.UI.Xaml.Window.Current.CoreWindow.PointerCursor = null; //sets cusror invisible
            }
        }
        /// <summary>
        /// Registers every plugin message this renderer reacts to; each must have a matching call
        /// in UnsubscribeFromMessaging with the same sender and argument types.
        /// </summary>
        public void SubscribeToMessaging()
        {
            MessagingCenter.Subscribe<PluginBase>(this, "SetFocus", s =>
      {
          SetFocus(s);
      });
            // Cell text, plain text and shift-related text all go through FillTextEntry, so they
            // are inserted the same way.
            MessagingCenter.Subscribe<PluginBase, string>(this, "PushCellText", (s, args) =>
            {
                FillTextEntry(s, args);
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "PushText", (s, args) =>
            {
                FillTextEntry(s, args);
            });
            MessagingCenter.Subscribe<PluginBase, string>(this, "PushShiftRelatedText", (s, args) =>
            {
                FillTextEntry(s, args);
            });
            MessagingCenter.Subscribe<PluginBase, string>(this, "EditText", (s, a) =>
            {
                ActionOnDocument(s, a);
            });
            // Also named "PushText", but MessagingCenter tells the two apart by sender type, so a
            // prediction cell's word goes to PushPredictedText instead of FillTextEntry.
            MessagingCenter.Subscribe<PredictionCellViewModel>(this, "PushText", (s) =>
            {
                PushPredictedText(s.WordToDisplay);
            });
            // Clears both highlight modes, so ReadAllText speaks the whole text without moving any
            // selection.
            MessagingCenter.Subscribe<PluginBase>(this, "Read", (s) =>
            {
                HighlightWord = false;
                HighlightPhrase = false;
                ReadAllText(s);
            });
            MessagingCenter.Subscribe<PluginBase>(this, "ReadAndHighlightWord", (s) =>
            {
                // Resets the word-highlight cursor to the first paragraph at offset 0 before
                // speech starts raising word events.
                _paragraphIndex = 0;
                _currentOffset = 0;
                _changeOffset = false;
                try
                {
                    Sections = Rtb.Document.Sections;
                    // When the document has no sections, Blocks keeps the value from any earlier
                    // reading.
                    if (Sections.Any() && Sections.Count >= 1)
                    {
                        Blocks = Sections.First().Blocks;
                    }
                    HighlightWord = true;
                    HighlightPhrase = false;
                    ReadAllText(s);
                }
                catch (Exception)
                {

                }


            });
            // Starts sentence-by-sentence reading; OnCurrentPhraseEndReached then advances one
            // sentence per finished phrase.
            MessagingCenter.Subscribe<PluginBase>(this, "ReadAndHighlightPhrase", (s) =>
            {
                _paragraphIndex = 0;
                _currentOffset = 0;
                _changeOffset = false;

                HighlightWord = false;
                HighlightPhrase = true;
                // Splits after '.', '!' or '?' followed by whitespace; the lookbehind keeps the
                // punctuation with its sentence, so "Hi. How are you? Fine" gives "Hi.", "How are
                // you?" and "Fine".
                CurrentSplittedText = Regex.Split(GetAllText(), @"(?<=[\.!\?])\s+");

                ReadAndHighlightPhrase(CurrentSplittedTextIndex);

            });
            // Only a TextPlugin sender carrying a Forms color reaches this handler.
            MessagingCenter.Subscribe<TextPlugin, Color>(this, "SetCustomTextColor", (s, o) =>
            {
                SetCustomTextColor(o);
            });
        }
        /// <summary>
        /// Converts the Forms color to a Windows color channel by channel with
        /// ColorPickerUtils.ToByte, applies it to the current selection and stores its hex form on
        /// the view model's helper, where LoadDocAsync reads it back.
        /// </summary>
        void SetCustomTextColor(Color xamarinColor)
        {
            WindowsColor customColor = Windows.UI.Color.FromArgb(ColorPickerUtils.ToByte(xamarinColor.A),
                                        ColorPickerUtils.ToByte(xamarinColor.R),
                                        ColorPickerUtils.ToByte(xamarinColor.G),
                                        ColorPickerUtils.ToByte(xamarinColor.B));
            Rtb.Selection.CharacterFormat.FontColor = customColor;
            //Fir DDocs saving the last color seleceted
            if (Element?.BindingContext is DDocsViewModel viewModel)
            {
                var helper = viewModel.CurrentIControlHelper as TextDocumentsHelper;
                if (helper != null)
                {
                    helper.LastSelectedTextColorHex = xamarinColor.ToHex();
                }
            }

        }

        /// <summary>
        /// Clears the sender's CanDoInjection flag, focuses the editor and inserts the text one
        /// character at a time at the selection. An empty string inserts nothing and leaves the
        /// shift state alone; any error stops the insertion silently.
        /// </summary>
        void FillTextEntry(PluginBase sender, string text)
        {
            try
            {
                sender.CanDoInjection = false;
                Rtb.Focus(FocusState.Pointer);// Make the focus to be painted this solve the problem of cursor robblems.. CursorLufRichTextBox
                char[] charArray = text.ToCharArray();
                for (int i = 0; i < charArray.Length; i++)
                {
                    var c = charArray[i];
                    if (i == 0)
                    {
                        // Checked only before the first character: a Dormant shift state is moved
                        // to Idle, so the automatic capital from Rtb_ContentChanged applies to one
                        // inserted string only.
                        if (TextInjectorInstance.CurrentShiftKeyState == PluginExecutionState.Dormant)
                        {//Uppercase
                            AppViewModel.App.PlayerService.SetCurrentShiftKeyState(PluginExecutionState.Idle);
                        }
                    }

                    Rtb.Selection?.InsertText(c.ToString());
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Mirrors SubscribeToMessaging exactly; a subscription left out here would keep the old
        /// renderer receiving messages after its element is gone.
        /// </summary>
        public void UnsubscribeFromMessaging()
        {
            MessagingCenter.Unsubscribe<PluginBase>(this, "SetFocus");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "PushCellText");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "PushText");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "PushShiftRelatedText");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "EditText");
            MessagingCenter.Unsubscribe<PredictionCellViewModel>(this, "PushText");
            MessagingCenter.Unsubscribe<PluginBase>(this, "Read");
            MessagingCenter.Unsubscribe<PluginBase>(this, "ReadAndHighlightWord");
            MessagingCenter.Unsubscribe<PluginBase>(this, "ReadAndHighlightPhrase");
            MessagingCenter.Unsubscribe<TextPlugin, Color>(this, "SetCustomTextColor");
        }

        /// <summary>
        /// Builds the status bar: translated captions for color, size and alignment, each followed
        /// by a value bound to the editor's selection, then resolves the user's document folder.
        /// The frame, size label and stack are created once and reused by later calls, while the
        /// caption labels and alignment label are new each time.
        /// </summary>
        public async void InitializeElements(SfRichTextBoxAdvExtension rtb)
        {
            var t = Xamarin.Forms.Application.Current.Resources["TranslateConverter"] as TranslateConverter;
            // New text typed at the start gets size 34 unless the loaded document's formatting at
            // the caret says otherwise.
            rtb.Selection.CharacterFormat.FontSize = 34;
            Xamarin.Forms.Label textColorLabel = new Xamarin.Forms.Label { Text = t.Convert("Color", null, null, null).ToString(), FontSize = 20, TextColor = Color.WhiteSmoke, VerticalOptions = LayoutOptions.Center };
            if (TextColorFrame == null)
            {
                // Created only once; its background follows the selection's font color through
                // FontColorConverter.
                TextColorFrame = new Xamarin.Forms.Frame()
                {
                    HeightRequest = 2,
                    WidthRequest = 2,
                    CornerRadius = 10,
                    BorderColor = Color.LightSteelBlue,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Xamarin.Forms.Thickness(0, 5, 0, 5)
                };
                TextColorFrame.SetBinding(Xamarin.Forms.Frame.BackgroundColorProperty, new Xamarin.Forms.Binding
                {
                    Source = rtb,
                    Path = "Selection.CharacterFormat.FontColor",
                    Mode = BindingMode.OneWay,
                    Converter = new FontColorConverter()
                });
            }

            Xamarin.Forms.Label textSizeLabel = new Xamarin.Forms.Label { Text = t.Convert("Size", null, null, null).ToString(), FontSize = 20, TextColor = Color.WhiteSmoke, VerticalOptions = LayoutOptions.Center };
            TextSizeLabel = TextSizeLabel ?? new Xamarin.Forms.Label
            {
                TextColor = Color.WhiteSmoke,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 20,
                FontAttributes = FontAttributes.Bold
            };
            // Rebound on every call, so the size label follows whichever editor was passed in
            // last.
            TextSizeLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Xamarin.Forms.Binding
            {
                Source = rtb,
                Path = "Selection.CharacterFormat.FontSize",
                Mode = BindingMode.OneWay,
                Converter = new FontSizeConverter()
            });

            Xamarin.Forms.Label textAlignLabel = new Xamarin.Forms.Label { Text = t.Convert("Alignment", null, null, null).ToString(), FontSize = 20, TextColor = Color.WhiteSmoke, VerticalOptions = LayoutOptions.Center };
            TextAlignStatusLabel = new Xamarin.Forms.Label
            {
                TextColor = Color.WhiteSmoke,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 20,
                FontAttributes = FontAttributes.Bold
            };
            // The alignment value is shown through TranslateConverter, so it appears as translated
            // text rather than the raw enumeration name.
            TextAlignStatusLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Xamarin.Forms.Binding
            {
                Source = rtb,
                Path = "Selection.ParagraphFormat.TextAlignment",
                Mode = BindingMode.OneWay,
                Converter = new TranslateConverter()
            });



            // IsVisible comes from IsTextStatusBarVisible only on first creation; later calls add
            // the new labels to the existing stack.
            HorizontalMenuStack = HorizontalMenuStack ?? new Xamarin.Forms.StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 30,
                HeightRequest = 40,
                BackgroundColor = Color.FromHex("#1b2e40"),
                Padding = new Xamarin.Forms.Thickness(2, 2, 2, 0),
                Margin = new Xamarin.Forms.Thickness(5, 5, 5, 5),
                IsVisible = IsTextStatusBarVisible
            };
            HorizontalMenuStack.Children.Add(textColorLabel);

            HorizontalMenuStack.Children.Add(TextColorFrame);

            HorizontalMenuStack.Children.Add(textSizeLabel);

            HorizontalMenuStack.Children.Add(TextSizeLabel);

            HorizontalMenuStack.Children.Add(textAlignLabel);

            HorizontalMenuStack.Children.Add(TextAlignStatusLabel);
            // Awaited last, so the folder is only available after the toolbar is built; PrintToPDF
            // depends on it.
            _currentUserDocumentFolder = await StorageFolder.GetFolderFromPathAsync(Path.Combine(FolderManager.GetDocumentsMatrixProfilesFolderPath(), CurrentStateService.CurrentUser.Name));
        }
        /// <summary>
        /// Returns the editor's readable text, or an empty string if reading it throws.
        /// </summary>
        string GetAllText()
        {
            try
            {
                return Rtb.ReadableText;
            }
            catch (Exception)
            {

                return string.Empty;
            }

        }
        /// <summary>
        /// Focuses the editor through its dispatcher on the UI thread, and does nothing while the
        /// main page is busy; errors are ignored.
        /// </summary>
        public async void SetFocus(PluginBase sender)
        {
            try
            {
                if (!Xamarin.Forms.Application.Current.MainPage.IsBusy)
                {

                    await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                    {
                        Rtb.Focus(FocusState.Pointer);
                    });
                }
            }
            catch (Exception)
            {
            }


        }
        /// <summary>
        /// Runs one editing command named by the parameter. CanDoInjection starts true and each
        /// recognised command sets it false, so an unknown parameter, or a move that finds nothing
        /// to do, leaves it true. Any exception is shown in an alert with its message and stack
        /// trace.
        /// </summary>
        public async void ActionOnDocument(PluginBase sender, string parameter)
        {
            sender.CanDoInjection = true;
            try
            {
                Rtb.Focus(FocusState.Pointer);
                switch (parameter)
                {
                    // Creates "New_" plus a timestamp ".docx" in the user's folder, makes it the
                    // current document and loads it; LastNewDocName lets StreamTo clear the marker
                    // once this file has been saved.
                    case "New":
                        {
                            sender.CanDoInjection = false;

                            string userDocumentFolderPath = Path.Combine(FolderManager.GetDocumentsMatrixProfilesFolderPath(), CurrentStateService.CurrentUser.Name);
                            string discriminator = getDateTimeDiscriminator();
                            string newFileName = $"New_{discriminator}.docx";
                            var newFile = await FolderManager.CreateFileAsync(userDocumentFolderPath, newFileName);

                            if (Element?.BindingContext is DDocsViewModel viewmodel)
                            {
                                viewmodel.CurrentIControlHelper.CurrentDocument = newFile;
                                LoadDocAsync(viewmodel, newFile);
                                viewmodel.CurrentIControlHelper.LastNewDocName = newFileName;
                            }
                        }
                        break;
                    case "Save":
                        sender.CanDoInjection = false;
                        // Not awaited, so the command returns while saving continues; Print below
                        // awaits the save before converting.
                        StreamTo("Docx");
                        break;
                    case "Print":
                        sender.CanDoInjection = false;
                        await StreamTo("Docx");
                        PrintToPDF();
                        break;
                    case "Copy":
                        sender.CanDoInjection = false;
                        Rtb.CopyCommand.Execute(null);
                        break;
                    case "Paste":
                        sender.CanDoInjection = false;
                        Rtb.PasteCommand.Execute(null);
                        break;
                    case "Cut":
                        sender.CanDoInjection = false;
                        Rtb.CutCommand.Execute(null);
                        break;
                    case "Bold":
                        sender.CanDoInjection = false;
                        // Sets the opposite of the current bold state of the selection; Italic
                        // below works the same way.
                        Rtb.Selection.CharacterFormat.Bold = Rtb.Selection.CharacterFormat.Bold == false;
                        break;
                    case "Italic":
                        sender.CanDoInjection = false;
                        Rtb.Selection.CharacterFormat.Italic = Rtb.Selection.CharacterFormat.Italic == false;
                        break;
                    case "Underline":
                        sender.CanDoInjection = false;
                        // Any underline style other than None is switched to None, and None
                        // becomes Single.
                        Rtb.Selection.CharacterFormat.Underline = Rtb.Selection.CharacterFormat.Underline == Underline.None ? Underline.Single : Underline.None;
                        break;
                    case "AlignLeft":
                        sender.CanDoInjection = false;
                        Rtb.Selection.ParagraphFormat.TextAlignment = Windows.UI.Xaml.TextAlignment.Left;
                        break;
                    case "AlignCenter":
                        sender.CanDoInjection = false;
                        Rtb.Selection.ParagraphFormat.TextAlignment = Windows.UI.Xaml.TextAlignment.Center;
                        break;
                    case "AlignRight":
                        sender.CanDoInjection = false;
                        Rtb.Selection.ParagraphFormat.TextAlignment = Windows.UI.Xaml.TextAlignment.Right;
                        break;
                    case "FontSizeUp":
                        sender.CanDoInjection = false;
                        // Equal trimmed lengths are taken to mean the whole text is selected; then
                        // the inlines of every paragraph in each section are enlarged.
                        if (Rtb.Text?.Trim().Length == Rtb.Selection.Text?.Trim().Length)
                        {
                            //All the text was selected
                            foreach (var section in Rtb.Document.Sections)
                            {
                                foreach (var block in section.Blocks)
                                {
                                    if (block is ParagraphAdv paragraph)
                                    {
                                        for (int i = 0; i < paragraph.Inlines.Count; i++)
                                        {
                                            // Every inline grows by 2 points, with no upper limit,
                                            // so mixed sizes keep their differences.
                                            paragraph.Inlines[i].CharacterFormat.FontSize += 2;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // For a partial selection the size grows only when above 1; for
                            // example 34 becomes 36.
                            if (Rtb.Selection.CharacterFormat.FontSize > 1)
                            {
                                Rtb.Selection.CharacterFormat.FontSize += 2;
                            }
                        }
                        break;
                    case "FontSizeDown":
                        sender.CanDoInjection = false;
                        // The same trimmed-length comparison as FontSizeUp decides whether the
                        // whole document is changed.
                        if (Rtb.Selection.Text?.Trim().Length == Rtb.Text?.Trim().Length)
                        {
                            //All the text was selected: the inlines of every paragraph are made smaller
                            foreach (var section in Rtb.Document.Sections)
                            foreach (var paragraph in section.Blocks.OfType<ParagraphAdv>())
                            for (int i = 0; i < paragraph.Inlines.Count; i++)
                            {
                                var inline = paragraph.Inlines[i];
                                // Each inline loses 2 points but never goes below 1; 3 becomes 1
                                // and 2 is clamped from 0 to 1.
                                var value = inline.CharacterFormat.FontSize - 2;
                                if (value < 1)
                                {
                                    value = 1;
                                }
                                inline.CharacterFormat.FontSize = value;
                            }
                        }
                        else
                        {
                            // A selection at size 1 or below is left unchanged; 34 becomes 32, and
                            // 2 is clamped from 0 to 1.
                            if (Rtb.Selection.CharacterFormat.FontSize > 1)
                            {
                                var value = Rtb.Selection.CharacterFormat.FontSize - 2;
                                if (value < 1)
                                {
                                    value = 1;
                                }

                                Rtb.Selection.CharacterFormat.FontSize = value;
                            }

                        }

                        break;
                    case "FontColor":
                        sender.CanDoInjection = false;

                        // Steps to the next palette entry and wraps after the last; with eight
                        // colors, index 7 goes back to 0.
                        if (_colorIndex < TextColors.Count - 1)
                        {
                            _colorIndex += 1;
                        }
                        else
                        {
                            _colorIndex = 0;
                        }
                        WindowsColor textColor = TextColors[_colorIndex];

                        Rtb.Selection.CharacterFormat.FontColor = textColor;

                        //Fir DDocs saving the last color seleceted
                        if (Element?.BindingContext is DDocsViewModel viewModel)
                        {
                            var helper = viewModel.CurrentIControlHelper as TextDocumentsHelper;
                            if (helper != null)
                            {
                                // Stored as #RRGGBB without alpha; the Blue entry (7, 11, 255) is
                                // saved as "#070BFF", which Color.FromHex reads back in
                                // LoadDocAsync.
                                helper.LastSelectedTextColorHex = string.Format("#{0:X2}{1:X2}{2:X2}", textColor.R, textColor.G, textColor.B);
                            }
                        }

                        break;
                    case "InsertTable":
                        sender.CanDoInjection = false;
                        Rtb.InsertTableCommand.Execute(null);
                        break;
                    case "DeleteTable":
                        sender.CanDoInjection = false;
                        Rtb.DeleteTableCommand.Execute(null);
                        break;
                    case "InsertRow":
                        sender.CanDoInjection = false;
                        Rtb.InsertRowCommand.Execute(null);
                        break;
                    case "DeleteRow":
                        sender.CanDoInjection = false;
                        Rtb.DeleteRowCommand.Execute(null);
                        break;
                    case "InsertColumn":
                        sender.CanDoInjection = false;
                        Rtb.InsertColumnCommand.Execute(null);
                        break;
                    case "DeleteColumn":
                        sender.CanDoInjection = false;
                        Rtb.DeleteColumnCommand.Execute(null);
                        break;
                    case "Undo":
                        sender.CanDoInjection = false;
                        Rtb.UndoCommand.Execute(null);
                        break;
                    case "Redo":
                        sender.CanDoInjection = false;
                        Rtb.RedoCommand.Execute(null);
                        break;
                    case "InsertPicture":
                        sender.CanDoInjection = false;
                        Rtb.InsertPictureCommand.Execute(null);
                        break;
                    case "SelectAll":
                        sender.CanDoInjection = false;
                        Rtb.SelectAllCommand.Execute(null);
                        break;
                    case "Tab":
                        sender.CanDoInjection = false;
                        // Tab is inserted as four spaces, not a tab character.
                        Rtb.Selection?.InsertText("    ");
                        break;
                    case "Space":
                        sender.CanDoInjection = false;
                        Rtb.Selection?.InsertText(" ");
                        break;
                    case "DeleteAll":
                        sender.CanDoInjection = false;
                        // Selects the whole document first so the delete command removes
                        // everything.
                        Rtb.SelectAllCommand.Execute(null);
                        Rtb.DeleteCommand.Execute(null);
                        break;
                    case "Home":
                        sender.CanDoInjection = false;
                        // Selecting the same position as start and end collapses the selection
                        // into a caret at the document start; End does the same at the document
                        // end.
                        var documentStart = Rtb.Document.DocumentStart;
                        Rtb.Selection.Select(documentStart, documentStart);
                        break;
                    case "End":
                        sender.CanDoInjection = false;
                        var documentEnd = Rtb.Document.DocumentEnd;
                        Rtb.Selection.Select(documentEnd, documentEnd);
                        break;
                    case "Enter":
                        sender.CanDoInjection = false;
                        // Inserts a line break at the selection.
                        Rtb.Selection.InsertBreak(BreakType.NewLine);
                        break;
                    case "PreviousWord":
                        sender.CanDoInjection = false;
                        // Keeps the caret's index string so the move can be detected by comparing
                        // strings: an unchanged string means MoveToWordStart did not move.
                        TextPosition prevTextPosition = Rtb.Document.GetTextPosition(Rtb.Selection.Start.HierarchicalIndex);
                        string elementIndexPrevWordStart = Rtb.Selection.Start.HierarchicalIndex;
                        prevTextPosition.MoveToWordStart();
                        if (elementIndexPrevWordStart != prevTextPosition.HierarchicalIndex)
                        {
                            TextPosition prev = Rtb.Document.GetTextPosition(prevTextPosition.HierarchicalIndex);
                            Rtb.Selection.Select(prevTextPosition, prevTextPosition);
                            Rtb.Focus(FocusState.Programmatic);
                            string text = Rtb.Selection.Text;
                        }
                        else
                        {
                            sender.CanDoInjection = true; //onthe start we cannot do anything
                        }
                        break;
                    case "NextWord":
                        sender.CanDoInjection = false;

                        TextPosition nextTextPosition = Rtb.Document.GetTextPosition(Rtb.Selection.Start.HierarchicalIndex);
                        string elementIndexNextWordStart = Rtb.Selection.Start.HierarchicalIndex;
                        // Same pattern as PreviousWord, but the position moves to the end of the
                        // current word.
                        nextTextPosition.MoveToWordEnd();
                        if (elementIndexNextWordStart != nextTextPosition.HierarchicalIndex)
                        {
                            TextPosition next = Rtb.Document.GetTextPosition(nextTextPosition.HierarchicalIndex);
                            Rtb.Selection.Select(next, next);
                            Rtb.Focus(FocusState.Programmatic);
                            string text = Rtb.Selection.Text;
                        }
                        else
                        {
                            sender.CanDoInjection = true; //onthe start we cannot do anything
                        }
                        break;
                    case "DeleteWord":
                        sender.CanDoInjection = false;
                        // When the caret is inside or after a word, selects from that word's start
                        // to its end and deletes it.
                        TextPosition delTextPositionStart = Rtb.Document.GetTextPosition(Rtb.Selection.Start.HierarchicalIndex);
                        string elementIndexDelWordStart = Rtb.Selection.Start.HierarchicalIndex;
                        delTextPositionStart.MoveToWordStart();
                        if (elementIndexDelWordStart != delTextPositionStart.HierarchicalIndex)
                        {
                            TextPosition delTextPositionEnd = Rtb.Document.GetTextPosition(delTextPositionStart.HierarchicalIndex);
                            delTextPositionEnd.MoveToWordEnd();
                            Rtb.Selection.Select(delTextPositionStart, delTextPositionEnd);
                            Rtb.Selection.Delete();
                        }
                        else
                        {
                            // When the caret already sits at a word start, sends keystrokes
                            // instead in the background: Ctrl+Shift+Left in SendKeys notation to
                            // select the previous word, then Backspace, with 50 ms pauses. It is
                            // not awaited.
                            Task.Run(async () =>
                            {
                                await Task.Delay(50);
                                await ConsoleLinker.Instance.InjectShortcutUsingSendKeys(new[] { "^", "+", "{LEFT}" });
                                await Task.Delay(50);
                                await ConsoleLinker.Instance.InjectShortcutUsingSendKeys(new[] { "{BACKSPACE}" });
                            });
                        }
                        break;
                    case "Del":
                        sender.CanDoInjection = false;
                        // Moves the selection end back one character in its paragraph; an end of
                        // "0;3;10" becomes "0;3;9", and at offset 0 the result "0;3;-1" does not
                        // resolve, so the else branch runs.
                        var elementIndex = GetOffsetedTextPosition(Rtb.Selection.End, -1, TextHiericalIndex.OffsetInParagraph);
                        if (Rtb.Document.GetTextPosition(elementIndex) != null)
                        {
                            Rtb.Selection.Select(Rtb.Selection.Start, Rtb.Document.GetTextPosition(elementIndex));
                            Rtb.Selection.Delete();
                        }
                        else
                        {
                            sender.CanDoInjection = true; //onthe start we cannot do anything
                        }



                        break;
                    case "DocumentsUp":
                        sender.CanDoInjection = false;
                        // Scrolls the editor vertically by 300 units, negative upwards;
                        // DocumentsDown uses the positive value.
                        Rtb.DoVerticalScroll(-300);
                        break;
                    case "DocumentsDown":
                        sender.CanDoInjection = false;
                        Rtb.DoVerticalScroll(300);

                        break;
                }
            }
            catch (Exception ex)
            {
                // A null message is replaced by an empty string for the alert title.
                await Matrix.MainPage.DisplayAlert(ex.Message ?? "", (ex.StackTrace) + " ", "Ok");
            }

        }
        /// <summary>
        /// Builds a timestamp from DateTime.Now in the current culture's format, with spaces turned
        /// into underscores and slashes and colons removed; other separators the culture uses stay
        /// in the result.
        /// </summary>
        string getDateTimeDiscriminator() => DateTime.Now.ToString().Replace(" ", "_").Replace("/", "").Replace(":", "");
        /// <summary>
        /// Creates or replaces "&lt;fileName&gt;.pdf" in the given folder, truncates it and writes
        /// the whole buffer. The output stream must be a MemoryStream, because its buffer is copied
        /// with ToArray.
        /// </summary>
        private async void SavePDF(Stream outputStream, StorageFolder userDocumentFolder, string fileName)
        {
            //Create file in the user document folder
            StorageFile file = await userDocumentFolder.CreateFileAsync(fileName + ".pdf", CreationCollisionOption.ReplaceExisting);
            //Opens new PDF file with write permission.
            if (file != null)
            {
                var fileStream = await file.OpenAsync(FileAccessMode.ReadWrite);
                //get stream from file and write
                Stream pdfStream = fileStream.AsStreamForWrite();
                pdfStream.SetLength(0);
                pdfStream.Write((outputStream as MemoryStream).ToArray(), 0, (int)outputStream.Length);
                pdfStream.Flush();
                pdfStream.Dispose();
                fileStream.Dispose();
            }


        }
        /// <summary>
        /// Opens a stream on the current document, passes it to DocIORenderer.ConvertToPDF, saves
        /// the resulting PDF into a memory stream and hands that to SavePDF, which names the PDF
        /// after the document's display name in the user folder.
        /// </summary>
        async void PrintToPDF()
        {
            DocIORenderer documentRenderer = new DocIORenderer();

            DDocsViewModel viewModel = CurrentDDoc.Context as DDocsViewModel;
            var dest = viewModel.CurrentIControlHelper.CurrentDocument as StorageFile;

            using (var output = await dest.OpenStreamForWriteAsync())
            {
                //Converting syncFusion to pdfDocument
                PdfDocument pdfDocument = documentRenderer.ConvertToPDF(output);
                documentRenderer.Dispose();

                //Saving to PDF format
                MemoryStream outputPdfStream = new MemoryStream();
                pdfDocument.Save(outputPdfStream);
                pdfDocument.Close();

                //Method where save happens to file 
                outputPdfStream.Position = 0;
                SavePDF(outputPdfStream, _currentUserDocumentFolder, dest.DisplayName);
            }
        }
        /// <summary>
        /// Splits a hierarchical index on ';', adds the offset to the part chosen by indexType and
        /// joins the parts again; "0;4;7" with -1 on OffsetInParagraph gives "0;4;6". A part that
        /// is not a number parses as 0 before the offset is added.
        /// </summary>
        string GetOffsetedTextPosition(TextPosition currentCaretPosition, int offset, TextHiericalIndex indexType)
        {
            var hierarchicalIndex = currentCaretPosition.HierarchicalIndex;
            var values = hierarchicalIndex.Split(';');
            int.TryParse(values[(int)indexType], out int value);
            value += offset;
            values[(int)indexType] = value.ToString();
            return string.Join(";", values);
        }
        /// <summary>
        /// Saves the editor as a .docx for the "Docx" target only, choosing among three cases: no
        /// file yet, a regular file, or a file whose display name is "temp". Regular files are
        /// overwritten and then renamed after their first words. Failures are shown in an alert.
        /// </summary>
        public async Task StreamTo(string streamTarget)
        {
            try
            {
                if (Rtb.Document != null)
                {
                    DDocsViewModel viewModel = CurrentDDoc.Context as DDocsViewModel;
                    StorageFile originalFile = viewModel.CurrentIControlHelper.CurrentDocument as StorageFile;
                    Stream writeStream = new MemoryStream();

                    if (streamTarget == "Docx")
                    {
                        if (originalFile == null)
                        {
                            //Document doesnt have file asociated and Document will called title the first 5 words in the document
                            List<string> words = GetAllText()?.ToLower().Split(new[] { '\r', ' ' }).Take(5).ToList();
                            string finalTitle = string.Empty;
                            if (words != null && words.Any())
                            {
                                words.ForEach(c => finalTitle = finalTitle + c + "_");
                            }
                            else
                            {
                                finalTitle = "Document " + DateTime.Now.ToString("ddMMyy");
                            }
                            // Splitting on the invalid file name characters and joining the pieces
                            // removes those characters.
                            finalTitle = string.Concat(finalTitle.Split(Path.GetInvalidFileNameChars()));
                            var userNameFolderPath = Path.Combine(FolderManager.GetDocumentsMatrixProfilesFolderPath(), Matrix.App.Container.Resolve<ICurrentStateService>().CurrentUser.Name);
                            StorageFile docFile = (StorageFile)await FolderManager.CreateFileAsync(userNameFolderPath, finalTitle + ".docx");
                            // The new file becomes the current document and is listed among the
                            // user's documents before the content is written into it.
                            viewModel.CurrentIControlHelper.SetCurrentDocument(docFile);
                            CurrentIControlHelper.UserDocuments.Add(docFile);
                            Rtb.Save(docFile);
                        }
                        else if (originalFile.DisplayName != null && originalFile.DisplayName != "temp")
                        {
                            //Document has an existing file and will be renamed depending on its first words.
                            string inComingFilename = originalFile.Name;
                            using (Stream writeOutStream = await originalFile.OpenStreamForWriteAsync())
                            {
                                // The stream is truncated first, so a shorter document leaves no
                                // trailing bytes from the old content.
                                writeOutStream.SetLength(0);
                                Rtb.Save(writeOutStream, FormatType.Docx);
                            }
                            string changedFileName = "";
                            // Takes the first five space-separated words of the trimmed text and
                            // joins them with underscores; "Dear team, thanks" becomes
                            // "Dear_team,_thanks".
                            List<string> words = GetAllText()?.Trim().Split(' ').Take(5).ToList();
                            changedFileName = string.Join("_", words);
                            if (!string.IsNullOrWhiteSpace(changedFileName))
                            {
                                string pattern = @"\|/:*?" + "\"" + "<>";
                                string s = "([\\s" + pattern + "])";
                                // The class removes whitespace (including '\r' and '\n') and the
                                // characters | / : * ? " < >; the next line removes backslashes,
                                // which the class does not cover.
                                changedFileName = Regex.Replace(changedFileName, s, "");
                                changedFileName = changedFileName.Replace("\\", "");
                            }
                            else
                            {
                                // Text that gives no usable name keeps the current display name.
                                changedFileName = originalFile.DisplayName;
                            }

                            var willDDocsSave = CurrentIControlHelper.CurrentDocument;
                            var ddocFile = willDDocsSave as StorageFile;
                            if (ddocFile != null)
                            {
                                if (CurrentIControlHelper.CheckExistingFileName(changedFileName))
                                {
                                    //Here the my support for the 259 characteres in file paths
                                    var folderPath = await FolderManager.GetFileDirectoryPathAsync(ddocFile.Path);
                                    // The length check runs only when CheckExistingFileName
                                    // returns true; a full path of 260 or more characters keeps
                                    // the first (length − 1 − timestamp length) characters of the
                                    // name and appends an underscore and the timestamp.
                                    if (Path.Combine(folderPath, changedFileName + ddocFile.FileType).Length >= 260)
                                    {
                                        var discriminator = getDateTimeDiscriminator();
                                        int shirtnerStatus = changedFileName.Length - 1 - discriminator.Length;
                                        changedFileName = changedFileName.Remove(shirtnerStatus);
                                        changedFileName = changedFileName + "_" + discriminator; //filely renamed
                                    }
                                }
                                changedFileName += ddocFile.FileType; //fileType docx kept
                                // The original extension is appended back, and on a name clash the
                                // system picks a unique variant instead of failing.
                                await ddocFile.RenameAsync(changedFileName, NameCollisionOption.GenerateUniqueName);
                            }

                            // The name before renaming is compared with LastNewDocName, so a file
                            // made by the "New" command clears that marker the first time it is
                            // saved.
                            if (!CurrentIControlHelper.UserDocuments.Any(d => d == CurrentIControlHelper.CurrentDocument))
                            {
                                //If will abe a new file, will be added as UserDocument
                                CurrentIControlHelper.UserDocuments.Add(CurrentIControlHelper.CurrentDocument);
                                if (inComingFilename == CurrentIControlHelper.LastNewDocName)
                                {
                                    CurrentIControlHelper.LastNewDocName = "";
                                }
                            }
                        }
                        else
                        {
                            //Temporary document gets a new file titled with the first 5 words in the document
                            List<string> words = GetAllText()?.Split(new[] { '\r', ' ' }).Take(5).ToList();
                            string finalTitle = string.Empty;
                            if (words != null && words.Any())
                            {
                                words.ForEach(c => finalTitle = finalTitle + c + "_");
                            }
                            else
                            {
                                finalTitle = "Document " + DateTime.Now.ToString("ddMMyy");
                            }
                            finalTitle = string.Concat(finalTitle.Split(Path.GetInvalidFileNameChars()));
                            var userNameFolderPath = Path.Combine(FolderManager.GetDocumentsMatrixProfilesFolderPath(), CurrentStateService.CurrentUser.Name);
                            StorageFile docFile = (StorageFile)await FolderManager.CreateFileAsync(userNameFolderPath, finalTitle + ".docx");
                            viewModel.CurrentIControlHelper.SetCurrentDocument(docFile);
                            CurrentIControlHelper.UserDocuments.Add(docFile);
                            Rtb.Save(docFile);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                await Matrix.MainPage.DisplayAlert(ex.Message ?? "", (ex.StackTrace) + " ", "Ok");
            }
        }
        /// <summary>
        /// Speaks the sentence at CurrentSplittedTextIndex after asking the editor to Find its
        /// text, focusing the editor first if needed. An index outside the sentence array is caught
        /// and nothing is spoken.
        /// </summary>
        void ReadAndHighlightPhrase(object currentSplittedTextIndex)
        {
            try
            {
                var phrase = CurrentSplittedText[CurrentSplittedTextIndex];
                if (Rtb.FocusState == FocusState.Unfocused)
                {
                    Rtb.Focus(FocusState.Pointer);
                }
                Rtb.Find(phrase, Syncfusion.UI.Xaml.RichTextBoxAdv.FindOptions.None);
                DependencyService.Get<ITextToSpeech>().Speak(phrase);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// In phrase mode the sentence loop does the speaking, so nothing happens here; otherwise
        /// the whole text is spoken at once.
        /// </summary>
        void ReadAllText(PluginBase obj)
        {
            if (HighlightPhrase)
            {
                return;
            }
            var text = GetAllText();
            DependencyService.Get<ITextToSpeech>().Speak(text);
        }

        /// <summary>
        /// Handles each word event from speech by selecting that word in the current paragraph,
        /// addressing positions as "0;paragraph;offset". Non-paragraph blocks are skipped and an
        /// empty paragraph gets a caret and is passed over. If building or selecting a position
        /// throws, the fallback moves to the next paragraph (wrapping to 0 at the end) and switches
        /// to length-based offsets.
        /// </summary>
        void OnCurrentReadWordChanged(int offset, int length)
        {
            if (!HighlightWord)
            {
                return;
            }
            // Words are ignored when the first section has no blocks.
            if (!Blocks.Any()) { return; }
            try
            {
                if (Rtb.FocusState == FocusState.Unfocused)
                {
                    Rtb.Focus(FocusState.Pointer);
                }

                try
                {
                    CurrentParagraph = Blocks[_paragraphIndex] as ParagraphAdv;
                    // Tables and other non-paragraph blocks are skipped; when the last block is
                    // not a paragraph there is no word left to highlight.
                    while (CurrentParagraph == null)
                    {
                        if (_paragraphIndex < Blocks.Count - 1)
                        {
                            _paragraphIndex += 1;

                        }
                        else
                        {
                            return;
                        }
                        CurrentParagraph = Blocks[_paragraphIndex] as ParagraphAdv;
                        _currentOffset = 0;

                    }

                    if (CurrentParagraph.Inlines.Count == 0)
                    {
                        // An empty paragraph gets a collapsed selection at offset 0, and the next
                        // event moves on to the following block.
                        var newTextPositionStart = Rtb.Document.GetTextPosition(string.Format("0;{0};{1}", _paragraphIndex, 0));
                        var newTextPositionEnd = Rtb.Document.GetTextPosition(string.Format("0;{0};{1}", _paragraphIndex, 0));
                        Rtb.Selection.Select(newTextPositionStart, newTextPositionEnd);
                        _paragraphIndex += 1;
                        _currentOffset = 0;
                    }
                    else
                    {
                        // Without _changeOffset the speech engine's offset is used as given; with
                        // it set, the word length is added to the running offset before selecting.
                        _currentOffset = _changeOffset ? _currentOffset += length : offset;
                        var newTextPositionStart = Rtb.Document.GetTextPosition(string.Format("0;{0};{1}", _paragraphIndex, _currentOffset));
                        var newTextPositionEnd = Rtb.Document.GetTextPosition(string.Format("0;{0};{1}", _paragraphIndex, _currentOffset + length));
                        Rtb.Selection.Select(newTextPositionStart, newTextPositionEnd);
                    }
                }
                catch (Exception)
                {
                    // The next paragraph starts at offset 0, and from here on offsets are
                    // accumulated instead of taken from the speech event.
                    _currentOffset = 0;
                    _changeOffset = true;
                    if (_paragraphIndex < Blocks.Count - 1)
                    {
                        _paragraphIndex += 1;
                    }
                    else
                    {
                        _paragraphIndex = 0;
                    }
                    CurrentParagraph = Blocks[_paragraphIndex] as ParagraphAdv;
                    while (CurrentParagraph == null)
                    {
                        if (_paragraphIndex < Blocks.Count - 1)
                        {
                            _paragraphIndex += 1;
                        }
                        CurrentParagraph = Blocks[_paragraphIndex] as ParagraphAdv;
                    }
                    if (CurrentParagraph?.Inlines.Count == 0)
                    {
                        var newTextPositionStart = Rtb.Document.GetTextPosition(string.Format("0;{0};{1}", _paragraphIndex, 0));
                        var newTextPositionEnd = Rtb.Document.GetTextPosition(string.Format("0;{0};{1}", _paragraphIndex, 0));
                        Rtb.Selection.Select(newTextPositionStart, newTextPositionEnd);
                        _paragraphIndex += 1;
                        return;
                    }

                    TextPosition newTextPositionStart1 = Rtb.Document.GetTextPosition(string.Format("0;{0};{1}", _paragraphIndex, _currentOffset));
                    TextPosition newTextPositionEnd2 = Rtb.Document.GetTextPosition(string.Format("0;{0};{1}", _paragraphIndex, _currentOffset + length));
                    Rtb.Selection.Select(newTextPositionStart1, newTextPositionEnd2);
                    // Moves past the highlighted word and one separating character.
                    _currentOffset += length + 1;
                }
            }
            catch (Exception)
            {

                throw;
            }


        }

        /// <summary>
        /// Called when speech finishes a phrase: in phrase mode it speaks the next sentence, and
        /// after the last one it resets the index to 0 and leaves phrase mode.
        /// </summary>
        void OnCurrentPhraseEndReached()
        {
            if (!HighlightPhrase)
            {
                // A finished reading also ends word highlighting.
                HighlightWord = false;
                return;
            }
            if (CurrentSplittedTextIndex < CurrentSplittedText.Length - 1)
            {
                CurrentSplittedTextIndex += 1;
                ReadAndHighlightPhrase(CurrentSplittedTextIndex);
                return;
            }
            CurrentSplittedTextIndex = 0;
            HighlightPhrase = false;
        }
        /// <summary>
        /// Reacts to edits only when the sender is the rich text box and no reading highlight is
        /// running. It sets the shift key state from how the text ends and then asks the prediction
        /// engine for completions or general suggestions.
        /// </summary>
        void Rtb_ContentChanged(object sender, ContentChangedEventArgs args)
        {
            if (!(sender is RenderDocument))
            {
                return;
            }

            if (HighlightWord)
            {
                return;
            }
            if (HighlightPhrase)
            {
                return;
            }
            var text = GetAllText();
            var wordList = _predictionEngine.GetWordsList(text);
            // A Working shift state is left untouched; otherwise empty text, text ending in '.',
            // '!' or '?', or such a mark followed by one space sets Dormant ("Hello. " gives
            // Dormant, "Hello" gives Idle).
            if ((AppViewModel.App.PlayerService.CurrentShiftKeyState != PluginExecutionState.Working))
            {
                //IF the text is empty ,or  the last left char is sothing like dotPoint , exclamationMark or questionMark, or the text is not formated yet, the ShiftButton will be Pressed down..
                if (string.IsNullOrEmpty(text) || Regex.IsMatch(text, "[.!?] $") || ".?!".Contains(text.LastOrDefault()))
                {
                    AppViewModel.App.PlayerService.SetCurrentShiftKeyState(PluginExecutionState.Dormant);
                }
                else
                {
                    AppViewModel.App.PlayerService.SetCurrentShiftKeyState(PluginExecutionState.Idle);
                }
            }


            // A trailing space means the last word is finished, so the engine is called with true.
            if (text.LastOrDefault() == ' ')
            {
                _predictionEngine.AutoCompleteOnValueChangedAsync(wordList, true);
                return;
            }


            // With no words, or text ending in '.', the most-used suggestions are shown instead of
            // completions.
            if (wordList.Count == 0 || text.LastOrDefault() == '.')//if a dot is detected it means that a new sentence will be started
            {
                _predictionEngine.MostUsedPredictionSuggestion();
                return;
            }

            _predictionEngine.AutoCompleteOnValueChangedAsync(wordList, false);
        }
        void PushPredictedText(string selectedWord)
        {
            try
            {
                var text = GetAllText();
                if (text.Contains("\r"))
                {
                    // Carriage returns become spaces so the last word of a line is split off
                    // correctly.
                    text = text.Replace("\r", " ");
                }
                splittedText = _predictionEngine.GetWordsList(text);
                string lastWord;
                if (!string.IsNullOrEmpty(text))
                {
                    var lastChar = text.Last();
                    if (lastChar.ToString() == " ")
                    {
                        // An empty entry marks that the last word is already finished, which sends
                        // the code to the plain-insert branch.
                        splittedText.Add("");
                    }
                }

                if (splittedText.Count > 1)
                {
                    var value = splittedText.Count - 1;
                    lastWord = splittedText.ElementAt(value);
                }
                else
                {
                    // With one word or none, the whole text is treated as the last word; empty
                    // text leads to a plain insert.
                    lastWord = text;
                }

                if (!string.IsNullOrEmpty(lastWord))
                {
                    // Replaces the partly typed last word, from its start to the document's end, with
                    // the chosen word and a space, then moves the cursor one step right.
                    TextPosition lastWordStart = Rtb.Document.DocumentEnd;
                    lastWordStart.MoveToWordStart();
                    Rtb.Selection.Select(lastWordStart, Rtb.Document.DocumentEnd);
                    Rtb.Selection.InsertText(selectedWord + " ");
                    TextInjectorInstance.Inject("CursorRight", "EditText");
                }
                else
                {
                    Rtb.Selection?.InsertText(selectedWord + " ");
                }

                // Focus returns to the editor after either branch.
                Rtb.Focus(FocusState.Pointer);
            }
            catch (Exception)
            {
            }
        }
    }
}
