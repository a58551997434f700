/*
 * Builds, in code, the grid editor's character-formatting panel as a RangeStack that shows either
 * a full layout or a compact one, depending on its IsInRange value. The stack takes its data
 * context from its templated parent. Child bindings with no source read FontFamily, TextSize and
 * the text-style flags from that inherited context. The IsInRange bindings and triggers read from
 * the stack itself. The colour, font-family and preview buttons open ColorPickerPopup,
 * FontFamiliesPopup and LateralPanelsPopups through each popup's OpenCommand, passing the tapped
 * button as the parameter.
 */
using Matrix.Helpers;
using Matrix.Resources;
using Matrix.Shared.Enums;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Style = Xamarin.Forms.Style;

namespace Matrix.View.Editor
{
    public partial class GridEditorView : Matrix.View.Controls.DisposableContent
    {
        /// <summary>
        /// Each call builds a new, independent control tree and looks up every style, converter and
        /// colour resource again; nothing is cached between calls.
        /// </summary>
        private object LoadCharacterOptionsTemplate()
        {
            var characterOptions = new RangeStack { StyleId = "CharacterOptions" };
            // Binds the stack's context to its templated parent's, so the child bindings that name
            // characterOptions as source can read "BindingContext.TextColor" through it.
            characterOptions.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext", source: RelativeBindingSource.TemplatedParent));
            characterOptions.SetBinding(Element.ClassIdProperty, new Binding("ClassId", source: RelativeBindingSource.Self));
            // The value given to RangeStack's range check; everything below reacts only to the
            // resulting IsInRange, never to this number directly.
            characterOptions.SetValue(RangeStack.RangeValueProperty, 175d);

            // A property trigger on the stack itself sets spacing to 10 while IsInRange is true;
            // when it turns false, the setter is undone and the stack's own spacing returns.
            var inRangeTrigger = new Trigger(typeof(RangeStack)) { Property = RangeStack.IsInRangeProperty, Value = true };
            inRangeTrigger.Setters.Add(new Setter { Property = StackLayout.SpacingProperty, Value = 10d });
            characterOptions.Triggers.Add(inRangeTrigger);

