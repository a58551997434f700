/*
 * Holds visual style settings: colours, border, gradient, shape, font and text decorations, and
 * where a main label and a main image sit in a two-by-two grid. Most setters just store their
 * value through the base SetProperty. A few derive other properties: SelectedGradient maps its
 * string onto Gradient, and the four text flags rebuild ContentTextAttributes and
 * ContentTextDecorations through SetTextStyle. SelectedTextPosition, SourceImagePath and
 * TextOverImage re-run SetTextPosition, which rewrites the row, column and span values and the
 * four size strings. The field defaults match the layout SetTextPosition gives when there is no
 * image: label and image both cover the whole grid.
 */
using Matrix.Shared.Enums;
using System;
using Xamarin.Forms;

namespace Matrix.Shared.Models
{
    public class Style : EntityBase
    {
        #region Private properties...
        private string _BackgroundColor;

        private int _BorderThickness;

        private int _BorderRadius;

        private string _BorderColor;

        private bool _FitToParent = true;

        private string _PrimaryGradientColor;

        private string _SecondaryGradientColor;

        private GradientType _Gradient;

        /// <summary>
        /// String form of the gradient, and it starts as "None". SelectedGradient keeps it in step
        /// with _Gradient only when one of its six known strings is assigned.
        /// </summary>
        String _selectedGradient = "None";

        Shape _SelectedShape;

        /// <summary>
        /// Starts at Bottom, and _textPosition starts at "Bottom" as well. SelectedTextPosition
        /// does not write TextPosition, so the two stay equal only if callers set both.
        /// </summary>
        TextPositionEnum _selectedTextPosition = TextPositionEnum.Bottom;

        private string _textPosition = "Bottom";

        private string _sourceImagePath;

        private double _imageFilling;

        private bool _textOverImage;

        /// <summary>
        /// Nullable, so a style can hold no text size at all, and it defaults to 20.
        /// </summary>
        private double? _textSize = 20;

        private string _fontFamily = "Arial";

        /// <summary>
        /// Label placement defaults to row 0, column 0, spanning two rows and two columns. That is
        /// the same full-grid placement SetTextPosition uses when SourceImagePath is empty.
        /// </summary>
        private int? _mainLabelRow = 0;
        private int? _mainLabelColumn = 0;
        private int? _mainLabelRowSpan = 2;
        private int? mainLabelColumnSpan = 2;

        /// <summary>
        /// Image placement has the same full-grid defaults as the label, so both overlap until
        /// SetTextPosition picks a side.
        /// </summary>
        private int? _mainImageRow = 0;
        private int? _mainImageColumn = 0;
        private int? _mainImageRowSpan = 2;
        private int? _mainImageColumnSpan = 2;

        /// <summary>
        /// Size strings take an R or C prefix followed by * or Auto. SetTextPosition writes only
        /// the four values R*, RAuto, C* and CAuto.
        /// </summary>
        private string _topRowHeight = "R*";

        private string _bottomRowHeight = "R*";

        private string _leftColumnWidth = "C*";

        private string _rightColumnWidth = "C*";

        private string _contentTextColor = "#000000";

        private bool _isTextBold = false;

        private bool _isTextItalic = false;

        private bool _isTextUnderline = false;

        private bool _isTextStrikethrough = false;

        /// <summary>
        /// ContentTextAttributes and ContentTextDecorations are derived values. SetTextStyle
        /// rewrites them from the four bool flags whenever one of those flags changes.
        /// </summary>
        private FontAttributes _contentTextAttributes;

        TextDecorations _contentTextDecorations;

        private Aspect _imageAspect;

        private bool _isBlocked = false;

        #endregion

