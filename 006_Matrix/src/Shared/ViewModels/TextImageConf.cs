/*
 * Holds the settings for a control that shows text, an image or both inside a two-by-two grid,
 * along with its shape, border, gradient and text style. Each setter stores a value only when it
 * differs from the current one, then passes the previous value to OnPropertyChanged, which adds
 * the property name. Some setters drive others: SelectedGradient maps a name onto Gradient,
 * SelectedTextPosition writes TextPosition, and ImageAspect writes SelectedImageAspect. The four
 * style flags rebuild ContentTextAttributes and ContentTextDecorations through SetTextStyle.
 * Changing the position, the over-image flag, or whether text or an image path is present calls
 * SetTextPosition, which rewrites the grid placement and the row and column size tokens.
 */
using Matrix.Shared.Enums;
using static Matrix.Shared.Models.Style;
using Matrix.Shared.Utility.IControls;
using System;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Matrix.Shared.Models;

namespace Matrix.Shared.ViewModels
{
    /// <summary>
    /// Every notification raised here goes through the OnPropertyChanged override near the end of
    /// the class, so the base class gets both the old value and the property name.
    /// </summary>
    public class TextImageConf: BlockableIControlConfiguration
    {
        #region Properties
        string AppFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        Shape _SelectedShape = Shape.Rectangle;
        /// <summary>
        /// Most setters in this class follow this pattern. They compare first, so assigning the
        /// current value raises nothing. Otherwise they keep the old value, store the new one and
        /// notify. The CallerMemberName parameter of OnPropertyChanged supplies the property name
        /// from the calling setter.
        /// </summary>
        public Shape SelectedShape
        {
            get
            {
                return _SelectedShape;
            }
            set
            {
                if (_SelectedShape != value)
                {
                    var oldValue = _SelectedShape;
                    _SelectedShape = value;
                    OnPropertyChanged(oldValue);
                }
            }
        }

        int _BorderThickness = 2;
        public int BorderThickness
        {
            get
            {
                return _BorderThickness;
            }
            set
            {
                if (_BorderThickness != value)
                {
                    var oldValue = _BorderThickness;
                    _BorderThickness = value;
                    OnPropertyChanged(oldValue);
                }
            }
        }
        int _BorderRadius = 5;
        public int BorderRadius
        {
            get
            {
                return _BorderRadius;
            }
            set
            {
                if (_BorderRadius != value)
                {
                    var oldValue = _BorderRadius;
                    _BorderRadius = value;
                    OnPropertyChanged(oldValue);
                }
            }
        }

        /// <summary>
        /// Both gradient colours start as null and are compared with string equality, so assigning
        /// an equal string raises no notification.
        /// </summary>
        string _PrimaryGradientColor;
        public string PrimaryGradientColor
        {
            get
            {
                return _PrimaryGradientColor;
            }
            set
            {
                if (_PrimaryGradientColor != value)
                {
                    string oldValue = _PrimaryGradientColor;
                    _PrimaryGradientColor = value;
                    OnPropertyChanged(oldValue);
                }
            }
        }

