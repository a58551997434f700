/*
 * Editable style of a cell: shape, background as a plain color or a two-color gradient, border
 * color, thickness and radius, and text color, size, font and decorations. It also covers text
 * position, whether text overlays the image, image aspect and filling, and a blocked flag. Colors
 * are strings, while ImageAspect uses the Xamarin.Forms Aspect type.
 */
using Matrix.Shared.Enums;
using static Matrix.Shared.Models.Style;
using Xamarin.Forms;
using Matrix.Shared.Models;


namespace Matrix.Shared.Interfaces
{
  
    public interface ICellStyleDesign
    {
        Shape SelectedShape { get; set; }

        string BackgroundColor { get; set; }

        GradientType Gradient { get; set; }

        string PrimaryGradientColor { get; set; }

        string SecondaryGradientColor { get; set; }

        string BorderColor { get; set; }

        int BorderThickness { get; set; }

        int BorderRadius { get; set; }

        string TextColor { get; set; }

        double TextSize { get; set; }

        string FontFamily { get; set; }

        bool IsTextBold { get; set; }

        bool IsTextItalic { get; set; }

        bool IsTextUnderline { get; set; }

        bool IsTextStrikethrough { get; set; }

        TextPositionEnum SelectedTextPosition { get; set; }

        bool TextOverImage { get; set; }

        Aspect ImageAspect { get; set; }

        double ImageFilling { get; set; }

        bool IsBlocked { get; set; }
    }
}