        #region Getters Setters...
        public string NewProp { get; set; }
        public string BackgroundColor { get { return _BackgroundColor; } set => SetProperty(ref _BackgroundColor, value); }
        public int BorderThickness { get { return _BorderThickness; } set => SetProperty(ref _BorderThickness, value); }
        public int BorderRadius { get { return _BorderRadius; } set => SetProperty(ref _BorderRadius, value); }
        public string BorderColor { get { return _BorderColor; } set => SetProperty(ref _BorderColor, value); }
        public string PrimaryGradientColor { get { return _PrimaryGradientColor; } set => SetProperty(ref _PrimaryGradientColor, value); }
        public string SecondaryGradientColor { get { return _SecondaryGradientColor; } set => SetProperty(ref _SecondaryGradientColor, value); }
        public bool FitToParent { get { return _FitToParent; } set => SetProperty(ref _FitToParent, value); }
        public GradientType Gradient { get { return _Gradient; } set => SetProperty(ref _Gradient, value); }

        public string SelectedGradient
        {
            get { return _selectedGradient; }
            set
            {
                // Assigning the current string returns at once, so nothing is recomputed and no
                // notification is raised.
                if (_selectedGradient == value)
                {
                    return;
                }
                else
                {
                    string oldValue = _selectedGradient;
                    _selectedGradient = value;
                    // Any string other than these six is still stored in _selectedGradient, but
                    // Gradient keeps its earlier value. For example, "Diagonal" leaves Gradient as
                    // it was.
                    switch(_selectedGradient)
                    {
                        case "None":
                            Gradient = GradientType.None;
                            break;

                        case "LeftToRight":
                            Gradient = GradientType.LeftToRight;
                            break;

                        case "RightToLeft":
                            Gradient = GradientType.RightToLeft;
                            break;

                        case "UpToDown":
                            Gradient = GradientType.UpToDown;
                            break;

                        case "DownToUp":
                            Gradient = GradientType.DownToUp;
                            break;

                        case "Radial":
                            Gradient = GradientType.Radial;
                            break;
                    }
                    // Unlike the other setters, this one notifies through OnPropertyChanged
                    // directly, passing the previous string and the property name. That call comes
                    // after Gradient has already been updated.
                    OnPropertyChanged(oldValue, nameof(SelectedGradient));
                }
            }
        }

        public Shape SelectedShape { get { return _SelectedShape; } set => SetProperty(ref _SelectedShape, value); }

        /// <summary>
        /// The equality check comes first, so the first assignment of Bottom is skipped. It does
        /// not trigger a layout pass, because Bottom is already the field default.
        /// </summary>
        public TextPositionEnum SelectedTextPosition { get { return _selectedTextPosition; } set { if (_selectedTextPosition == value) return;
                SetProperty(ref _selectedTextPosition, value);
                // The enum name is passed as a string, so the layout changes only if that name
                // matches one of the case labels in SetTextPosition.
                SetTextPosition(value.ToString());
            } }

        public string TextPosition { get { return _textPosition; } set => SetProperty(ref _textPosition, value); }

        /// <summary>
        /// Changing the image path re-runs SetTextPosition, as do changes to the position or
        /// TextOverImage.
        /// </summary>
        public string SourceImagePath
        {
            get
            {
                return _sourceImagePath;
            }
            set
            {
                SetProperty(ref _sourceImagePath, value);
                SetTextPosition(SelectedTextPosition.ToString());
            }

        }

        public double ImageFilling
        {
            get { return _imageFilling; }
            set
            {
                SetProperty(ref _imageFilling, value);
            }
        }

        /// <summary>
        /// Toggling this flag re-runs SetTextPosition. When set to true, only the image placement
        /// is reset, and the label keeps whatever cell it had.
        /// </summary>
        public bool TextOverImage
        {
            get { return _textOverImage; }
            set
            {
                // The guard stops a repeated assignment of the same value from re-running the
                // layout pass.
                if (_textOverImage == value)
                {
                    return;
                }
                else
                {
                    SetProperty(ref _textOverImage, value);
                    SetTextPosition(SelectedTextPosition.ToString());
                }               
            }
        }

        public double? TextSize
        {
            get
            {
                return _textSize;
            }
            set
            {
                SetProperty(ref _textSize, value);
            }
        }

        public string FontFamily
        {
            get { return _fontFamily; }
            set
            {
                SetProperty(ref _fontFamily, value);
            }
        }