        string _SecondaryGradientColor;
        public string SecondaryGradientColor
        {
            get
            {
                return _SecondaryGradientColor;
            }
            set
            {
                if (_SecondaryGradientColor != value)
                {
                    string oldValue = _SecondaryGradientColor;
                    _SecondaryGradientColor = value;
                    OnPropertyChanged(oldValue);

                }
            }
        }
        bool _FitToParent = true;
        public bool FitToParent
        {
            get
            {
                return _FitToParent;
            }
            set
            {
                if (_FitToParent != value)
                {
                    var oldValue = _FitToParent;
                    _FitToParent = value;
                    OnPropertyChanged(oldValue);
                }
            }
        }
        GradientType _Gradient;
        /// <summary>
        /// Assigning Gradient directly does not update SelectedGradient. Only the reverse direction
        /// is kept in step.
        /// </summary>
        public GradientType Gradient
        {
            get
            {
                return _Gradient;
            }
            set
            {
                if (_Gradient != value)
                {
                    var oldValue = _Gradient;
                    _Gradient = value;
                    OnPropertyChanged(oldValue);
                }
            }
        }
        string _selectedGradient = "None";
        /// <summary>
        /// Takes a gradient as a name and translates it into the Gradient enum property.
        /// </summary>
        public string SelectedGradient
        {
            get
            {
                return this._selectedGradient;
            }
            set
            {
                var oldValue = this._selectedGradient;

                if (oldValue == value)
                {
                    return;
                }
                this._selectedGradient = value;
                // Only the six names listed are matched, and the match is case-sensitive. Any
                // other string is still stored and announced, but Gradient keeps its previous
                // value. For example, "Radial" sets Gradient to Radial, while "radial" leaves
                // Gradient as it was.
                if (_selectedGradient == "None")
                    Gradient = GradientType.None;
                else if (_selectedGradient == "LeftToRight")
                    Gradient = GradientType.LeftToRight;
                else if (_selectedGradient == "RightToLeft")
                    Gradient = GradientType.RightToLeft;
                else if (_selectedGradient == "UpToDown")
                    Gradient = GradientType.UpToDown;
                else if (_selectedGradient == "DownToUp")
                    Gradient = GradientType.DownToUp;
                else if (_selectedGradient == "Radial")
                    Gradient = GradientType.Radial;

                // This runs after any Gradient assignment above, so listeners see the Gradient
                // notification first and SelectedGradient's own second.
                this.OnPropertyChanged(oldValue);
            }
        }
        TextPositionEnum _selectedTextPosition;
        /// <summary>
        /// Enum front end for TextPosition. Setting it is one way to trigger a layout pass.
        /// </summary>
        public TextPositionEnum SelectedTextPosition
        {
            get
            {
                return this._selectedTextPosition;
            }
            set
            {
                var oldValue = this._selectedTextPosition;

                if (oldValue == value)
                {
                    return;
                }
                this._selectedTextPosition = value;
                this.OnPropertyChanged(oldValue);

                // The enum value's name becomes the TextPosition string, and that setter calls
                // SetTextPosition. A name that matches a switch label there ("Left", "Top",
                // "Right", "Bottom", "Center") picks that case. Any other name leaves the
                // side-by-side layout untouched.
                this.TextPosition = value.ToString();

            }
        }
        string _textPosition = "Bottom";
        /// <summary>
        /// Starts as "Bottom", which matches the Bottom case in SetTextPosition. Setting this
        /// string directly does not update SelectedTextPosition.
        /// </summary>
        public string TextPosition
        {
            get
            {
                return _textPosition;
            }
            set
            {
                string oldValue = _textPosition;
                if (oldValue == value)
                {
                    return;
                }
                _textPosition = value;
                OnPropertyChanged(oldValue);
                // The layout is recomputed only after the position change has been announced.
                SetTextPosition(value);
            }
        }

        bool _textOverImage = false;
        /// <summary>
        /// When true, SetTextPosition places the image over the whole grid instead of splitting the
        /// grid between text and image.
        /// </summary>
        public bool TextOverImage
        {
            get
            {
                return _textOverImage;
            }
            set
            {
                bool oldValue = _textOverImage;
                if (oldValue == value)
                {
                    return;
                }                
                _textOverImage = value;
                OnPropertyChanged(oldValue);
                // Re-runs the layout with the current position, so toggling the flag switches
                // between the split and over-image arrangements.
                SetTextPosition(TextPosition);

            }
        }
        /// <summary>
        /// Tracks whether the layout has already been run for the current non-empty text, so that
        /// edits to existing text do not re-run it.
        /// </summary>
        bool checkText;
        string _contentText = "";
        public string ContentText
        {
            get
            {
                return _contentText;
            }
            set
            {
                // Null is ignored, so ContentText is never null and its Length checks below cannot
                // fail.
                if (value == null) return;
                string oldValue = _contentText;
                if (oldValue == value)
                {
                    return;
                }
                _contentText = value;
                OnPropertyChanged(oldValue);

                // The layout is recomputed only when text goes from empty to non-empty. For
                // example, "" to "A" runs SetTextPosition and sets the flag, and "A" to "AB" does
                // nothing more. Clearing the text back to "" only resets the flag, and the grid
                // keeps its previous arrangement until the text becomes non-empty again.
                if (this.ContentText.Length > 0)
                {
                    if (!checkText)
                    {
                        SetTextPosition(this.TextPosition);
                        checkText = true;
                    }
                }
                else if(this.ContentText.Length == 0)
                {
                    checkText = false;
                }              

            }
        }
        double _textSizePercentage = -1;
        public double TextSizePercentage
        {
            get
            {
                return _textSizePercentage;
            }
            set
            {
                if (_textSizePercentage != value)
                {
                    var oldValue = _textSizePercentage;
                    _textSizePercentage = value;
                    OnPropertyChanged(oldValue);
                }
            }
        }
        string _contentTextColor = "";
        public string ContentTextColor
        {
            get
            {
                return _contentTextColor;
            }
            set
            {
                string oldValue = _contentTextColor;
                if (oldValue == value)
                {
                    return;
                }
                _contentTextColor = value;
                OnPropertyChanged(oldValue);
            }
        }
        string _fontFamily = "Arial";
        public string FontFamily
        {
            get
            {
                return _fontFamily;
            }
            set
            {
                string oldValue = _fontFamily;
                if (oldValue == value)
                {
                    return;
                }
                _fontFamily = value;
                OnPropertyChanged(oldValue);
            }
        }
        bool _isTextBold = false;
        public bool IsTextBold
        {
            get
            {
                return _isTextBold;
            }
            set
            {
                bool oldValue = _isTextBold;
                if (oldValue == value)
                {
                    return;
                }
                _isTextBold = value;
                OnPropertyChanged(oldValue);
                // Each of the four style flags rebuilds both combined style values after its own
                // notification.
                this.SetTextStyle();
            }

        }

