/*
 * Builds the grid layout popup in code and returns it wrapped in a styled ThicknedFrame. The popup
 * is a horizontal row of sections: cell spacing, mode, position and zoom, each with a gray header
 * label over a picker. Every picker writes its selection two-way into GridWorkingArea's binding
 * context. The whole row appears only while the up-buttons bar reports the layout button as its
 * sender, and the position and zoom sections appear only in the ComputerControl grid type.
 */
using System.Collections.Generic;
using Matrix.Helpers;
using Matrix.View.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Editor
{
    public partial class GridEditorView : DisposableContent
    {
        private object LoadGridLayoutPopupTemplate()
        {
            var gridLayoutPopup = new StackLayout();
            var spacingPicker = CreateEnumPicker("SpacingPicker", "GridSpacingEnum", "BindingContext.SelectedCellSpacing");
            var gridTypePicker = CreateEnumPicker("GridTypePicker", "GridType", "BindingContext.SelectedGridType");
            var gridPositionPicker = CreateEnumPicker("GridPositionPicker", "GridPosition", "BindingContext.SelectedGridPosition");
            var gridZoomPicker = new Picker();

            var frame = new ThicknedFrame();
            // Registering the popup and pickers in a name scope on the frame lets them be looked
            // up by name inside the frame, as they would be from XAML.
            var nameScope = new NameScope();
            NameScope.SetNameScope(frame, nameScope);
            ((INameScope)nameScope).RegisterName("GridLayoutPopup", gridLayoutPopup);
            gridLayoutPopup.StyleId = "GridLayoutPopup";
            ((INameScope)nameScope).RegisterName("SpacingPicker", spacingPicker);
            ((INameScope)nameScope).RegisterName("GridTypePicker", gridTypePicker);
            ((INameScope)nameScope).RegisterName("GridPositionPicker", gridPositionPicker);
            ((INameScope)nameScope).RegisterName("GridZoomPicker", gridZoomPicker);
            gridZoomPicker.StyleId = "GridZoomPicker";

            frame.Style = (Style)FindStaticResource("PopupThicknedFrameBase");

            gridLayoutPopup.HorizontalOptions = LayoutOptions.Center;
            gridLayoutPopup.Orientation = StackOrientation.Horizontal;
            gridLayoutPopup.Spacing = 10d;
            // The popup starts hidden, and the trigger below shows it; when the trigger's
            // condition stops holding, the setter is undone and the popup hides again.
            gridLayoutPopup.IsVisible = false;

            var layoutButtonTrigger = new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("SenderName", source: UpButtonsBarPopups),
                Value = "LayoutButton"
            };
            layoutButtonTrigger.Setters.Add(CreateVisibleSetter());
            gridLayoutPopup.Triggers.Add(layoutButtonTrigger);

            var spacingSection = new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand };
            spacingSection.Children.Add(CreateHeaderLabel("CellSpacing"));
            spacingSection.Children.Add(spacingPicker);
            gridLayoutPopup.Children.Add(spacingSection);

            // A one-unit-wide BoxView styled as a vertical divider between the spacing and mode
            // sections.
            var fence = new BoxView
            {
                Style = (Style)FindStaticResource("VerticalFence"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 1d
            };
            gridLayoutPopup.Children.Add(fence);

            var modeSection = new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand };
            modeSection.Children.Add(CreateHeaderLabel("Mode"));
            modeSection.Children.Add(gridTypePicker);
            gridLayoutPopup.Children.Add(modeSection);

            // The position and zoom sections each get their own trigger instance, so each shows
            // only while the selected grid type matches "ComputerControl".
            var positionSection = new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand, IsVisible = false };
            positionSection.Triggers.Add(CreateComputerControlTrigger());
            positionSection.Children.Add(CreateHeaderLabel("Position"));
            positionSection.Children.Add(gridPositionPicker);
            gridLayoutPopup.Children.Add(positionSection);

            var zoomSection = new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand, IsVisible = false };
            zoomSection.Triggers.Add(CreateComputerControlTrigger());
            zoomSection.Children.Add(CreateHeaderLabel("Zoom"));
            gridZoomPicker.ItemDisplayBinding = new Binding(".", converter: (IValueConverter)FindStaticResource("TranslateConverter"));
            // The zoom items are plain strings, so the bound percentage must equal one of them,
            // for example "100 %", for the picker to show a selection.
            gridZoomPicker.SetBinding(Picker.SelectedItemProperty, new Binding("BindingContext.SelectedGridZoomPercentage", BindingMode.TwoWay, source: GridWorkingArea));
            gridZoomPicker.WidthRequest = 125d;
            gridZoomPicker.ItemsSource = new List<string>
            {
                "25 %", "50 %", "60 %", "70 %", "75 %", "80 %",
                "90 %", "100 %", "125 %", "150 %", "175 %", "200 %"
            };
            zoomSection.Children.Add(gridZoomPicker);
            gridLayoutPopup.Children.Add(zoomSection);

            // The row is passed to the frame through its ContentTemplateProperty rather than set
            // as direct content.
            frame.SetValue(ThicknedFrame.ContentTemplateProperty, gridLayoutPopup);
            return frame;
        }

        /// <summary>
        /// Translates the key once, when the label is created, and applies the light header style
        /// with gray text.
        /// </summary>
        private Label CreateHeaderLabel(string textKey)
        {
            return new Label
            {
                Style = (Style)FindStaticResource("HeaderTextStyleLight"),
                Text = (string)new TranslateExtension { Text = textKey }.ProvideValue(null),
                TextColor = Color.Gray
            };
        }

        /// <summary>
        /// Builds a picker whose items come from converting the static resource named by enumKey
        /// with EnumToArrayConverter, and whose items are displayed through TranslateConverter. For
        /// example, "GridType" yields the mode choices, and the selection is bound two-way to
        /// BindingContext.SelectedGridType on GridWorkingArea.
        /// </summary>
        private Picker CreateEnumPicker(string styleId, string enumKey, string selectedItemPath)
        {
            var picker = new Picker { StyleId = styleId };
            picker.ItemDisplayBinding = new Binding(".", converter: (IValueConverter)FindStaticResource("TranslateConverter"));
            picker.SetBinding(Picker.ItemsSourceProperty, new Binding(".", converter: (IValueConverter)FindStaticResource("EnumToArrayConverter"), source: FindStaticResource(enumKey)));
            picker.SetBinding(Picker.SelectedItemProperty, new Binding(selectedItemPath, BindingMode.TwoWay, source: GridWorkingArea));
            picker.WidthRequest = 125d;
            return picker;
        }

        /// <summary>
        /// Returns a new trigger on each call because a trigger is attached to one element; it sets
        /// IsVisible while GridWorkingArea's selected grid type equals "ComputerControl".
        /// </summary>
        private DataTrigger CreateComputerControlTrigger()
        {
            var trigger = new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("BindingContext.SelectedGridType", source: GridWorkingArea),
                Value = "ComputerControl"
            };
            trigger.Setters.Add(CreateVisibleSetter());
            return trigger;
        }

        /// <summary>
        /// Shared by every trigger here: it only ever turns visibility on, and hiding relies on the
        /// element's default IsVisible being false.
        /// </summary>
        private static Setter CreateVisibleSetter()
        {
            return new Setter { Property = VisualElement.IsVisibleProperty, Value = true };
        }
    }
}
