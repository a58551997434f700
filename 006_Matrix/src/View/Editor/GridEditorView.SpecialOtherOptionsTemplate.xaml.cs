/*
 * Builds in code the view tree for the grid editor's "Other" options and returns its root, a
 * RangeStack whose BindingContext follows the templated parent's. The root holds two stacks bound
 * to its IsInRange flag: one with a header and a button that opens lateral popups, the other
 * hosting an accessibility options template. Styles, colors and converters come from
 * FindTemplateResource, which searches this view's resources and then the application's.
 */
using Matrix.Helpers;
using Matrix.View.Controls;
using Xamarin.Forms; // For View, DataTemplate
using Xamarin.Forms.Internals;

namespace Matrix.View.Editor
{
    public partial class GridEditorView : Matrix.View.Controls.DisposableContent
    {
        // Builds the template holding the "Other" appearance options
        private object LoadSpecialOtherOptionsTemplate()
        {
            var specialOtherOptionsView = new RangeStack();
            var specialResizedOtherAppearanceOptionsButton = new ReactiveLayout();

            // A fresh name scope on the root lets both names be registered here; StyleId is filled
            // only when empty, so an existing id is kept.
            NameScope.SetNameScope(specialOtherOptionsView, new NameScope());
            NameScope.GetNameScope(specialOtherOptionsView).RegisterName("SpecialOtherOptionsView", specialOtherOptionsView);
            if (specialOtherOptionsView.StyleId == null)
            {
                specialOtherOptionsView.StyleId = "SpecialOtherOptionsView";
            }
            NameScope.GetNameScope(specialOtherOptionsView).RegisterName("SpecialResizedOtherAppearanceOptionsButton", specialResizedOtherAppearanceOptionsButton);
            if (specialResizedOtherAppearanceOptionsButton.StyleId == null)
            {
                specialResizedOtherAppearanceOptionsButton.StyleId = "SpecialResizedOtherAppearanceOptionsButton";
            }

            // The BindingContext comes from the templated parent, so this tree gets its data from
            // the control that hosts the template.
            specialOtherOptionsView.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: RelativeBindingSource.TemplatedParent));
            specialOtherOptionsView.SetValue(RangeStack.RangeValueProperty, 175d);

            // Shown while the view is within its range
            var inRangeStack = new StackLayout();
            inRangeStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsInRange", source: specialOtherOptionsView));

            var headerLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Style = (Style)FindTemplateResource("HeaderTextStyleLight"),
                Text = (string)new TranslateExtension { Text = "Other" }.ProvideValue(null),
                TextColor = Color.Gray
            };
            inRangeStack.Children.Add(headerLabel);

            specialResizedOtherAppearanceOptionsButton.HorizontalOptions = LayoutOptions.Center;
            // The normal and mouse-over images use the same file, so the button's image stays the
            // same on hover.
            specialResizedOtherAppearanceOptionsButton.SetValue(ReactiveLayout.ImageProperty, new ImageSourceConverter().ConvertFromInvariantString("Images\\HorizontalMenuMiniN.png"));
            specialResizedOtherAppearanceOptionsButton.MouseOverBorderColor = (Color)FindTemplateResource("SecondaryColorLightTheme");
            specialResizedOtherAppearanceOptionsButton.SetValue(ReactiveLayout.MouseOverImageProperty, new ImageSourceConverter().ConvertFromInvariantString("Images\\HorizontalMenuMiniN.png"));
            specialResizedOtherAppearanceOptionsButton.Style = (Style)FindTemplateResource("ReactivePickerButton");
            // The command source is the element named LateralPanelsPopups, looked up on this view
            // and not in the template's name scope; the next line passes the button itself as the
            // command parameter.
            specialResizedOtherAppearanceOptionsButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("OpenCommand", source: this.FindByName<object>("LateralPanelsPopups")));
            specialResizedOtherAppearanceOptionsButton.SetValue(ReactiveLayout.TapCommandParameterProperty, specialResizedOtherAppearanceOptionsButton);
            specialResizedOtherAppearanceOptionsButton.VerticalOptions = LayoutOptions.Start;
            inRangeStack.Children.Add(specialResizedOtherAppearanceOptionsButton);

            specialOtherOptionsView.Children.Add(inRangeStack);

            // Shown while the view is out of its range
            var outOfRangeStack = new StackLayout();
            // Binds the same IsInRange flag as the first stack, passed through the resource keyed
            // InverseBooleanConverter; if that lookup yields null, the cast gives a null converter
            // and the raw flag is used.
            outOfRangeStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsInRange", converter: (IValueConverter)FindTemplateResource("InverseBooleanConverter"), source: specialOtherOptionsView));

            var accessibilityOptionsView = new ContentView
            {
                ControlTemplate = (ControlTemplate)FindTemplateResource("DynamicAccessibilityOptionsTemplate")
            };
            outOfRangeStack.Children.Add(accessibilityOptionsView);

            specialOtherOptionsView.Children.Add(outOfRangeStack);

            return specialOtherOptionsView;
        }

        /// <summary>
        /// Returns null when neither dictionary has the key. Reference-type casts at the callers
        /// then yield null, but the (Color) unbox of a null value throws.
        /// </summary>
        private object FindTemplateResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            // Keeps the result null when Application.Current or its Resources is null, since the
            // null-conditional calls then skip TryGetValue.
            value = null;
            Application.Current?.Resources?.TryGetValue(key, out value);
            return value;
        }
    }
}