        bool _isTextItalic = false;
        public bool IsTextItalic
        {
            get
            {
                return _isTextItalic;
            }
            set
            {
                bool oldValue = _isTextItalic;
                if (oldValue == value)
                {
                    return;
                }
                _isTextItalic = value;
                OnPropertyChanged(oldValue);
                this.SetTextStyle();
            }
        }
        bool _isTextUnderline = false;
        public bool IsTextUnderline
        {
            get
            {
                return _isTextUnderline;
            }
            set
            {
                bool oldValue = _isTextUnderline;
                if (oldValue == value)
                {
                    return;
                }
                _isTextUnderline = value;
                OnPropertyChanged(oldValue);
                this.SetTextStyle();
            }
        }
        bool _isTextStrikethrough = false;
        public bool IsTextStrikethrough
        {
            get
            {
                return _isTextStrikethrough;
            }
            set
            {
                bool oldValue = _isTextStrikethrough;
                if (oldValue == value)
                {
                    return;
                }
                _isTextStrikethrough = value;
                OnPropertyChanged(oldValue);
                this.SetTextStyle();
            }
        }
        FontAttributes _contentTextAttributes;
        /// <summary>
        /// Normally written by SetTextStyle. A value assigned directly here is replaced the next
        /// time any of the four style flags changes.
        /// </summary>
        public FontAttributes ContentTextAttributes
        {
            get
            {
                return _contentTextAttributes;
            }
            set
            {
                FontAttributes oldValue = _contentTextAttributes;
                if (oldValue == value)
                {
                    return;
                }
                _contentTextAttributes = value;
                OnPropertyChanged(oldValue);
            }
        }
        TextDecorations _contentTextDecorations;
        public TextDecorations ContentTextDecorations
        {
            get
            {
                return _contentTextDecorations;
            }
            set
            {
                TextDecorations oldValue = _contentTextDecorations;
                if (oldValue == value)
                {
                    return;
                }
                _contentTextDecorations = value;
                OnPropertyChanged(oldValue);

            }
        }
        bool isSymbolImage = false;
        /// <summary>
        /// Plain property: it raises no change notification and does not affect the layout.
        /// </summary>
        public bool IsSymbolImage
        {
            get => isSymbolImage;
            set => isSymbolImage = value;
        }
        string _sourceImagePath = string.Empty;
        /// <summary>
        /// Starts empty rather than null. An empty path counts as "no image" in SetTextPosition.
        /// </summary>
        public string SourceImagePath
        {
            get
            {
                return _sourceImagePath;
            }
            set
            {
                string oldValue = _sourceImagePath;
                if (oldValue == value)
                {
                    return;
                }
                // Null is rejected only after the equality check. Because the field is never null,
                // null always reaches this line and is dropped without notifying.
                if (value == null)
                    return;
                _sourceImagePath = value;
                OnPropertyChanged(oldValue);
                // The layout is recomputed only when an image appears or disappears. For example,
                // "" to "a.png" runs it, "a.png" to "" runs it, and "a.png" to "b.png" does not.
                if (oldValue == string.Empty && value != string.Empty || oldValue != string.Empty && value == string.Empty)
                {
                    SetTextPosition(this.TextPosition);
                }
            }
        }
        Aspect _imageAspect;
        /// <summary>
        /// Mirrors its enum name into SelectedImageAspect after notifying.
        /// </summary>
        public Aspect ImageAspect
        {
            get
            {
                return _imageAspect;
            }
            set
            {
                Aspect oldValue = _imageAspect;
                if (oldValue == value)
                {
                    return;
                }
                _imageAspect = value;
                OnPropertyChanged(oldValue);

                this.SelectedImageAspect = value.ToString();
            }
        }
        string _selectedImageAspect = "AspectFill";
        /// <summary>
        /// Starts as "AspectFill" on its own, separate from ImageAspect's default value. Assigning
        /// this string does not change ImageAspect, and it is updated from ImageAspect only when
        /// ImageAspect changes.
        /// </summary>
        public string SelectedImageAspect
        {
            get
            {
                return this._selectedImageAspect;
            }
            set
            {
                var oldValue = this._selectedImageAspect;

                if (oldValue == value)
                {
                    return;
                }
                this._selectedImageAspect = value;
                this.OnPropertyChanged(oldValue);

            }
        }
        double _imageFilling = 100;
        public double ImageFilling
        {
            get
            {
                return _imageFilling;
            }
            set
            {
                double oldValue = _imageFilling;
                if (oldValue == value)
                {
                    return;
                }
                _imageFilling = value;
                OnPropertyChanged(oldValue);
            }
        }
        /// <summary>
        /// The label's and the image's row, column and spans all start at row 0, column 0, spanning
        /// two rows and two columns, which fills the whole grid. This is the same arrangement
        /// SetTextPosition sets when text or image is missing.
        /// </summary>
        int? _mainLabelRow = 0;
        public int? MainLabelRow
        {
            get
            {
                return _mainLabelRow;
            }
            set
            {
                int? oldValue = _mainLabelRow;
                if (oldValue == value)
                {
                    return;
                }
                _mainLabelRow = value;
                OnPropertyChanged(oldValue);
            }
        }
        int? _mainLabelColumn = 0;
        public int? MainLabelColumn
        {
            get
            {
                return _mainLabelColumn;
            }
            set
            {
                int? oldValue = _mainLabelColumn;
                if (oldValue == value)
                {
                    return;
                }
                _mainLabelColumn = value;
                OnPropertyChanged(oldValue);
            }
        }
        int? _mainLabelRowSpan = 2;
        public int? MainLabelRowSpan
        {
            get
            {
                return _mainLabelRowSpan;
            }
            set
            {
                int? oldValue = _mainLabelRowSpan;
                if (oldValue == value)
                {
                    return;
                }
                _mainLabelRowSpan = value;
                OnPropertyChanged(oldValue);
            }
        }
        int? _mainLabelColumnSpan = 2;
        public int? MainLabelColumnSpan
        {
            get
            {
                return _mainLabelColumnSpan;
            }
            set
            {
                int? oldValue = _mainLabelColumnSpan;
                if (oldValue == value)
                {
                    return;
                }
                _mainLabelColumnSpan = value;
                OnPropertyChanged(oldValue);
            }
        }

