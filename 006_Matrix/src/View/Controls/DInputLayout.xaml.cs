/*
 * Wraps a text input control supplied through BoxTemplate in a bordered layout with a header, hint
 * and error label, and validates the text typed into it. The constructor loads the XAML and then
 * SetStart pushes the current bindable property values into the named elements. SetBoxContent
 * recognises an Entry, Editor or SearchBar in Box, hooks its text and focus events, captures its
 * text in ContentText, runs CheckInput and raises BoxContentLoaded. CheckInput turns ContentText,
 * MinLenght, InputCheck and TextToCompare into the IsEmpty, IsShortLenght, IsInvalidInput,
 * IsDifferentText and HasErrors flags. For non-empty text it also writes the keyboard through
 * BoxContent, so BoxContent must already hold the hosted control.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
    using Editor = Xamarin.Forms.Editor;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DInputLayout : ContentView
    {
        #region Properties

        #region Bindable properties

        /// <summary>
        /// Each public property here reads and writes its value through GetValue and SetValue on
        /// the matching bindable property field, so XAML bindings and styles can drive it.
        /// </summary>
        public Xamarin.Forms.View CustomHeaderTemplate
        {
            get => (Xamarin.Forms.View)GetValue(CustomHeaderTemplateProperty);
            set => SetValue(CustomHeaderTemplateProperty, value);
        }

        public Xamarin.Forms.View BoxTemplate
        {
            get => (Xamarin.Forms.View)GetValue(BoxTemplateProperty);
            set => SetValue(BoxTemplateProperty, value);
        }

        public StackOrientation Orientation
        {
            get => (StackOrientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public ImageSource HeaderImageSource
        {
            get => (ImageSource)GetValue(HeaderImageSourceProperty);
            set => SetValue(HeaderImageSourceProperty, value);
        }

        public Style HeaderImageStyle
        {
            get => (Style)GetValue(HeaderImageStyleProperty);
            set => SetValue(HeaderImageStyleProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public Style TitleStyle
        {
            get => (Style)GetValue(TitleStyleProperty);
            set => SetValue(TitleStyleProperty, value);
        }

        public ContainerTypeEnum ContainerType
        {
            get => (ContainerTypeEnum)GetValue(ContainerTypeProperty);
            set => SetValue(ContainerTypeProperty, value);
        }

        public Color ContainerColor
        {
            get => (Color)GetValue(ContainerColorProperty);
            set => SetValue(ContainerColorProperty, value);
        }

        public Color ContainerErrorColor
        {
            get => (Color)GetValue(ContainerErrorColorProperty);
            set => SetValue(ContainerErrorColorProperty, value);
        }

        public Color ContainerFocusedColor
        {
            get => (Color)GetValue(ContainerFocusedColorProperty);
            set => SetValue(ContainerFocusedColorProperty, value);
        }

        public int BorderWidth
        {
            get => (int)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }

        public float BorderRadius
        {
            get => (float)GetValue(BorderRadiusProperty);
            set => SetValue(BorderRadiusProperty, value);
        }

        public string HintText
        {
            get => (string)GetValue(HintTextProperty);
            set => SetValue(HintTextProperty, value);
        }

        public Color HintTextColor
        {
            get => (Color)GetValue(HintTextColorProperty);
            set => SetValue(HintTextColorProperty, value);
        }

        public Style HintTextStyle
        {
            get => (Style)GetValue(HintTextStyleProperty);
            set => SetValue(HintTextStyleProperty, value);
        }

        public string ErrorText
        {
            get => (string)GetValue(ErrorTextProperty);
            set => SetValue(ErrorTextProperty, value);
        }

        public Color ErrorTextColor
        {
            get => (Color)GetValue(ErrorTextColorProperty);
            set => SetValue(ErrorTextColorProperty, value);
        }

        public Style ErrorTextStyle
        {
            get => (Style)GetValue(ErrorTextStyleProperty);
            set => SetValue(ErrorTextStyleProperty, value);
        }

        public InputCheckEnum InputCheck
        {
            get => (InputCheckEnum)GetValue(InputCheckProperty);
            set => SetValue(InputCheckProperty, value);
        }

        public int MinLenght
        {
            get => (int)GetValue(MinLenghtProperty);
            set => SetValue(MinLenghtProperty, value);
        }

        public bool HasErrors
        {
            get => (bool)GetValue(HasErrorsProperty);
            set => SetValue(HasErrorsProperty, value);
        }

        /// <summary>
        /// IsEmpty, IsShortLenght, IsInvalidInput and IsDifferentText have private setters and are
        /// written only by CheckInput, so outside code can bind to them but not set them.
        /// </summary>
        public bool IsEmpty
        {
            get => (bool)GetValue(IsEmptyProperty);
            private set => SetValue(IsEmptyProperty, value);
        }

        public bool IsShortLenght
        {
            get => (bool)GetValue(IsShortLenghtProperty);
            private set => SetValue(IsShortLenghtProperty, value);
        }

        public bool IsInvalidInput
        {
            get => (bool)GetValue(IsInvalidInputProperty);
            private set => SetValue(IsInvalidInputProperty, value);
        }

        /// <summary>
        /// CheckInput compares this with the current text using ordinary string inequality and
        /// stores the result in IsDifferentText.
        /// </summary>
        public string TextToCompare
        {
            get => (string)GetValue(TextToCompareProperty);
            set => SetValue(TextToCompareProperty, value);
        }

        public bool IsDifferentText
        {
            get => (bool)GetValue(IsDifferentTextProperty);
            private set => SetValue(IsDifferentTextProperty, value);
        }

        public string TextBindingPathString
        {
            get => (string)GetValue(TextBindingPathStringProperty);
            set => SetValue(TextBindingPathStringProperty, value);
        }

        #endregion Bindable properties 

        #region Getters/Setters

        public Command BindTextCommand { get; }
        /// <summary>
        /// Typed as dynamic so CheckInput can set Keyboard on whichever of the three control types
        /// was found; the member is resolved at run time.
        /// </summary>
        public dynamic BoxContent { get; private set; }
        public string ContentText { get; private set; }

        #endregion Getters/Setters

        #endregion Properties

        #region Events 

        public event TextChangedDelegate TextChanged;
        public event BoxContentLoadedDelegate BoxContentLoaded;

        #endregion Events

        #region Ctors 
        
        /// <summary>
        /// BindTextCommand is created after InitializeComponent and before SetStart, so it exists
        /// once construction finishes.
        /// </summary>
        public DInputLayout()
        {
            InitializeComponent();

            BindTextCommand = new Command(BindText);

            SetStart();
        }
        
        #endregion Ctors

        #region Main Functions 

        /// <summary>
        /// Copies the property values present at the moment it runs into the XAML elements; later
        /// property changes are not applied by this method itself.
        /// </summary>
        private void SetStart()
        {
            CustomHeader.Content = CustomHeaderTemplate;
            Box.Content = BoxTemplate;

            HeaderImg.Source = HeaderImageSource;
            HeaderImg.Style = HeaderImageStyle;

            HeaderTxt.Text = Title;
            HeaderTxt.Style = TitleStyle;

            TextboxBorder.BorderColor = ContainerColor;
            // The integer width is converted to a Thickness with the same value on all four sides,
            // e.g. 2 gives a 2-unit border all round.
            TextboxBorder.BorderWidth = (Thickness)BorderWidth;
            TextboxBorder.CornerRadius = BorderRadius;

            
            // The underline uses the same ContainerColor as the border.
            UnderlineBox.BackgroundColor = ContainerColor;

            HintLabel.Text = HintText;
            HintLabel.TextColor = HintTextColor;
            HintLabel.Style = HintTextStyle;

            ErrorLabel.Text = ErrorText;
            ErrorLabel.TextColor = ErrorTextColor;
            ErrorLabel.Style = ErrorTextStyle;

            HeaderOrientation.Orientation = Orientation;

            SetLayoutAspect();
        }

        #region Box Content setter 

        /// <summary>
        /// Only Entry, Editor and SearchBar content is wired up; any other view in Box is left
        /// untouched, and no event or check runs for it.
        /// </summary>
        private void SetBoxContent()
        {
            if (BoxTemplate != null && Box.Content is Entry || Box.Content is Editor || Box.Content is SearchBar)
            {
                if (Box.Content is Entry eb)
                {
                    BoxContent = eb;
                    eb.TextChanged += DInputLayout_TextChanged;
                    eb.Focused += BoxContentFocused;
                    eb.Unfocused += BoxContentUnfocused;
                    ContentText = eb.Text;
                }
                else if (Box.Content is Editor ed)
                {
                    BoxContent = ed;
                    ed.TextChanged += DInputLayout_TextChanged;
                    ed.Focused += BoxContentFocused;
                    ed.Unfocused += BoxContentUnfocused;
                    ContentText = ed.Text;
                }
                else if (Box.Content is SearchBar seb)
                {
                    BoxContent = seb;
                    seb.TextChanged += DInputLayout_TextChanged;
                    seb.Focused += BoxContentFocused;
                    seb.Unfocused += BoxContentUnfocused;
                    ContentText = seb.Text;
                }

                // The hosted control is made transparent so the surrounding border and underline
                // decide the look.
                Box.Content.BackgroundColor = Color.Transparent;

                // Validation runs once here on the initial text, so the flags are correct before
                // any typing.
                CheckInput();

                // Listeners are told the hosted control is ready; the event arguments are passed
                // as null.
                BoxContentLoaded?.Invoke(this, null);
            }
        }

        #endregion Box Content setter 

        #region Input Checker 

        /// <summary>
        /// Sets IsDifferentText first, then handles empty text and returns early, and otherwise
        /// derives the length and format flags before computing HasErrors from them.
        /// </summary>
        private void CheckInput()
        {
            IsDifferentText = TextToCompare != ContentText;

            // IsNullOrWhiteSpace also covers null and empty, so whitespace-only text such as "   "
            // counts as empty here. With MinLenght 0 empty text is allowed and clears every error
            // flag.
            if (string.IsNullOrEmpty(ContentText) || string.IsNullOrWhiteSpace(ContentText))
                if (MinLenght == 0)
                {
                    IsEmpty = true;
                    IsShortLenght = false;
                    IsInvalidInput = false;
                    HasErrors = false;
                    return;
                }

            // With a positive MinLenght, empty text is both empty and too short, so HasErrors is
            // set and the format check is skipped.
            if (string.IsNullOrEmpty(ContentText) || string.IsNullOrWhiteSpace(ContentText))
                if (MinLenght > 0)
                {
                    IsEmpty = true;
                    IsShortLenght = true;
                    IsInvalidInput = false;
                    HasErrors = true;
                    return;
                }

            if ((!string.IsNullOrEmpty(ContentText) || !string.IsNullOrWhiteSpace(ContentText)))
            {
                IsEmpty = false;
                // Length counts every character, spaces included; e.g. "abc" with MinLenght 5
                // gives 3 < 5, so the text is too short.
                IsShortLenght = ContentText.Length < MinLenght;

                Regex regEx = null;

                // Each case picks the on-screen keyboard for the control and, where a pattern
                // exists, a regex. The None, PhoneNumber and URL cases leave IsInvalidInput
                // unchanged, so it keeps whatever value it last had.
                switch (InputCheck)
                {
                    case InputCheckEnum.None:
                        {
                            BoxContent.Keyboard = Keyboard.Default;
                            regEx = null;
                        }
                        break;

                    case InputCheckEnum.Numeric:
                        {
                            BoxContent.Keyboard = Keyboard.Numeric;
                            // Anchored at both ends, so the whole text may hold only digits and
                            // spaces: "12 34" passes, "12a" fails.
                            regEx = new Regex("^[0-9 ]+$");
                        }
                        break;

                    case InputCheckEnum.PhoneNumber:
                        {
                            BoxContent.Keyboard = Keyboard.Telephone;
                        }
                        break;

                    case InputCheckEnum.Email:
                        {
                            BoxContent.Keyboard = Keyboard.Email;
                            regEx = new Regex(@"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$", RegexOptions.CultureInvariant | RegexOptions.Singleline);
                        }
                        break;

                    case InputCheckEnum.URL:
                        {
                            BoxContent.Keyboard = Keyboard.Url;
                        }
                        break;

                    case InputCheckEnum.FolderName:
                        {
                            BoxContent.Keyboard = Keyboard.Default;
                            regEx = null;

                            // A folder name with a leading or trailing space is rejected before
                            // any character check.
                            if (ContentText.StartsWith(" ") || ContentText.EndsWith(" "))
                                IsInvalidInput = true;
                            else
                            {
                                // The invalid characters come from the running platform, so the
                                // same name can pass on one system and fail on another. The loop
                                // stops at the first forbidden character it finds.
                                foreach (char c in Path.GetInvalidFileNameChars() )
                                {
                                    if (ContentText.Contains(c.ToString()))
                                    {
                                        IsInvalidInput = true;
                                        break;
                                    } else
                                        IsInvalidInput = false;
                                }
                            }
                        }
                        break;

                    default:
                        break;
                }

                // The regex is applied only when the chosen case set one, and IsInvalidInput
                // becomes true when the anchored pattern fails to match the whole text.
                if (regEx != null)
                {
                    Match m = regEx.Match(ContentText);
                    if (m != null)
                        IsInvalidInput = !m.Success;
                    else
                        IsInvalidInput = false;
                }
            }
            else
                IsEmpty = true;

            // HasErrors combines only the length and format flags; IsDifferentText does not affect
            // it.
            if (IsShortLenght || IsInvalidInput)
                HasErrors = true;
            else
                HasErrors = false;
        }

        #endregion Input Checker 

        #endregion Main Functions
    }
}