        public int? MainLabelRow
        {
            get
            {
                return _mainLabelRow;
            }
            set
            {
                SetProperty(ref _mainLabelRow, value);
            }
        }

        public int? MainLabelColumn
        {
            get
            {
                return _mainLabelColumn;
            }
            set
            {
                SetProperty(ref _mainLabelColumn, value);
            }
        }

        public int? MainLabelRowSpan
        {
            get
            {
                return _mainLabelRowSpan;
            }
            set
            {
                SetProperty(ref _mainLabelRowSpan, value);
            }
        }

        public int? MainLabelColumnSpan
        {
            get
            {
                return mainLabelColumnSpan;
            }
            set
            {
                SetProperty(ref mainLabelColumnSpan, value);
            }
        }

        public int? MainImageRow
        {
            get
            {
                return _mainImageRow;
            }
            set
            {
                SetProperty(ref _mainImageRow, value);
            }
        }

        public int? MainImageColumn
        {
            get
            {
                return _mainImageColumn;
            }
            set
            {
                SetProperty(ref _mainImageColumn, value);
            }
        }

        public int? MainImageRowSpan
        {
            get
            {
                return _mainImageRowSpan;
            }
            set
            {
                SetProperty(ref _mainImageRowSpan, value);
            }
        }

        public int? MainImageColumnSpan
        {
            get
            {
                return _mainImageColumnSpan;
            }
            set
            {
                SetProperty(ref _mainImageColumnSpan, value);
            }
        }

        public string TopRowHeight
        {
            get { return _topRowHeight; }
            set
            {
                SetProperty(ref _topRowHeight, value);
            }
        }

        public string BottomRowHeight
        {
            get { return _bottomRowHeight; }
            set
            {
                SetProperty(ref _bottomRowHeight, value);
            }
        }

        public string LeftColumnWidth
        {
            get { return _leftColumnWidth; }
            set
            {
                SetProperty(ref _leftColumnWidth, value);
            }
        }

        public string RightColumnWidth
        {
            get { return _rightColumnWidth; }
            set
            {
                SetProperty(ref _rightColumnWidth, value);
            }
        }

        public string ContentTextColor
        {
            get { return _contentTextColor; }
            set { SetProperty(ref _contentTextColor, value); }
        }

        /// <summary>
        /// Each of the four text flags has the same pattern: skip when unchanged, store, then call
        /// SetTextStyle.
        /// </summary>
        public bool IsTextBold
        {
            get
            {
                return _isTextBold;
            }
            set
            {
                if (_isTextBold == value)
                {
                    return;
                }
                else
                {
                    // SetProperty must run before SetTextStyle, because SetTextStyle reads the
                    // flag through its getter. Swapping the two lines would derive the attributes
                    // from the old value.
                    SetProperty(ref _isTextBold, value);

                    SetTextStyle();
                }
            }
        }

        public bool IsTextItalic
        {
            get
            {
                return _isTextItalic;
            }
            set
            {
                if (_isTextItalic == value)
                {
                    return;
                }
                else
                {
                    SetProperty(ref _isTextItalic, value);
                    SetTextStyle();
                }
            }
        }

        public bool IsTextUnderline
        {
            get
            {
                return _isTextUnderline;
            }
            set
            {
                if (_isTextUnderline == value)
                {
                    return;
                }
                else
                {
                    SetProperty(ref _isTextUnderline, value);

                    SetTextStyle();
                }
            }
        }

        public bool IsTextStrikethrough
        {
            get
            {
                return _isTextStrikethrough;
            }
            set
            {
                if (_isTextStrikethrough == value)
                {
                    return;
                }
                else
                {
                    SetProperty(ref _isTextStrikethrough, value);

                    SetTextStyle();
                }
            }
        }

        /// <summary>
        /// Normally written by SetTextStyle. A direct assignment here lasts only until the next
        /// change to IsTextBold or IsTextItalic.
        /// </summary>
        public FontAttributes ContentTextAttributes
        {
            get
            {
                return _contentTextAttributes;
            }
            set
            {
                SetProperty(ref _contentTextAttributes, value);
            }
        }