            // Header label, shortened to a centered sample when the panel is narrow
            var characterLabel = new Label
            {
                Style = (Style)FindStaticResource("GrayText"),
                Text = (string)new TranslateExtension { Text = "Character" }.ProvideValue(null)
            };
            // A DataTrigger is used rather than a Trigger because the watched property belongs to
            // another element, characterOptions, not to the label.
            var compactLabelTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsInRange", source: characterOptions),
                Value = true
            };
            compactLabelTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = "Abc" });
            compactLabelTrigger.Setters.Add(new Setter { Property = Label.HorizontalOptionsProperty, Value = LayoutOptions.Center });
            characterLabel.Triggers.Add(compactLabelTrigger);
            characterOptions.Children.Add(characterLabel);

            // Text colour and style toggles
            var colorAndStyleRow = new StackLayout { Orientation = StackOrientation.Horizontal };

            var textColorButton = new ReactiveLayout { StyleId = "TextColorButton" };
            // Copies the stack's ClassId onto the colour button, so both carry the same
            // identifier.
            textColorButton.SetBinding(Element.ClassIdProperty, new Binding("ClassId", source: characterOptions));
            // One-way only: the button's fill follows the context's TextColor through the
            // converter, but choosing a colour never writes back through this binding.
            textColorButton.SetBinding(ReactiveLayout.FillingColorProperty,
                new Binding("BindingContext.TextColor", BindingMode.OneWay, (IValueConverter)FindStaticResource("ContentTextColorConverter"), source: characterOptions));
            textColorButton.HorizontalOptions = LayoutOptions.CenterAndExpand;
            textColorButton.Style = (Style)FindStaticResource("ReactiveCellTextColorButton");
            textColorButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("OpenCommand", source: ColorPickerPopup));
            // The button passes itself as the command parameter, so OpenCommand receives the
            // element that was tapped.
            textColorButton.SetValue(ReactiveLayout.TapCommandParameterProperty, textColorButton);
            textColorButton.VerticalOptions = LayoutOptions.Center;
            colorAndStyleRow.Children.Add(textColorButton);

            var styleToggles = new StackLayout { HorizontalOptions = LayoutOptions.Start };
            // The inverse converter hides the four toggles while IsInRange is true. In that case
            // the compact preview button added at the end takes their place.
            styleToggles.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsInRange", converter: (IValueConverter)FindStaticResource("InverseBooleanConverter"), source: characterOptions));
            styleToggles.Orientation = StackOrientation.Horizontal;
            styleToggles.VerticalOptions = LayoutOptions.Center;

            // The four toggles differ only in their letter, their bound flag, and whether they
            // style that letter through font attributes (bold, italic) or text decorations
            // (underline, strikethrough).
            var boldCheckBox = CreateStyleCheckBox("B", "IsTextBold");
            boldCheckBox.SetValue(DCheckBox.EmbeddedTextFontAttributesProperty, FontAttributes.Bold);
            styleToggles.Children.Add(boldCheckBox);

            var italicCheckBox = CreateStyleCheckBox("I", "IsTextItalic");
            italicCheckBox.SetValue(DCheckBox.EmbeddedTextFontAttributesProperty, FontAttributes.Italic);
            styleToggles.Children.Add(italicCheckBox);

            var underlineCheckBox = CreateStyleCheckBox("U", "IsTextUnderline");
            underlineCheckBox.SetValue(DCheckBox.EmbeddedTextDecorationsProperty, TextDecorations.Underline);
            styleToggles.Children.Add(underlineCheckBox);

            var strikethroughCheckBox = CreateStyleCheckBox("S", "IsTextStrikethrough");
            strikethroughCheckBox.SetValue(DCheckBox.EmbeddedTextDecorationsProperty, TextDecorations.Strikethrough);
            styleToggles.Children.Add(strikethroughCheckBox);

            colorAndStyleRow.Children.Add(styleToggles);
            characterOptions.Children.Add(colorAndStyleRow);

            // Font family and size
            var fontRow = new StackLayout();
            // This uses the same inverse rule as the style toggles, so the font row and the
            // toggles hide and show together.
            fontRow.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsInRange", converter: (IValueConverter)FindStaticResource("InverseBooleanConverter"), source: characterOptions));
            fontRow.Orientation = StackOrientation.Horizontal;

            var fontFamilyButton = new ReactiveLayout { StyleId = "FontFamilyButton" };
            // No source is given, so this binding resolves against the BindingContext inherited
            // from characterOptions.
            fontFamilyButton.SetBinding(ReactiveLayout.FontFamilyProperty, new Binding("FontFamily"));
            fontFamilyButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            fontFamilyButton.Style = (Style)FindStaticResource("ReactiveSimulatedPickerButton");
            fontFamilyButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("OpenCommand", source: FontFamiliesPopup));
            fontFamilyButton.SetValue(ReactiveLayout.TapCommandParameterProperty, fontFamilyButton);
            fontFamilyButton.SetBinding(ReactiveLayout.TextProperty, new Binding("FontFamily"));
            fontRow.Children.Add(fontFamilyButton);

            var textSizeStepper = new DStepper { HorizontalOptions = LayoutOptions.End };
            // The enabled state comes from GridWorkingArea's context, not the panel's, so the
            // stepper is disabled unless an item is selected there.
            textSizeStepper.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.IsItemSelected", source: GridWorkingArea));
            // Sizes run from 2 to 100 in steps of 2; for example, from 10 one step up gives 12,
            // and at 100 no higher value is allowed.
            textSizeStepper.SetValue(DStepper.MaximumProperty, 100f);
            textSizeStepper.SetValue(DStepper.MinimumProperty, 2f);
            textSizeStepper.SetValue(DStepper.StepValueProperty, 2f);
            textSizeStepper.WidthRequest = 125d;
            textSizeStepper.SetBinding(DStepper.ValueProperty, new Binding("TextSize"));
            var stepperTap = new TapGestureRecognizer();
            // Taps on the stepper are also routed to Picker_Tapped.
            stepperTap.Tapped += Picker_Tapped;
            textSizeStepper.GestureRecognizers.Add(stepperTap);
            fontRow.Children.Add(textSizeStepper);

            characterOptions.Children.Add(fontRow);

            // Compact preview that opens the style panel
            var resizedFontStyleButton = new ReactiveLayout { StyleId = "ResizedFontStyleButton" };
            // Attributes and decorations are bound, so the preview text shows the current bold,
            // italic, underline and strikethrough choices.
            resizedFontStyleButton.SetBinding(ReactiveLayout.FontAttributesProperty, new Binding("ContentTextAttributes"));
            resizedFontStyleButton.SetBinding(ReactiveLayout.FontFamilyProperty, new Binding("FontFamily"));
            resizedFontStyleButton.HorizontalOptions = LayoutOptions.Center;
            // Visible only while IsInRange is true, which is the opposite of the toggles and the
            // font row, so exactly one of the two layouts shows at a time.
            resizedFontStyleButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsInRange", source: characterOptions));
            resizedFontStyleButton.MouseOverBorderColor = (Color)FindStaticResource("SecondaryColorLightTheme");
            resizedFontStyleButton.MouseOverText = null;
            resizedFontStyleButton.Style = (Style)FindStaticResource("ReactivePickerButton");
            resizedFontStyleButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("OpenCommand", source: LateralPanelsPopups));
            resizedFontStyleButton.SetValue(ReactiveLayout.TapCommandParameterProperty, resizedFontStyleButton);
            resizedFontStyleButton.Text = (string)new TranslateExtension { Text = "FontStylePreview" }.ProvideValue(null);
            // The preview text is always black, whatever text colour is currently chosen.
            resizedFontStyleButton.SetValue(ReactiveLayout.TextColorProperty, Color.Black);
            resizedFontStyleButton.SetBinding(ReactiveLayout.TextDecorationsProperty, new Binding("ContentTextDecorations"));
            resizedFontStyleButton.VerticalOptions = LayoutOptions.Start;
            characterOptions.Children.Add(resizedFontStyleButton);

            return characterOptions;

            // A local function that builds each toggle; it captures the view so it can call
            // FindStaticResource.
            DCheckBox CreateStyleCheckBox(string text, string path)
            {
                var checkBox = new DCheckBox();
                checkBox.SetValue(DCheckBox.EmbeddedTextProperty, text);
                checkBox.EmbeddedTextStyle = (Style)FindStaticResource("TextStyleLight");
                // TwoWay, so checking a box writes the flag back to the context property named by
                // path. TargetNullValue applies whenever that property is null.
                checkBox.SetBinding(DCheckBox.IsCheckedProperty, new Binding(path, BindingMode.TwoWay) { TargetNullValue = "false" });
                return checkBox;
            }
        }
    }
}
