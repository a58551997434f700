/*
 * Builds, in code, the grid editor's option panel: a vertical stack with a captioned row of three
 * buttons (cell shape, background colour, border colour), then two templated option views
 * separated by fence lines. The root takes its BindingContext and ClassId from the templated
 * parent. Each child view binds its ClassId back to the root, so they all share it.
 * CreateCellOptionColumn wires each button to a popup's open command and places it above a
 * translated caption. RegisterName records named elements in the root's name scope and fills in
 * their StyleId.
 */
using Matrix.Helpers;
using Matrix.View.Controls;


using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Editor
{
    public partial class GridEditorView : DisposableContent
    {

        private object CreateTextImageOptions()
        {
            var textImageOptions = new StackLayout { Spacing = 30d };
            var nameScope = new NameScope();
            // One scope is shared by every named element below, so each name may be registered
            // only once per panel; registering a name a second time in the same scope throws.
            NameScope.SetNameScope(textImageOptions, nameScope);
            RegisterName(nameScope, "TextImageOptions", textImageOptions);
            // Binding to the templated parent means the panel gets its data only when hosted
            // inside a control template; elsewhere these bindings have no source.
            textImageOptions.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: RelativeBindingSource.TemplatedParent));
            textImageOptions.SetBinding(Element.ClassIdProperty, new Binding("ClassId", source: RelativeBindingSource.TemplatedParent));

            var cellOptions = new StackLayout();
            RegisterName(nameScope, "CellOptions", cellOptions);
            cellOptions.Children.Add(new Label
            {
                Style = (Style)FindStaticResource("GrayText"),
                Text = Translate("Cell")
            });

            var buttonsRow = new StackLayout { Orientation = StackOrientation.Horizontal };
            // While LeftCellOptions reports IsInRange, the three buttons stack vertically 10 apart
            // instead of lying side by side.
            var rangeTrigger = new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("IsInRange", source: LeftCellOptions),
                Value = "True"
            };
            rangeTrigger.Setters.Add(new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Vertical });
            rangeTrigger.Setters.Add(new Setter { Property = StackLayout.SpacingProperty, Value = 10d });
            buttonsRow.Triggers.Add(rangeTrigger);

            var cellShapeButton = new ReactiveLayout();
            RegisterName(nameScope, "CellShapeButton", cellShapeButton);
            buttonsRow.Children.Add(CreateCellOptionColumn(textImageOptions, cellShapeButton, "ReactiveCellShapeButton", ShapeListPopup, "Shape"));

            var cellBackgroundColorButton = new ReactiveLayout();
            RegisterName(nameScope, "CellBackgroundColorButton", cellBackgroundColorButton);
            // The button's fill follows the current cell's BackgroundColor through the root's
            // BindingContext, one-way, so picking a colour elsewhere repaints it.
            cellBackgroundColorButton.SetBinding(ReactiveLayout.FillingColorProperty, new Binding("BindingContext.BackgroundColor", BindingMode.OneWay, source: textImageOptions));
            buttonsRow.Children.Add(CreateCellOptionColumn(textImageOptions, cellBackgroundColorButton, "ReactiveCellBackgroundColorButton", ColorPickerPopup, "Background"));

            var cellBorderColorButton = new ReactiveLayout();
            RegisterName(nameScope, "CellBorderColorButton", cellBorderColorButton);
            cellBorderColorButton.SetBinding(ReactiveLayout.FillingColorProperty, new Binding("BindingContext.BorderColor", BindingMode.OneWay, source: textImageOptions));
            buttonsRow.Children.Add(CreateCellOptionColumn(textImageOptions, cellBorderColorButton, "ReactiveCellBorderColorButton", ColorPickerPopup, "Border"));

            cellOptions.Children.Add(buttonsRow);
            textImageOptions.Children.Add(cellOptions);

            textImageOptions.Children.Add(new BoxView { Style = (Style)FindStaticResource("HorizontalFence") });

            var characterOptions = new ContentView { ControlTemplate = (ControlTemplate)FindStaticResource("DynamicCharacterOptionsTemplate") };
            characterOptions.SetBinding(Element.ClassIdProperty, new Binding("ClassId", source: textImageOptions));
            textImageOptions.Children.Add(characterOptions);

            textImageOptions.Children.Add(new BoxView { Style = (Style)FindStaticResource("HorizontalFence") });

            var textPositionAndImageOptions = new ContentView { ControlTemplate = (ControlTemplate)FindStaticResource("DynamicTextPositionAndImageOptionsTemplate") };
            textPositionAndImageOptions.SetBinding(Element.ClassIdProperty, new Binding("ClassId", source: textImageOptions));
            textImageOptions.Children.Add(textPositionAndImageOptions);

            return textImageOptions;
        }

        /// <summary>
        /// Shared by the three cell buttons: each is styled, tied to the root's ClassId, and given
        /// the tap action of the popup passed in.
        /// </summary>
        private StackLayout CreateCellOptionColumn(StackLayout textImageOptions, ReactiveLayout button, string styleKey, object popup, string caption)
        {
            button.SetBinding(Element.ClassIdProperty, new Binding("ClassId", source: textImageOptions));
            button.HorizontalOptions = LayoutOptions.CenterAndExpand;
            button.Style = (Style)FindStaticResource(styleKey);
            // The popup itself is the binding source, so tapping runs whatever OpenCommand the
            // popup currently exposes.
            button.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("OpenCommand", source: popup));
            // Passing the button as its own parameter lets the popup's open command know which
            // button was tapped.
            button.SetValue(ReactiveLayout.TapCommandParameterProperty, button);
            button.VerticalOptions = LayoutOptions.Center;

            var column = new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand };
            column.Children.Add(button);
            column.Children.Add(new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Translate(caption)
            });
            return column;
        }

        private static void RegisterName(INameScope nameScope, string name, Element element)
        {
            nameScope.RegisterName(name, element);
            // A StyleId that is already set is kept; only a missing one is replaced by the
            // registered name.
            if (element.StyleId == null)
            {
                element.StyleId = name;
            }
        }
    }
}