        /// <summary>
        /// Normally written by SetTextStyle. A direct assignment lasts only until IsTextUnderline
        /// or IsTextStrikethrough changes.
        /// </summary>
        public TextDecorations ContentTextDecorations
        {
            get { return _contentTextDecorations; }
            set
            {
                SetProperty(ref _contentTextDecorations, value);
            }
        }

        public Aspect ImageAspect
        {
            get { return _imageAspect; }
            set
            {
                SetProperty(ref _imageAspect, value);
            }
        }

        public bool IsBlocked
        {
            get
            {
                return _isBlocked;
            }
            set
            {
                SetProperty(ref _isBlocked, value);
            }
        }
        #endregion

        #region enums
        public enum Shape
        {
            None,
            Rectangle,
            Cloud,
            Circle,
            ArrowLeft,
            ArrowRight,
            ArrowUp,
            ArrowDown

        }

        #endregion

        /// <summary>
        /// Rebuilds the two derived text properties from the current flags. Each group of four if
        /// statements covers every true/false pair exactly once, so exactly one assignment per
        /// group runs.
        /// </summary>
        private void SetTextStyle()
        {

            // Bold and italic are combined as Xamarin.Forms FontAttributes flags. For example,
            // bold true with italic false gives Bold, and both true gives Bold | Italic.
            if (IsTextBold == false && IsTextItalic == false)
            {
                ContentTextAttributes = FontAttributes.None;
            }
            if (IsTextItalic == false && IsTextBold == true)
            {
                ContentTextAttributes = FontAttributes.Bold;
            }
            if (IsTextItalic == true && IsTextBold == false)
            {
                ContentTextAttributes = FontAttributes.Italic;
            }
            if (IsTextBold == true && IsTextItalic == true)
            {
                ContentTextAttributes = FontAttributes.Bold | FontAttributes.Italic;
            }

            //////////////////////////////////////////////////////////////////
            /////   SET TEXT DECORATION   //////
            /// ////////////////////////////////////////
            /// 
            if (IsTextUnderline == false && IsTextStrikethrough == false)
            {
                ContentTextDecorations = TextDecorations.None;
            }
            // Underline and strikethrough combine the same way. For example, strikethrough true
            // with underline true gives Strikethrough | Underline, and both false gives None.
            if (IsTextStrikethrough == true && IsTextUnderline == false)
            {
                ContentTextDecorations = Xamarin.Forms.TextDecorations.Strikethrough;
            }
            if (IsTextStrikethrough == false && IsTextUnderline == true)
            {
                ContentTextDecorations = TextDecorations.Underline;
            }
            if (IsTextStrikethrough == true && IsTextUnderline == true)
            {
                ContentTextDecorations = Xamarin.Forms.TextDecorations.Strikethrough | TextDecorations.Underline;
            }

        }

