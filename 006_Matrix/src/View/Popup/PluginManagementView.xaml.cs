/*
 * A popup page that takes an entity at construction, resolves its view model from the application
 * container and builds the plugin list's item template and the info panel's content in code. Each
 * time the popup appears, the view model is initialized with that stored entity. An info button
 * shows or hides the info panel.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using ExtendedControls.ExtCollectionView.XForms.Control;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
using Image = Xamarin.Forms.Image;

namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PluginManagementView : PopupPage
    {
        private string _warningText;

        public string WarningText
        {
            get { return _warningText; }
            set
            {
                _warningText = value;
                // Raising the change notification lets bindings on this page pick up the new
                // warning text.
                OnPropertyChanged();
            }
        }

        private object entity;

        public PluginManagementView(object entity)
        {
            this.entity = entity;

            BindingContext = App.Container.Resolve<PluginManagementViewModel>();

            InitializeComponent();
            PluginsList.ItemTemplate = CreatePluginItemTemplate();
            InfoView.Content = (Xamarin.Forms.View)CreateInfoTemplate().CreateContent();
        }

        /// <summary>
        /// Runs on every appearance, so InitializeAsync gets the same entity each time;
        /// base.OnAppearing is reached only after that await finishes.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (BindingContext is PluginManagementViewModel model)
            {
                await model.InitializeAsync(entity);
            }

            base.OnAppearing();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        private async Task SetListsItemsSource(object selectedItem)
        {
        }

        private void InfoButtonClicked(object sender, EventArgs e)
        {
            // Flips the panel whose content the constructor filled.
            InfoView.IsVisible = !InfoView.IsVisible;
        }
    }
}
