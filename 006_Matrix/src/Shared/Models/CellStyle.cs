/*
 * Holds the look of one cell: its shape, fill color or two-color gradient, border, text format and
 * position, how an image is fitted, and two flags for erasing and blocking. Colors are kept as hex
 * strings. A new instance is a white rectangle with a 2-wide border and radius 4, holding black
 * 24-size bold-free Arial text at the bottom.
 */
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Xamarin.Forms;

namespace Matrix.Shared.Models
{
    public class CellStyle : EntityBase, ICellStyleDesign
    {
        #region Properties

        /// <summary>
        /// Key of the owning user, paired with the User navigation property below.
        /// </summary>
        public string UserID { get; set; }

        public User User { get; set; }

        public Style.Shape SelectedShape { get; set; } = Style.Shape.Rectangle;

        public string BackgroundColor { get; set; } = "#FFFFFF";

        public string PrimaryGradientColor { get; set; } = "#FFFFFF";

        public string SecondaryGradientColor { get; set; } = "#FFFFFF";

        /// <summary>
        /// No initializer, so the gradient starts as the enum's zero-valued member.
        /// </summary>
        public GradientType Gradient { get; set; }

        public string BorderColor { get; set; } = "#FFFFFF";

        public int BorderThickness { get; set; } = 2;

        public int BorderRadius { get; set; } = 4;

        public string TextColor { get; set; } = "#000000";

        public double TextSize { get; set; } = 24;

        public string FontFamily { get; set; } = "Arial";

        public bool IsTextBold { get; set; }

        public bool IsTextItalic { get; set; }

        public bool IsTextUnderline { get; set; }

        public bool IsTextStrikethrough { get; set; }

        public TextPositionEnum SelectedTextPosition { get; set; } = TextPositionEnum.Bottom;

        public bool TextOverImage { get; set; }

        /// <summary>
        /// No initializer, so it starts as Xamarin.Forms' zero-valued Aspect member, AspectFit.
        /// </summary>
        public Aspect ImageAspect { get; set; }

        public double ImageFilling { get; set; } = 100;

        public bool IsErasable { get; set; } = true;

        public bool IsBlocked { get; set; } = false;


        #endregion Properties

    }

}