        /// <summary>
        /// Lays out the label and the image in the grid for a given text position. The result
        /// depends on SourceImagePath, TextOverImage and the position string. Every assignment goes
        /// through a property setter, so each changed value is stored through SetProperty.
        /// </summary>
        public void SetTextPosition(string position)
        {

            // A null or empty image path skips the whole switch and falls to the else branch,
            // which resets everything to the full-grid layout.
            if (!string.IsNullOrEmpty(SourceImagePath))
            {
                // With the text beside the image, the switch matches only "Left", "Top", "Right",
                // "Bottom" and "Center". Any other string leaves every placement and size
                // unchanged.
                if (TextOverImage == false)
                {
                    switch (position)
                    {
                        // Left puts the label in column 0 and the image in column 1, each spanning
                        // both rows. LeftColumnWidth becomes CAuto, so only the label column
                        // changes size mode.
                        case "Left":
                            MainLabelRow = 0;
                            MainLabelColumn = 0;
                            MainLabelRowSpan = 2;
                            MainLabelColumnSpan = 1;
                            MainImageRow = 0;
                            MainImageColumn = 1;
                            MainImageRowSpan = 2;
                            MainImageColumnSpan = 1;
                            TopRowHeight = "R*";
                            BottomRowHeight = "R*";
                            LeftColumnWidth = "CAuto";
                            RightColumnWidth = "C*";
                            break;
                        // Top puts the label in row 0 and the image in row 1, each spanning both
                        // columns. TopRowHeight becomes RAuto for the label row.
                        case "Top":
                            MainLabelRow = 0;
                            MainLabelColumn = 0;
                            MainLabelRowSpan = 1;
                            MainLabelColumnSpan = 2;
                            MainImageRow = 1;
                            MainImageColumn = 0;
                            MainImageRowSpan = 1;
                            MainImageColumnSpan = 2;
                            TopRowHeight = "RAuto";
                            BottomRowHeight = "R*";
                            LeftColumnWidth = "C*";
                            RightColumnWidth = "C*";
                            break;
                        // Right mirrors Left, with the label in column 1 and the image in column
                        // 0. Both column widths stay C*, unlike Left, which sets CAuto.
                        case "Right":
                            MainLabelRow = 0;
                            MainLabelColumn = 1;
                            MainLabelRowSpan = 2;
                            MainLabelColumnSpan = 1;
                            MainImageRow = 0;
                            MainImageColumn = 0;
                            MainImageRowSpan = 2;
                            MainImageColumnSpan = 1;
                            TopRowHeight = "R*";
                            BottomRowHeight = "R*";
                            LeftColumnWidth = "C*";
                            RightColumnWidth = "C*";
                            break;
                        // Bottom puts the image in row 0 and the label in row 1. BottomRowHeight
                        // becomes RAuto for the label row.
                        case "Bottom":
                            MainLabelRow = 1;
                            MainLabelColumn = 0;
                            MainLabelRowSpan = 1;
                            MainLabelColumnSpan = 2;
                            MainImageRow = 0;
                            MainImageColumn = 0;
                            MainImageRowSpan = 1;
                            MainImageColumnSpan = 2;
                            TopRowHeight = "R*";
                            BottomRowHeight = "RAuto";
                            LeftColumnWidth = "C*";
                            RightColumnWidth = "C*";
                            break;
                        // Center makes the label and the image each span the whole two-by-two
                        // grid, so the label is drawn over the image area.
                        case "Center":
                            MainLabelRow = 0;
                            MainLabelColumn = 0;
                            MainLabelRowSpan = 2;
                            MainLabelColumnSpan = 2;
                            MainImageRow = 0;
                            MainImageColumn = 0;
                            MainImageRowSpan = 2;
                            MainImageColumnSpan = 2;
                            TopRowHeight = "R*";
                            BottomRowHeight = "R*";
                            LeftColumnWidth = "C*";
                            RightColumnWidth = "C*";
                            break;
                    }
                }

                // When text is over the image, only the image is stretched to the full grid. The
                // label's row, column and span, and the size strings, keep their earlier values.
                if (TextOverImage == true)
                {
                    MainImageRow = 0;
                    MainImageColumn = 0;
                    MainImageRowSpan = 2;
                    MainImageColumnSpan = 2;
                }
            }
            else
            {
                // With no image, every placement and size is reset to the defaults set in the
                // field initializers.
                MainLabelRow = 0;
                MainLabelColumn = 0;
                MainLabelRowSpan = 2;
                MainLabelColumnSpan = 2;
                MainImageRow = 0;
                MainImageColumn = 0;
                MainImageRowSpan = 2;
                MainImageColumnSpan = 2;
                TopRowHeight = "R*";
                BottomRowHeight = "R*";
                LeftColumnWidth = "C*";
                RightColumnWidth = "C*";
            }

        }

        /// <summary>
        /// CellContainer is the related container object, and CellConteinerID holds its identifier.
        /// Both are plain auto-properties.
        /// </summary>
        public CellContainer CellContainer { get; set; }
        public string CellConteinerID { get; set; }
    }
}
