/*
 * Builds in code the visual tree for one remote-controller button entry: a rounded, bordered frame
 * around a grid that shows a checkmark, the button's image and translated name, and a row with
 * Test and Configure actions. Bindings such as IsAvailable, HasCode, Image and Name resolve
 * against whatever binding context the frame is given. Colours, styles and the converter come from
 * FindResource, which checks the popup's resources first and then the application's. The two
 * action layouts are registered by name in a scope attached to the frame.
 */
using Matrix.Helpers;
using Matrix.View.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Matrix.View.Popup.Settings.Views.HomeAutomation;

public partial class GetRemoteControllerPopup : MatrixPopup
{
    private object LoadDataTemplate()
    {
        var testIrCodeReactiveLayout = new ReactiveLayout();
        var configureRemoteKeyReactiveLayout = new ReactiveLayout();
        var thicknedFrame = new ThicknedFrame();

        var nameScope = new NameScope();
        // The scope is attached to the frame, the template's root, so names registered below
        // resolve within this template instance.
        NameScope.SetNameScope(thicknedFrame, nameScope);
        ((INameScope)nameScope).RegisterName("TestIrCodeReactiveLayout", testIrCodeReactiveLayout);
        // StyleId takes the registered name only if nothing set it already.
        if (testIrCodeReactiveLayout.StyleId == null)
        {
            testIrCodeReactiveLayout.StyleId = "TestIrCodeReactiveLayout";
        }
        ((INameScope)nameScope).RegisterName("ConfigureRemoteKeyReactiveLayout", configureRemoteKeyReactiveLayout);
        if (configureRemoteKeyReactiveLayout.StyleId == null)
        {
            configureRemoteKeyReactiveLayout.StyleId = "ConfigureRemoteKeyReactiveLayout";
        }

        thicknedFrame.BorderColor = (Color)FindResource("SecondaryColorLightTheme");
        thicknedFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAvailable"));
        thicknedFrame.SetValue(Frame.CornerRadiusProperty, 6f);

        var grid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Star },
                new RowDefinition { Height = GridLength.Auto }
            },
            RowSpacing = 10.0,
            Padding = new Thickness(10.0)
        };

        // The checkmark has no row set, so it stays in row 0. It overlays the centered image and
        // label at the top-left corner.
        var checkedImage = new Image
        {
            VerticalOptions = LayoutOptions.Start,
            HorizontalOptions = LayoutOptions.Start,
            Source = "Resources/Images/Checked.png"
        };
        // The checkmark shows only when the item has a code.
        checkedImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasCode"));
        grid.Children.Add(checkedImage);

        var stackLayout = new StackLayout
        {
            Spacing = 10.0,
            VerticalOptions = LayoutOptions.Center
        };

        var buttonImage = new Image
        {
            HorizontalOptions = LayoutOptions.Center
        };
        buttonImage.SetBinding(Image.SourceProperty, new Binding("Image"));
        stackLayout.Children.Add(buttonImage);

        var label = new Label
        {
            LineBreakMode = LineBreakMode.TailTruncation,
            HorizontalOptions = LayoutOptions.Center
        };
        label.SetBinding(Label.TextProperty, new Binding("Name", converter: (IValueConverter)FindResource("TranslateConverter")));
        label.Style = (Style)FindResource("TextStyleLight");
        stackLayout.Children.Add(label);
        grid.Children.Add(stackLayout);

        var buttonsLayout = new StackLayout
        {
            Orientation = StackOrientation.Horizontal
        };
        // Row 1 is the Auto-height row, so the buttons take their natural height and the Star row
        // 0 fills the rest.
        Grid.SetRow(buttonsLayout, 1);

        // The translated text is assigned once as a plain string while the template is built, not
        // bound.
        testIrCodeReactiveLayout.Text = (string)new TranslateExtension
        {
            Text = "Test"
        }.ProvideValue(null);
        // Test is enabled only when HasCode is true, the same condition that shows the checkmark.
        testIrCodeReactiveLayout.SetBinding(VisualElement.IsEnabledProperty, new Binding("HasCode"));
        testIrCodeReactiveLayout.Style = (Style)FindResource("ReactiveSecondaryHorizontalButton");
        testIrCodeReactiveLayout.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
        testIrCodeReactiveLayout.Tapped += new ReactiveLayout.ReactionDelegate(TestIrCodeReactiveLayout_Tapped);
        buttonsLayout.Children.Add(testIrCodeReactiveLayout);

        configureRemoteKeyReactiveLayout.Text = (string)new TranslateExtension
        {
            Text = "Configure"
        }.ProvideValue(null);
        configureRemoteKeyReactiveLayout.Style = (Style)FindResource("ReactiveSecondaryHorizontalButton");
        configureRemoteKeyReactiveLayout.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
        // The binding source is whatever FindByName returns for that name at build time. Configure
        // therefore runs OpenCommand on that element, not a command on the item's context.
        configureRemoteKeyReactiveLayout.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("OpenCommand", source: FindByName("IrCodeAcquisitionPopup")));
        buttonsLayout.Children.Add(configureRemoteKeyReactiveLayout);
        grid.Children.Add(buttonsLayout);

        thicknedFrame.SetValue(ThicknedFrame.ContentTemplateProperty, grid);
        return thicknedFrame;
    }

    private object FindResource(string key)
    {
        // Popup-level resources win. A key defined in both dictionaries yields the popup's value,
        // and a key found in neither returns null.
        if (Resources != null && Resources.TryGetValue(key, out object value))
        {
            return value;
        }
        if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
        {
            return value;
        }
        return null;
    }
}
