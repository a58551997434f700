/*
 * A popup page for picking an image, backed by an ImageManagementViewModel. The view model is
 * resolved from the app container when a parent is given, and on appearing it is initialized with
 * that parent. Item templates are built in code, after InitializeComponent creates the named
 * lists. Tapping a symbol frame highlights it and sets the view model's SelectedSymbol, while list
 * selection rebuilds SelectedTags. A "PickerImageChosen" message from the view model pops the
 * popup.
 */
using System;
using Autofac;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using Matrix.ViewModels;
using Rg.Plugins.Popup.Pages;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

using Matrix.Services;
namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseImagePopup : PopupPage, IView
    {
        /// <summary>
        /// The last tapped frame, kept so its visual state can be reset to "Normal" and only one
        /// frame shows as "Selected".
        /// </summary>
        Frame _selectedFrame;

        private ImageManagementViewModel ImageManagementViewModel { get; set; }
        /// <summary>
        /// Exposes the page's BindingContext through IView, so callers can read or replace the view
        /// model.
        /// </summary>
        public object Context
        {
            get => BindingContext;
            set => BindingContext = value;
        }
        public Action OnCloseAction { get; set; }
        private string navigationParent { get; }
        public ChooseImagePopup(string parent)
        {
            // With a null parent no view model is resolved here, and BindingContext stays whatever
            // was set through Context.
            navigationParent = parent;
            if (navigationParent is not null)
                BindingContext = App.Container.Resolve<ImageManagementViewModel>();
                
            InitializeComponent();
            // The code-behind pieces build the mode, tag and symbol templates.
            ModesList.ItemTemplate = CreateImageItemTemplate();
            TagsList.ItemTemplate = CreateTextItemTemplate();
            BindableLayout.SetItemTemplate(SymbolsLayout, new DataTemplate(new ItemTemplateLoader { root = this }.LoadDataTemplate));
        } 

        protected override async void OnAppearing()
        { 
            base.OnAppearing();
            // The popup closes itself when the view model sends "PickerImageChosen"; the
            // subscription is keyed to this page instance and lasts while it is shown.
            MessagingCenter.Subscribe<ImageManagementViewModel>(this, "PickerImageChosen", PickerImageChosen);
            (BindingContext as ImageManagementViewModel).Initialize(navigationParent);
        }

        protected override void OnDisappearing()
        {
            // Removes the subscription so a hidden popup no longer reacts to the message.
            MessagingCenter.Unsubscribe<ImageManagementViewModel>(this, "PickerImageChosen");
        }

        void OnItemTapped(object sender, EventArgs e)
        {
            var currentFrame = sender as Frame;
            var item = currentFrame?.BindingContext as TextImageSuggestion;
            // Taps on frames whose BindingContext is not a TextImageSuggestion are ignored and
            // leave the highlight unchanged.
            if (item is null) return;

            if (_selectedFrame is not null)
                VisualStateManager.GoToState(_selectedFrame, "Normal");
            VisualStateManager.GoToState(currentFrame, "Selected");
            _selectedFrame = currentFrame;

            var vm = BindingContext as ImageManagementViewModel;
            if (vm is not null)
                vm.SelectedSymbol = item;
        }

        private void PickerImageChosen(ImageManagementViewModel obj)
        { 
            AppViewModel.App.PopupNavigationCommand.Execute(new NavigationInfo
            {
                Command = Commands.PopupNavigationPop
            });
        }

        void SettingsListView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        void SwitchImageModeTabs()
        {
        }

        void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = BindingContext as ImageManagementViewModel;

            if (vm is not null)
            {
                // Clears the list, then adds each selected item's string, so SelectedTags matches
                // the current selection. An empty selection leaves it empty.
                vm.SelectedTags.Clear();

                e.CurrentSelection.ForEach(x =>
                {
                    vm.SelectedTags.Add(x.ToString());
                });

                // Assigns the same collection back to the property, so the setter runs after the
                // rebuild.
                vm.SelectedTags = vm.SelectedTags;

            }
        }
    }
}