        int? _mainImageRow = 0;
        public int? MainImageRow
        {
            get
            {
                return _mainImageRow;
            }
            set
            {
                int? oldValue = _mainImageRow;
                if (oldValue == value)
                {
                    return;
                }
                _mainImageRow = value;
                OnPropertyChanged(oldValue);
            }
        }
        int? _mainImageColumn = 0;
        public int? MainImageColumn
        {
            get
            {
                return _mainImageColumn;
            }
            set
            {
                int? oldValue = _mainImageColumn;
                if (oldValue == value)
                {
                    return;
                }
                _mainImageColumn = value;
                OnPropertyChanged(oldValue);
            }
        }
        int? _mainImageRowSpan = 2;
        public int? MainImageRowSpan
        {
            get
            {
                return _mainImageRowSpan;
            }
            set
            {
                int? oldValue = _mainImageRowSpan;
                if (oldValue == value)
                {
                    return;
                }
                _mainImageRowSpan = value;
                OnPropertyChanged(oldValue);
            }
        }
        int? _mainImageColumnSpan = 2;
        public int? MainImageColumnSpan
        {
            get
            {
                return _mainImageColumnSpan;
            }
            set
            {
                int? oldValue = _mainImageColumnSpan;
                if (oldValue == value)
                {
                    return;
                }
                _mainImageColumnSpan = value;
                OnPropertyChanged(oldValue);
            }
        }

