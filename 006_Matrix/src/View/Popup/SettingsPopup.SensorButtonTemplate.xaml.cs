/*
 * Builds, in code, the view used as a sensor button in the settings popup: a grid holding a
 * tappable ReactiveLayout with a centred label under it. The grid takes its BindingContext from
 * the templated parent, so both children bind to that sensor item's ButtonName and ButtonKeyValue.
 * The tap command comes from UserSettingsPage's BindingContext, while its parameter is the sensor
 * item, reached through the enclosing grid. Every style is looked up by key through FindStyle.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations;
using Matrix.Shared.Models;
using Matrix.Helpers;
using Matrix.View.Controls;
using Matrix.View.Plugins.Speak;
using Matrix.Shared.Extensions;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using Matrix.ViewModels;
using Matrix.Resources;
using Syncfusion.ListView.XForms;
using ExtendedControls.ExtCollectionView.XForms.Control;

namespace Matrix.View.Popup
{
	public partial class SettingsPopup : PopupPage, IView
	{
	}
}
#pragma warning disable 612, 618
namespace Matrix.View.Popup {
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;
    using ExtendedControls.ExtCollectionView.XForms.Control;
    using Matrix.Helpers;
    using Matrix.Resources;
    using Matrix.Shared.Enums;
    using Matrix.Shared.ViewModels;
    using Matrix.View.Controls;
    using Matrix.View.Plugins.Speak;
    using Matrix.ViewModels;
    
    
    public partial class SettingsPopup : global::Rg.Plugins.Popup.Pages.PopupPage {

        private global::Xamarin.Forms.View BuildSensorButtonTemplate()
        {
            var grid = new global::Xamarin.Forms.Grid();
            // Each grid gets its own name scope, so every template instance can register
            // "SensorSelectButton" without its name clashing with another instance's.
            var nameScope = new global::Xamarin.Forms.Internals.NameScope();
            global::Xamarin.Forms.Internals.NameScope.SetNameScope(grid, nameScope);

            var sensorButton = new global::Matrix.View.Controls.ReactiveLayout();
            ((global::Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("SensorSelectButton", sensorButton);
            sensorButton.StyleId = "SensorSelectButton";

            // Binds the grid's BindingContext to the templated view's, so the grid shows the sensor
            // that view is given and its children inherit it.
            grid.SetBinding(global::Xamarin.Forms.BindableObject.BindingContextProperty,
                new global::Xamarin.Forms.Binding("BindingContext", source: global::Xamarin.Forms.RelativeBindingSource.TemplatedParent));
            grid.Style = FindStyle("SensorGridStyle");

            sensorButton.SetBinding(global::Xamarin.Forms.Element.AutomationIdProperty, new global::Xamarin.Forms.Binding("ButtonName"));
            sensorButton.Style = FindStyle("SensorStyle");
            // The command is read from the BindingContext of the element referenced by
            // UserSettingsPage, not from the sensor item, so all buttons share one command and
            // differ only in their parameter.
            sensorButton.SetBinding(global::Matrix.View.Controls.ReactiveLayout.TapCommandProperty,
                new global::Xamarin.Forms.Binding("BindingContext.ConfigureSensorCommand", source: UserSettingsPage));
            // FindAncestor passes the nearest grid's BindingContext, which is the sensor item, as
            // the command parameter, so the command knows which sensor to configure.
            sensorButton.SetBinding(global::Matrix.View.Controls.ReactiveLayout.TapCommandParameterProperty,
                new global::Xamarin.Forms.Binding("BindingContext", source: new global::Xamarin.Forms.RelativeBindingSource(global::Xamarin.Forms.RelativeBindingSourceMode.FindAncestor, typeof(global::Xamarin.Forms.Grid))));
            grid.Children.Add(sensorButton);

            var keyLabel = new global::Xamarin.Forms.Label {
                HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Center,
            };
            // Row 1 puts the key text under the button, which stays in the default row 0.
            global::Xamarin.Forms.Grid.SetRow(keyLabel, 1);
            keyLabel.Style = FindStyle("TextStyleLight");
            keyLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding("ButtonKeyValue"));
            grid.Children.Add(keyLabel);

            return grid;
        }

        /// <summary>
        /// Looks in the page's resources first, then the application's, so a key defined in both
        /// resolves to the page's entry. A result of null, when the key is missing or its value is
        /// not a Style, is assigned to the element as is.
        /// </summary>
        private global::Xamarin.Forms.Style FindStyle(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value as global::Xamarin.Forms.Style;
            if (global::Xamarin.Forms.Application.Current != null && global::Xamarin.Forms.Application.Current.Resources.TryGetValue(key, out value))
                return value as global::Xamarin.Forms.Style;
            return null;
        }
    }
}

#pragma warning restore 612, 618
