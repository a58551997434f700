using Matrix.Shared.Interfaces;
using Rg.Plugins.Popup.Contracts;
using System;
using Windows.UI.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    [XamlFilePath("View\\Popup\\SettingsPopup.xaml")]
    public partial class SettingsPopup : Rg.Plugins.Popup.Pages.PopupPage, IView
    {
        public SettingsPopup()
        {
            InitializeComponent();
            SettingsPopupViewModel vm = new SettingsPopupViewModel(this);
            BindingContext = vm;

            int i = 0;
            // Content inherits the view model set just above unless it has its own context, so
            // this reads that object's ToString. A string without commas yields one element, and a
            // null context throws here.
            object[] parentValues = new object[Content.BindingContext.ToString().Split(',').Length];
            foreach (var values in Content.BindingContext.ToString().Split(','))
            {
                parentValues[i] = values;
                i++;
            }
            // Replacing the context breaks Content's inheritance from the page, so its bindings
            // see only Parent and ParentValues.
            Content.BindingContext = new
            {
                Parent = this,
                ParentValues = parentValues,
            };
        }

    }
}