        /// <summary>
        /// Size tokens for the two rows and two columns. They start with the "*" forms.
        /// SetTextPosition switches the row or column that holds the text to the "Auto" form in the
        /// Left, Top, Right and Bottom cases.
        /// </summary>
        string _topRowHeight = "R*";
        public string TopRowHeight
        {
            get
            {
                return _topRowHeight;
            }
            set
            {
                string oldValue = _topRowHeight;
                if (oldValue == value)
                {
                    return;
                }
                _topRowHeight = value;
                OnPropertyChanged(oldValue);
            }
        }
        string _bottomRowHeight = "R*";
        public string BottomRowHeight
        {
            get
            {
                return _bottomRowHeight;
            }
            set
            {
                string oldValue = _bottomRowHeight;
                if (oldValue == value)
                {
                    return;
                }
                _bottomRowHeight = value;
                OnPropertyChanged(oldValue);
            }
        }
        string _leftColumnWidth = "C*";
        public string LeftColumnWidth
        {
            get
            {
                return _leftColumnWidth;
            }
            set
            {
                string oldValue = _leftColumnWidth;
                if (oldValue == value)
                {
                    return;
                }
                _leftColumnWidth = value;
                OnPropertyChanged(oldValue);
            }
        }
        string _rightColumnWidth = "C*";
        public string RightColumnWidth
        {
            get
            {
                return _rightColumnWidth;
            }
            set
            {
                string oldValue = _rightColumnWidth;
                if (oldValue == value)
                {
                    return;
                }
                _rightColumnWidth = value;
                OnPropertyChanged(oldValue);
            }
        }
        #endregion
        /// <summary>
        /// No setup happens here. Every starting value comes from a field initialiser, and
        /// SetTextPosition runs only when one of its triggering setters is used.
        /// </summary>
        public TextImageConf()
        {
        }
        /// <summary>
        /// Passes the old value and the caller-supplied property name straight to the base
        /// implementation. Because SetTextStyle and SetTextPosition assign through properties, the
        /// reported name is that of the property being set, not the method.
        /// </summary>
        public override void OnPropertyChanged(object oldValue, [CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(oldValue, propertyName);
        }
        /// <summary>
        /// Folds the four style flags into ContentTextAttributes and ContentTextDecorations. Each
        /// assignment goes through the property setter, so a notification is raised only when the
        /// combined value actually changes.
        /// </summary>
        void SetTextStyle()
        {
            // The four bold/italic conditions are mutually exclusive and cover every combination,
            // so exactly one of these assignments runs. For example, bold true and italic false
            // gives Bold.
            if (!IsTextBold && !IsTextItalic)
                ContentTextAttributes = FontAttributes.None;

            if (!IsTextItalic && IsTextBold)
                ContentTextAttributes = FontAttributes.Bold;

            if (IsTextItalic && !IsTextBold)
                ContentTextAttributes = FontAttributes.Italic;

            if (IsTextBold && IsTextItalic)
                ContentTextAttributes = FontAttributes.Italic | FontAttributes.Bold;

            // The underline/strikethrough group works the same way. For example, both flags true
            // gives Underline | Strikethrough, and clearing strikethrough afterwards leaves
            // Underline alone.
            if (!IsTextUnderline && !IsTextStrikethrough)
                ContentTextDecorations = TextDecorations.None;

            if (IsTextStrikethrough && !IsTextUnderline)
                ContentTextDecorations = TextDecorations.Strikethrough;

            if (!IsTextStrikethrough && IsTextUnderline)
                ContentTextDecorations = TextDecorations.Underline;

            if (IsTextStrikethrough && IsTextUnderline)
                ContentTextDecorations = TextDecorations.Underline | TextDecorations.Strikethrough;
        }

        /// <summary>
        /// Public, and also called by the TextPosition, TextOverImage, ContentText and
        /// SourceImagePath setters. Each assignment below goes through its setter, so only
        /// properties whose value actually changes raise a notification.
        /// </summary>
        public void SetTextPosition(string position)
        {
            // The grid is split between text and image only when both non-empty text and a
            // non-empty image path are present. Otherwise the else branch below lets both fill the
            // grid.
            if(!string.IsNullOrEmpty(ContentText) && !string.IsNullOrEmpty(SourceImagePath))
            {
                // Side-by-side layouts. The position string must match a case label exactly, or
                // nothing is changed.
                if (!TextOverImage)
                {
                    switch (position)
                    {
                        // Text in column 0 and image in column 1, both spanning the two rows. The
                        // left column is sized by the "Auto" token so it follows the text.
                        case "Left":
                            this.MainLabelRow = 0;
                            this.MainLabelColumn = 0;
                            this.MainLabelRowSpan = 2;
                            this.MainLabelColumnSpan = 1;

                            this.MainImageRow = 0;
                            this.MainImageColumn = 1;
                            this.MainImageRowSpan = 2;
                            this.MainImageColumnSpan = 1;

                            this.TopRowHeight = "R*";
                            this.BottomRowHeight = "R*";
                            this.LeftColumnWidth = "CAuto";
                            this.RightColumnWidth = "C*";
                            break;
                        // Text in row 0 across both columns, and the image from row 1 across both
                        // columns with a row span of 2. The top row is sized by the "Auto" token.
                        case "Top":
                            this.MainLabelRow = 0;
                            this.MainLabelColumn = 0;
                            this.MainLabelRowSpan = 1;
                            this.MainLabelColumnSpan = 2;

                            this.MainImageRow = 1;
                            this.MainImageColumn = 0;
                            this.MainImageRowSpan = 2;
                            this.MainImageColumnSpan = 2;

                            this.TopRowHeight = "RAuto";
                            this.BottomRowHeight = "R*";
                            this.LeftColumnWidth = "C*";
                            this.RightColumnWidth = "C*";
                            break;
                        // Mirror of Left: the image is in column 0, the text in column 1, and the
                        // right column takes the "Auto" token.
                        case "Right":
                            this.MainLabelRow = 0;
                            this.MainLabelColumn = 1;
                            this.MainLabelRowSpan = 2;
                            this.MainLabelColumnSpan = 1;

                            this.MainImageRow = 0;
                            this.MainImageColumn = 0;
                            this.MainImageRowSpan = 2;
                            this.MainImageColumnSpan = 1;

                            this.TopRowHeight = "R*";
                            this.BottomRowHeight = "R*";
                            this.LeftColumnWidth = "C*";
                            this.RightColumnWidth = "CAuto";
                            break;
                        // Image in row 0 and text in row 1, each spanning both columns. The bottom
                        // row takes the "Auto" token. This is the case that the default
                        // TextPosition selects.
                        case "Bottom":
                            this.MainLabelRow = 1;
                            this.MainLabelColumn = 0;
                            this.MainLabelRowSpan = 1;
                            this.MainLabelColumnSpan = 2;

                            this.MainImageRow = 0;
                            this.MainImageColumn = 0;
                            this.MainImageRowSpan = 1;
                            this.MainImageColumnSpan = 2;

                            this.TopRowHeight = "R*";
                            this.BottomRowHeight = "RAuto";
                            this.LeftColumnWidth = "C*";
                            this.RightColumnWidth = "C*";
                            break;
                        // Text and image both cover the whole grid, and all size tokens return to
                        // their "*" forms.
                        case "Center":
                            this.MainLabelRow = 0;
                            this.MainLabelColumn = 0;
                            this.MainLabelRowSpan = 2;
                            this.MainLabelColumnSpan = 2;

                            this.MainImageRow = 0;
                            this.MainImageColumn = 0;
                            this.MainImageRowSpan = 2;
                            this.MainImageColumnSpan = 2;

                            this.TopRowHeight = "R*";
                            this.BottomRowHeight = "R*";
                            this.LeftColumnWidth = "C*";
                            this.RightColumnWidth = "C*";
                            break;
                    }
                }
                else
                {
                    // Text over the image: only the image placement is reset to cover the whole
                    // grid. The label placement and the size tokens keep whatever the last layout
                    // pass left.
                    this.MainImageRow = 0;
                    this.MainImageColumn = 0;
                    this.MainImageRowSpan = 2;
                    this.MainImageColumnSpan = 2;
                }
            }
            else
            {
                // Text or image is missing, so whichever is shown fills the whole grid, and all
                // size tokens return to their "*" forms. These are the same values as the field
                // defaults.
                this.MainLabelRow = 0;
                this.MainLabelColumn = 0;
                this.MainLabelRowSpan = 2;
                this.MainLabelColumnSpan = 2;

                this.MainImageRow = 0;
                this.MainImageColumn = 0;
                this.MainImageRowSpan = 2;
                this.MainImageColumnSpan = 2;

                this.TopRowHeight = "R*";
                this.BottomRowHeight = "R*";
                this.LeftColumnWidth = "C*";
                this.RightColumnWidth = "C*";
            }
        }
    }
}
