/*
 * Shows a popup for editing a cell style and returns the result as a CellStyle. The constructor
 * fills the controls either from a CellStyle passed in or from fixed defaults. While a color
 * picker is open, its sender decides whether picked colors go to the fill, the border or the text.
 * setColor stores each color in a field and shows it on the matching button. Done builds a new
 * CellStyle from those fields and the current control values and dismisses with it. Cancel
 * dismisses with null.
 */
using System;
using System.Linq;
using Matrix.Shared.Models;
using static Matrix.Shared.Models.Style;
using Matrix.Shared.Utility.Events;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup.GridEditorView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditCellStylePopup : Controls.MatrixPopup
    {
        /// <summary>
        /// Holds "Fill", "Stroke", "Text" or "". It is set when a color picker opens and reset when
        /// it closes, and it tells ColorPicker_SelectedColorChanged which color a picked value
        /// replaces.
        /// </summary>
        private string currentColorChanging { get; set; } = "";
        /// <summary>
        /// Done reads colors and the shape from these fields, not from the buttons or the list.
        /// Every color change must therefore go through setColor so that the field and the button
        /// stay in step.
        /// </summary>
        private Color lastSelectedFillingColor { get; set; } = Color.White;
        private Color lastSelectedBorderColor { get; set; } = Color.White;
        private Color lastSelectedTextColor { get; set; } = Color.Black;
        private Shape lastSelectedShape { get; set; } = Shape.Rectangle;
        /// <summary>
        /// Any template that is not a CellStyle is ignored by the cast below, and templateElement
        /// then stays a fresh CellStyle.
        /// </summary>
        public EditCellStylePopup(object template = null)
        {
            //Get Template if post from edit mode
            CellStyle templateElement = new CellStyle();
            if (template != null)
            {
                CellStyle t = template as CellStyle;
                if (t != null)
                    templateElement = t;
            }

            //Initialize component and event handlers
            InitializeComponent();
            // The font item template is assigned before FontList.SelectedItem is set in either
            // branch below.
            FontList.ItemTemplate = CreateFontItemTemplate();

            //Set values from template
            if (template != null)
            {
                NameTextBox.Text = templateElement.Name;
                //Colors
                setColor(Color.FromHex(templateElement.BackgroundColor), "Fill");
                setColor(Color.FromHex(templateElement.BorderColor), "Stroke");
                BorderThicnkessSelector.Value = templateElement.BorderThickness;

                //Shape
                lastSelectedShape = templateElement.SelectedShape;
                RadiusSelector.Value = templateElement.BorderRadius;

                //Text
                setColor(Color.FromHex(templateElement.TextColor), "Text");
                FontList.SelectedItem = templateElement.FontFamily;
                FontSizeStepper.Value = templateElement.TextSize;
                TextPositionPicker.SelectedItem = templateElement.SelectedTextPosition;
                TextOverImageSwitchSettingsLayout.IsSwitchToggled = templateElement.TextOverImage;
                IsBoldTextCheckBox.IsChecked = templateElement.IsTextBold;
                IsItalicTextCheckBox.IsChecked = templateElement.IsTextItalic;
                IsUnderlinedTextCheckBox.IsChecked = templateElement.IsTextUnderline;
                IsStrikethroughTextCheckBox.IsChecked = templateElement.IsTextStrikethrough;

                //Image
                ImageFillingSlider.Value = templateElement.ImageFilling;
                ImageAspectPicker.SelectedItem = templateElement.ImageAspect;
                //Accessibility
                CellBlockedSwitchSettingLayout.IsSwitchToggled = templateElement.IsBlocked;
            }
            else
            {
                //Set default border/background colors
                CellBackgroundColorButton.FillingColor = lastSelectedFillingColor;
                CellBorderColorButton.FillingColor = lastSelectedBorderColor;
                BorderThicnkessSelector.Value = 2;

                //Set default shape radius
                RadiusSelector.Value = 4;

                //Set default text
                TextColorButton.FillingColor = lastSelectedTextColor;
                FontList.SelectedItem = "Arial";
                FontSizeStepper.Value = 24;
                TextPositionPicker.SelectedItem = Shared.Enums.TextPositionEnum.Bottom;

                // default image settings
                ImageFillingSlider.Value = 100;
                ImageAspectPicker.SelectedItem = Aspect.AspectFit;
            }
        }

        //Colors
        private void ColorPickerPopup_Opened(object sender, EventArgs e)
        {
            Controls.DPopupView popup = sender as Controls.DPopupView;
            if (popup is null)
                return;
            // SenderName is mapped to a key that setColor understands. An unknown sender gives "",
            // so colors picked from that popup are ignored.
            switch (popup.SenderName)
            {
                case "CellBackgroundColorButton":
                    currentColorChanging = "Fill";
                    break;
                case "CellBorderColorButton":
                    currentColorChanging = "Stroke";
                    break;
                case "TextColorButton":
                    currentColorChanging = "Text";
                    break;
                default:
                    currentColorChanging = "";
                    break;
            }
        }
        private void ColorPickerPopup_Closed(object sender, EventArgs e)
        {
            // With the key cleared, a color change that arrives while no picker is open matches no
            // case in setColor and is dropped.
            currentColorChanging = "";
        }
        private void ColorPicker_SelectedColorChanged(object sender, PropertyValueChangedEventArgs<Color> e)
        {
            var newColor = e.NewValue;
            setColor(newColor, currentColorChanging);
        }
        /// <summary>
        /// type must be "Fill", "Stroke" or "Text". Any other value, including "", falls through to
        /// default and changes nothing.
        /// </summary>
        private void setColor(Color color, string type)
        {
            switch (type)
            {
                case "Fill":
                    lastSelectedFillingColor = color;
                    CellBackgroundColorButton.FillingColor = color;
                    break;
                case "Stroke":
                    lastSelectedBorderColor = color;
                    CellBorderColorButton.FillingColor = color;
                    break;
                case "Text":
                    lastSelectedTextColor = color;
                    TextColorButton.FillingColor = color;
                    break;
                default:
                    break;
            }
        }

        //Shape
        private void ShapesList_SelectedShapeChanged(object sender, PropertyValueChangedEventArgs<Shape> e)
        {
            // This handler is the only place the shape changes after construction, and Done reads
            // the result.
            lastSelectedShape = e.NewValue;
        }

        //Done/Cancel
        private void CancelReactiveLayout_Tapped(object sender, EventArgs e)
        {
            // Dismissing with null tells the caller the edit was cancelled, as opposed to Done,
            // which dismisses with a CellStyle.
            Dismiss(null);
        }
        private void DoneReactiveLayout_Tapped(object sender, EventArgs e)
        {
            // Colors are written with ToHex, the format the constructor reads back through
            // Color.FromHex. The int casts truncate slider values, so a thickness of 2.7 is stored
            // as 2.
            CellStyle style = new CellStyle()
            {
                Name = NameTextBox.Text,
                SelectedShape = lastSelectedShape,
                BackgroundColor = lastSelectedFillingColor.ToHex(),
                BorderColor = lastSelectedBorderColor.ToHex(),
                BorderThickness = (int)BorderThicnkessSelector.Value,
                BorderRadius = (int)RadiusSelector.Value,
                TextColor = lastSelectedTextColor.ToHex(),
                IsTextBold = IsBoldTextCheckBox.IsChecked,
                IsTextItalic = IsItalicTextCheckBox.IsChecked,
                IsTextUnderline = IsUnderlinedTextCheckBox.IsChecked,
                IsTextStrikethrough = IsStrikethroughTextCheckBox.IsChecked,
                FontFamily = FontList.SelectedItem as string,
                TextSize = (float)FontSizeStepper.Value,
                SelectedTextPosition = (Shared.Enums.TextPositionEnum)TextPositionPicker.SelectedItem,
                TextOverImage = TextOverImageSwitchSettingsLayout.IsSwitchToggled,
                ImageFilling = ImageFillingSlider.Value,
                ImageAspect = (Aspect)(ImageAspectPicker.SelectedItem),
                IsBlocked = CellBlockedSwitchSettingLayout.IsSwitchToggled

            };
            // The caller receives this new CellStyle object, separate from any template that was
            // passed in.
            Dismiss(style);
        }
    }
}
