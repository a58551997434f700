/*
 * Builds in code the panel shown for a selected special cell: an outer Grid, a RangeContentView
 * that measures its own width against 290, and a white stack holding a header, an info button and
 * a configure button. The outer Grid's binding context comes from GridWorkingArea's view model, so
 * every "." binding below receives the displayed content type. The RangeContentView's IsInRange
 * value switches between two layouts. When it is true, the padding shrinks, the header hides, the
 * info button appears and the configure button shrinks to a round icon. GridWorkingArea,
 * LateralPanelsPopups and the named application resources must exist before this runs.
 */
using Matrix.Helpers;
using Matrix.Resources;
using Matrix.Shared.Enums;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Matrix.View.Controls.CustomGrid;
using Xamarin.Forms;
using Xamarin.Forms.BehaviorsPack;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Editor
{
    public partial class GridEditorView : DisposableContent
    {
        #region Templates

        /// <summary>
        /// Each call creates new controls, bindings and triggers, so the trees returned by separate
        /// calls share no element.
        /// </summary>
        private object LoadSpecialCellsTemplate()
        {
            Grid mainGrid = new Grid();
            // The path begins with "BindingContext." and its source is GridWorkingArea, so it
            // follows whatever view model the working area holds. Children inherit the resulting
            // content type as their own binding context.
            mainGrid.SetBinding(
                BindableObject.BindingContextProperty,
                new Binding(
                    "BindingContext.SelectedCellContainerDescriptor.DisplayedCellDescriptor.DisplayedContent.ContentType",
                    source: GridWorkingArea));

            RangeContentView specialConfigContainer = new RangeContentView
            {
                StyleId = "SpecialCellsRange",
                Padding = new Thickness(20),
            };
            // IsInRange is worked out from the container's width, with 290 as the range value.
            specialConfigContainer.SetValue(RangeContentView.CalculateByProperty, RangeContentView.CalculateByEnum.Width);
            specialConfigContainer.SetValue(RangeContentView.RangeValueProperty, 290d);
            // While IsInRange is true, the starting padding of 20 is replaced by the setter below.
            Trigger triggerSpecialConfigShow = new Trigger(typeof(RangeContentView))
            {
                Property = RangeContentView.IsInRangeProperty,
                Value = "True",
            };
            Setter setter = new Setter
            {
                Property = Xamarin.Forms.Layout.PaddingProperty,
                Value = "10",
            };
            // The string "10" given in the initializer is overwritten here, so only the Thickness
            // of 10 reaches the trigger.
            setter.Value = new Thickness(10);
            triggerSpecialConfigShow.Setters.Add(setter);
            specialConfigContainer.Triggers.Add(triggerSpecialConfigShow);

            StackLayout specialCellsOptions = new StackLayout
            {
                StyleId = "SpecialCellsOptions",
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 20,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            // "Auto, *" gives the image column its natural size and lets the name fill the
            // remaining width.
            Grid header = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto, *") as ColumnDefinitionCollection,
                ColumnSpacing = 10,
            };
            // The inverse converter hides the header exactly when the info button at 105 becomes
            // visible, so only one of the two appears at a time.
            header.SetBinding(
                VisualElement.IsVisibleProperty,
                new Binding(
                    "IsInRange",
                    converter: Application.Current.Resources["InverseBooleanConverter"] as IValueConverter,
                    source: specialConfigContainer));

            EmbeddedImage selectedIControlImage = new EmbeddedImage
            {
                StyleId = "SelectedIControlImage",
            };
            // Both the image and the name pass the inherited content type through
            // IControlInfoConverter. Only the parameter ("Image" here, "Name" at 88) selects what
            // is returned.
            selectedIControlImage.SetBinding(
                EmbeddedImage.EmbeddedImageSourceProperty,
                new Binding(
                    ".",
                    BindingMode.TwoWay,
                    Application.Current.Resources["IControlInfoConverter"] as IValueConverter,
                    "Image"));
            header.Children.Add(selectedIControlImage);

            TranslatedLabel selectedIControlName = new TranslatedLabel
            {
                StyleId = "SelectedIControlName",
                Style = Application.Current.Resources["HeaderTextStyleLight"] as Style,
            };
            // Column 1 is the "*" column, so a long name takes the leftover width beside the
            // image.
            Grid.SetColumn(selectedIControlName, 1);
            selectedIControlName.SetBinding(
                TranslatedLabel.TranslatedTextProperty,
                new Binding(
                    ".",
                    BindingMode.TwoWay,
                    Application.Current.Resources["IControlInfoConverter"] as IValueConverter,
                    "Name"));
            header.Children.Add(selectedIControlName);
            specialCellsOptions.Children.Add(header);

            ReactiveLayout controlInfoButton = new ReactiveLayout
            {
                StyleId = "SelectedControlInfoButton",
            };
            controlInfoButton.SetValue(ReactiveLayout.PaddingProperty, new Thickness(10));
            controlInfoButton.SetValue(ReactiveLayout.BorderColorProperty, Color.Gray);
            controlInfoButton.SetValue(ReactiveLayout.FillingColorProperty, Color.White);
            controlInfoButton.SetBinding(
                VisualElement.IsVisibleProperty,
                new Binding("IsInRange", source: specialConfigContainer));
            controlInfoButton.Style = Application.Current.Resources["ReactiveMiniRoundButton"] as Style;
            // The tap runs LateralPanelsPopups' OpenCommand. The parameter set on the next line is
            // the button itself, so the command receives the tapped element.
            controlInfoButton.SetBinding(
                ReactiveLayout.TapCommandProperty,
                new Binding("OpenCommand", source: LateralPanelsPopups));
            controlInfoButton.SetValue(ReactiveLayout.TapCommandParameterProperty, controlInfoButton);
            EmbeddedImage controlInfoImage = new EmbeddedImage();
            controlInfoImage.SetBinding(
                EmbeddedImage.EmbeddedImageSourceProperty,
                new Binding(
                    ".",
                    BindingMode.TwoWay,
                    Application.Current.Resources["IControlInfoConverter"] as IValueConverter,
                    "Image"));
            // The button shows only this image, and it is bound the same way as the header image.
            controlInfoButton.SetValue(ReactiveLayout.CustomContentProperty, controlInfoImage);
            specialCellsOptions.Children.Add(controlInfoButton);

            ReactiveLayout specialConfigButton = new ReactiveLayout
            {
                StyleId = "SpecialCellConfigButton",
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            specialConfigButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\ImpostazioniMini.png"));
            // Visibility comes from StyleConverter with "CheckSpecialConfiguration", so the button
            // appears only for content types that the converter accepts.
            specialConfigButton.SetBinding(
                VisualElement.IsVisibleProperty,
                new Binding(
                    ".",
                    BindingMode.TwoWay,
                    Application.Current.Resources["StyleConverter"] as IValueConverter,
                    "CheckSpecialConfiguration"));
            specialConfigButton.MouseOverBorderColor = (Color)Application.Current.Resources["ButtonMouseOverFillingColor"];
            specialConfigButton.Style = Application.Current.Resources["ReactiveHorizontalButton"] as Style;
            // The command is read from the working area's view model, the same source as the outer
            // Grid's context, rather than from the inherited content type.
            specialConfigButton.SetBinding(
                ReactiveLayout.TapCommandProperty,
                new Binding("BindingContext.ConfigureSelectedContentCommand", source: GridWorkingArea));
            // The caption is translated once, when the tree is built, rather than through a
            // binding.
            specialConfigButton.Text = (string)new TranslateExtension { Text = "Configure" }.ProvideValue(null);

            // When IsInRange is true, this trigger turns the wide button into a 50 by 50 circle. A
            // radius of 50 on that size rounds it fully, and clearing the text with zero item
            // spacing leaves only the image, centred.
            DataTrigger compactTrigger = new DataTrigger(typeof(ReactiveLayout))
            {
                Binding = new Binding("IsInRange", source: specialConfigContainer),
                Value = "True",
                Setters =
                {
                    new Setter
                    {
                        Property = VisualElement.HeightRequestProperty,
                        Value = 50d,
                    },
                    new Setter
                    {
                        Property = VisualElement.WidthRequestProperty,
                        Value = 50d,
                    },
                    new Setter
                    {
                        Property = ReactiveLayout.BorderRadiusProperty,
                        Value = 50f,
                    },
                    new Setter
                    {
                        Property = ReactiveLayout.TextProperty,
                        Value = null,
                    },
                    new Setter
                    {
                        Property = ReactiveLayout.ItemsSpacingProperty,
                        Value = 0d,
                    },
                    new Setter
                    {
                        Property = Xamarin.Forms.View.HorizontalOptionsProperty,
                        Value = LayoutOptions.Center,
                    },
                },
            };
            specialConfigButton.Triggers.Add(compactTrigger);
            specialCellsOptions.Children.Add(specialConfigButton);

            // The stack becomes the range container's content, and the container becomes the outer
            // Grid's only child. That Grid is returned as an object.
            specialConfigContainer.Content = specialCellsOptions;
            mainGrid.Children.Add(specialConfigContainer);
            return mainGrid;
        }

        #endregion
    }
}
