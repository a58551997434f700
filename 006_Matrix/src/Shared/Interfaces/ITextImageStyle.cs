/*
 * Declares the style of a cell that shows text and an image: background, border, gradient colors
 * and shape, text position, font and decorations, image aspect, and grid placement for the main
 * label and image. Colors and row or column sizes are strings, so whoever applies the style has to
 * interpret them.
 */
using Matrix.Shared.Enums;
using static Matrix.Shared.Models.Style;
using Xamarin.Forms;
using Matrix.Shared.Models;

namespace Matrix.Shared.Interfaces;

public interface ITextImageStyle
{
    string BackgroundColor { get; set; } 
    int BorderThickness { get; set; }
    int BorderRadius { get; set; }
    string BorderColor { get; set; } 
    string PrimaryGradientColor { get; set; }
    string SecondaryGradientColor { get; set; }
    bool FitToParent { get; set; }
    GradientType Gradient { get; set; } 
    Shape SelectedShape { get; set; } 
    string TextPosition { get; set; } 
    bool TextOverImage { get; set; }
    bool IsTextBold { get; set; }
    bool IsTextItalic { get; set; }
    bool IsTextUnderline { get; set; }
    bool IsTextStrikethrough { get; set; }
    /// <summary>
    /// TextSize is nullable, so a style can leave the size unset.
    /// </summary>
    double? TextSize { get; set; }
    string ContentTextColor { get; set; } 
    string SourceImagePath { get; set; }
    string ContentText { get; set; }
    string FontFamily { get; set; }
    FontAttributes ContentTextAttributes { get; set; }
    TextDecorations ContentTextDecorations { get; set; }
    Aspect ImageAspect { get; set; }

    /// <summary>
    /// The row, column and span values are nullable, so placement can be left unset separately for
    /// the label and for the image.
    /// </summary>
    int? MainLabelRow { get; set; }
    int? MainLabelColumn { get; set; }
    int? MainLabelRowSpan { get; set; }
    int? MainLabelColumnSpan { get; set; }

    int? MainImageRow { get; set; }
    int? MainImageColumn { get; set; }
    int? MainImageRowSpan { get; set; }
    int? MainImageColumnSpan { get; set; }

    /// <summary>
    /// Row heights and column widths are strings rather than numbers and are not checked by the
    /// type system.
    /// </summary>
    string TopRowHeight { get; set; }                
    string BottomRowHeight { get; set; }             
    string LeftColumnWidth { get; set; }      
    string RightColumnWidth { get; set; }
}
