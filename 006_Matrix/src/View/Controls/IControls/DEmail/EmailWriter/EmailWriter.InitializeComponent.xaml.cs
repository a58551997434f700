/*
 * Builds the email compose view in code: a grid with rows for sender, To, Cc, Bcc, subject and
 * message, styled through shared label and editor styles bound to CurrentValue. Recipients,
 * subject and body bind to the view model. Triggers on the IsRecipientAreaExpanded flag, read
 * through the IControlView self-reference, switch the To label between truncating and wrapping and
 * show the Cc and Bcc rows.
 */
using System;
using Matrix.Helpers;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.DEmail.EmailWriter
{
    using Editor = Xamarin.Forms.Editor;
    using Grid = Xamarin.Forms.Grid;
    using Style = Xamarin.Forms.Style;

    [Description("it-IT", "Visualizza un'area di scrittura email")]
    [Description("us-US", "Shows a email writer area")]
    [EditorIControl(null, typeof(EmailWriterConfiguration), typeof(EmailWriterViewModel), 2)]
    public partial class EmailWriter : ContentView, IControl, IDisposable, IPlayerIControl
    {
        /// <summary>
        /// Self-reference used as the binding source, so triggers read
        /// BindingContext.IsRecipientAreaExpanded from this control rather than the label's own
        /// context.
        /// </summary>
        private EmailWriter IControlView;
        /// <summary>
        /// Seven rows: only row 5, the message, takes the remaining height, and the last Auto row
        /// gets no child here.
        /// </summary>
        private Grid MainGrid;
        private Label SenderMailAddressLabel;
        private Span SenderMailAddressSpan;
        private Label MailTargetsTitleLabel;
        private Label MailTargetInfoLabel;
        /// <summary>
        /// The Cc label hides on empty or null text, its title label copies that visibility, and
        /// this grid shows only when the title is visible and the recipient area is expanded.
        /// </summary>
        private Grid MailCcInfoGrid;
        private Label MailCcTitleLabel;
        private Label MailCcInfoLabel;
        private Grid MailBccInfoGrid;
        private Label MailBccTitleLabel;
        private Label MailBccInfoLabel;
        private Frame MailSubjectFrame;
        /// <summary>
        /// AutoSize follows text changes only while the editor is focused and is disabled when
        /// focus leaves; the frame border turns to the ElectricBlue resource on focus.
        /// </summary>
        private Editor MailSubjectEditor;
        private Frame MailMessageFrame;
        private Editor MailMessageEditor;

        /// <summary>
        /// Builds the whole view in code; every field must be created before bindings and triggers
        /// reference it, since Cc and Bcc bindings point at sibling labels.
        /// </summary>
        private void InitializeComponent()
        {
            IControlView = this;
            MainGrid = new Grid();
            SenderMailAddressLabel = new Label();
            SenderMailAddressSpan = new Span();
            MailTargetsTitleLabel = new Label();
            MailTargetInfoLabel = new Label();
            MailCcInfoGrid = new Grid();
            MailCcTitleLabel = new Label();
            MailCcInfoLabel = new Label();
            MailBccInfoGrid = new Grid();
            MailBccTitleLabel = new Label();
            MailBccInfoLabel = new Label();
            MailSubjectFrame = new Frame();
            MailSubjectEditor = new Editor();
            MailMessageFrame = new Frame();
            MailMessageEditor = new Editor();

            SetBinding(InputTransparentProperty, new Binding("PlayerVM.SpecialIControlsInputTransparent", source: AppViewModel.App));
            SetBinding(BackgroundColorProperty, new Binding("CurrentValue.BackgroundColor"));
            SetBinding(AttachmentsProperty, new Binding("MailAttachments"));

            var labelStyleBase = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.LineBreakModeProperty, Value = LineBreakMode.CharacterWrap },
                    new Setter { Property = Label.TextColorProperty, Value = new Binding("CurrentValue.TextColor") },
                    new Setter { Property = Label.FontSizeProperty, Value = new Binding("CurrentValue.TextSize") },
                    new Setter { Property = Label.FontFamilyProperty, Value = new Binding("CurrentValue.FontFamily") }
                }
            };
            Resources.Add("LabelStyleBase", labelStyleBase);

            var entryStyleBase = new Style(typeof(Entry))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new Binding("CurrentValue.BackgroundColor") },
                    new Setter { Property = Entry.TextColorProperty, Value = new Binding("CurrentValue.TextColor") },
                    new Setter { Property = Entry.PlaceholderColorProperty, Value = new Binding("CurrentValue.TextColor") },
                    new Setter { Property = Entry.FontSizeProperty, Value = new Binding("CurrentValue.TextSize") },
                    new Setter { Property = Entry.FontFamilyProperty, Value = new Binding("CurrentValue.FontFamily") }
                }
            };
            Resources.Add("EntryStyleBase", entryStyleBase);

            var editorStyleBase = new Style(typeof(Editor))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = new Binding("CurrentValue.BackgroundColor") },
                    new Setter { Property = Editor.TextColorProperty, Value = new Binding("CurrentValue.TextColor") },
                    new Setter { Property = Editor.PlaceholderColorProperty, Value = new Binding("CurrentValue.TextColor") },
                    new Setter { Property = Editor.FontSizeProperty, Value = new Binding("CurrentValue.TextSize") },
                    new Setter { Property = Editor.FontFamilyProperty, Value = new Binding("CurrentValue.FontFamily") }
                }
            };
            Resources.Add("EditorStyleBase", editorStyleBase);

            MainGrid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Star },
                new RowDefinition { Height = GridLength.Auto }
            };
            MainGrid.Padding = new Thickness(5, 0, 5, 0);

            // Sender
            SenderMailAddressLabel.Style = labelStyleBase;
            SenderMailAddressLabel.SetBinding(IsVisibleProperty, new Binding("CurrentValue.IsSenderAddressVisible"));
            SenderMailAddressSpan.SetBinding(Span.TextProperty, new Binding("CurrentIControlHelper.SelectedMailSettings.UserEmail"));
            var senderText = new FormattedString();
            senderText.Spans.Add(new Span { Text = Translate("From") });
            senderText.Spans.Add(new Span { Text = ": " });
            senderText.Spans.Add(SenderMailAddressSpan);
            SenderMailAddressLabel.FormattedText = senderText;
            MainGrid.Children.Add(SenderMailAddressLabel);

            // Recipients
            var targetsGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                HorizontalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(targetsGrid, 1);

            MailTargetsTitleLabel.Style = labelStyleBase;
            var targetsTitleText = new FormattedString();
            targetsTitleText.Spans.Add(new Span { Text = Translate("To") });
            targetsTitleText.Spans.Add(new Span { Text = ":" });
            MailTargetsTitleLabel.FormattedText = targetsTitleText;
            targetsGrid.Children.Add(MailTargetsTitleLabel);

            MailTargetInfoLabel.SetBinding(Label.TextProperty, new Binding("MailRecipients"));
            Grid.SetColumn(MailTargetInfoLabel, 1);
            MailTargetInfoLabel.Style = labelStyleBase;
            MailTargetInfoLabel.LineBreakMode = LineBreakMode.TailTruncation;
            MailTargetInfoLabel.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("BindingContext.IsRecipientAreaExpanded", source: IControlView),
                Value = false,
                Setters = { new Setter { Property = Label.LineBreakModeProperty, Value = LineBreakMode.TailTruncation } }
            });
            MailTargetInfoLabel.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("BindingContext.IsRecipientAreaExpanded", source: IControlView),
                Value = true,
                Setters = { new Setter { Property = Label.LineBreakModeProperty, Value = LineBreakMode.CharacterWrap } }
            });
            targetsGrid.Children.Add(MailTargetInfoLabel);
            MainGrid.Children.Add(targetsGrid);

            // Cc
            MailCcInfoGrid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Star }
            };
            MailCcInfoGrid.HorizontalOptions = LayoutOptions.Fill;
            MailCcInfoGrid.IsVisible = false;
            Grid.SetRow(MailCcInfoGrid, 2);
            MailCcInfoGrid.Triggers.Add(new MultiTrigger(typeof(Grid))
            {
                Conditions =
                {
                    new BindingCondition { Binding = new Binding("BindingContext.IsRecipientAreaExpanded", source: IControlView), Value = true },
                    new BindingCondition { Binding = new Binding("IsVisible", source: MailCcTitleLabel), Value = true }
                },
                Setters = { new Setter { Property = IsVisibleProperty, Value = true } }
            });

            MailCcTitleLabel.Style = labelStyleBase;
            MailCcTitleLabel.SetBinding(IsVisibleProperty, new Binding("IsVisible", source: MailCcInfoLabel));
            var ccTitleText = new FormattedString();
            ccTitleText.Spans.Add(new Span { Text = Translate("Cc") });
            ccTitleText.Spans.Add(new Span { Text = ":" });
            MailCcTitleLabel.FormattedText = ccTitleText;
            MailCcInfoGrid.Children.Add(MailCcTitleLabel);

            MailCcInfoLabel.SetBinding(Label.TextProperty, new Binding("MailCcRecipients"));
            MailCcInfoLabel.Style = labelStyleBase;
            Grid.SetColumn(MailCcInfoLabel, 1);
            AddHideWhenEmptyTriggers(MailCcInfoLabel);
            MailCcInfoGrid.Children.Add(MailCcInfoLabel);
            MainGrid.Children.Add(MailCcInfoGrid);

            // Bcc
            MailBccInfoGrid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Star }
            };
            MailBccInfoGrid.HorizontalOptions = LayoutOptions.Fill;
            MailBccInfoGrid.IsVisible = false;
            Grid.SetRow(MailBccInfoGrid, 3);
            MailBccInfoGrid.Triggers.Add(new MultiTrigger(typeof(Grid))
            {
                Conditions =
                {
                    new BindingCondition { Binding = new Binding("BindingContext.IsRecipientAreaExpanded", source: IControlView), Value = true },
                    new BindingCondition { Binding = new Binding("IsVisible", source: MailBccTitleLabel), Value = true }
                },
                Setters = { new Setter { Property = IsVisibleProperty, Value = true } }
            });

            MailBccTitleLabel.Style = labelStyleBase;
            MailBccTitleLabel.SetBinding(IsVisibleProperty, new Binding("IsVisible", source: MailBccInfoLabel));
            var bccTitleText = new FormattedString();
            bccTitleText.Spans.Add(new Span { Text = Translate("Bcc") });
            bccTitleText.Spans.Add(new Span { Text = ":" });
            MailBccTitleLabel.FormattedText = bccTitleText;
            MailBccInfoGrid.Children.Add(MailBccTitleLabel);

            MailBccInfoLabel.SetBinding(Label.TextProperty, new Binding("MailBccRecipients"));
            MailBccInfoLabel.Style = labelStyleBase;
            Grid.SetColumn(MailBccInfoLabel, 1);
            AddHideWhenEmptyTriggers(MailBccInfoLabel);
            MailBccInfoGrid.Children.Add(MailBccInfoLabel);
            MainGrid.Children.Add(MailBccInfoGrid);

            // Subject
            MailSubjectFrame.BorderColor = Color.LightGray;
            MailSubjectFrame.Padding = new Thickness(-1);
            Grid.SetRow(MailSubjectFrame, 4);
            MailSubjectFrame.Triggers.Add(new DataTrigger(typeof(Frame))
            {
                Binding = new Binding("IsFocused", source: MailSubjectEditor),
                Value = true,
                Setters = { new Setter { Property = Frame.BorderColorProperty, Value = Application.Current.Resources["ElectricBlue"] } }
            });

            MailSubjectEditor.VerticalOptions = LayoutOptions.Start;
            MailSubjectEditor.AutoSize = EditorAutoSizeOption.TextChanges;
            MailSubjectEditor.Style = editorStyleBase;
            MailSubjectEditor.Placeholder = Translate("EmailSubject");
            MailSubjectEditor.SetBinding(Editor.TextProperty, new Binding("MailSubjectText"));
            MailSubjectEditor.Triggers.Add(new Trigger(typeof(Editor))
            {
                Property = IsFocusedProperty,
                Value = true,
                Setters = { new Setter { Property = Editor.AutoSizeProperty, Value = EditorAutoSizeOption.TextChanges } }
            });
            MailSubjectEditor.Triggers.Add(new Trigger(typeof(Editor))
            {
                Property = IsFocusedProperty,
                Value = false,
                Setters = { new Setter { Property = Editor.AutoSizeProperty, Value = EditorAutoSizeOption.Disabled } }
            });
            MailSubjectFrame.Content = MailSubjectEditor;
            MainGrid.Children.Add(MailSubjectFrame);

            // Message
            MailMessageFrame.BorderColor = Color.LightGray;
            MailMessageFrame.Padding = new Thickness(-1);
            Grid.SetRow(MailMessageFrame, 5);
            MailMessageFrame.Triggers.Add(new DataTrigger(typeof(Frame))
            {
                Binding = new Binding("IsFocused", source: MailMessageEditor),
                Value = true,
                Setters = { new Setter { Property = Frame.BorderColorProperty, Value = Application.Current.Resources["ElectricBlue"] } }
            });

            MailMessageEditor.Style = editorStyleBase;
            MailMessageEditor.Placeholder = Translate("TypeMessage");
            MailMessageEditor.SetBinding(Editor.TextProperty, new Binding("MailBodyText"));
            MailMessageFrame.Content = MailMessageEditor;
            MainGrid.Children.Add(MailMessageFrame);

            Content = MainGrid;
        }

        private static void AddHideWhenEmptyTriggers(Label label)
        {
            // A Trigger matches one value, so empty text and null text each need their own trigger
            // to hide the label; the Cc and Bcc title labels follow this visibility.
            label.Triggers.Add(new Trigger(typeof(Label))
            {
                Property = Label.TextProperty,
                Value = "",
                Setters = { new Setter { Property = IsVisibleProperty, Value = false } }
            });
            label.Triggers.Add(new Trigger(typeof(Label))
            {
                Property = Label.TextProperty,
                Value = null,
                Setters = { new Setter { Property = IsVisibleProperty, Value = false } }
            });
        }

        private static string Translate(string text)
        {
            // ProvideValue is called with a null service provider, so the extension must not need
            // one.
            return (string)new TranslateExtension { Text = text }.ProvideValue(null);
        }
    }
}
