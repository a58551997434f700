/*
 * Displays a popup whose view model comes from the constructor or, if none is given, from the
 * Autofac container. When the binding context is set, the page initializes the view model and
 * subscribes to its download events. After assets are downloaded and unzipped, it initializes
 * speech voices, the prediction engine and the symbols service. Tapping cancel closes the popup
 * through the navigation service.
 */
using Autofac;
using Matrix.Shared.ViewModels.Views;
using Rg.Plugins.Popup.Pages;
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;
using Rg.Plugins.Popup.Services;
using Matrix.Shared;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;

namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResourcesToDownloadPopup : PopupPage
    {
        public ResourcesToDownloadPopup(ResourcesToDownloadViewModel resourcesToDownloadVM)
        {
            InitializeComponent();
            if (resourcesToDownloadVM == null)
            {
                resourcesToDownloadVM = App.Container.Resolve<ResourcesToDownloadViewModel>();
            }
            // Assigning BindingContext raises OnBindingContextChanged, which runs the view model's
            // initialization below.
            BindingContext = resourcesToDownloadVM;
        }

        protected override async void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var vmBase = BindingContext;
            // The cast yields null for any other context type, which skips initialization and
            // event wiring.
            var vm = vmBase as ResourcesToDownloadViewModel;
            if (vm != null)
            {
                // Handlers are attached only after InitializeAsync finishes, so events raised
                // during initialization do not reach this page.
                await vm.InitializeAsync(null);
                vm.AssetsDownloadStarted += new System.EventHandler(this.Vm_ResourcesDownloadStarted);
                vm.AssetsDownloadAndUnzipCompleted += new System.EventHandler(this.Vm_ResourcesDownloadAndUnzipCompleted);
            }
        }

        private void Vm_ResourcesDownloadAndUnzipCompleted(object sender, System.EventArgs e)
        {
            // These three services are initialized one after another once the download and unzip
            // have finished.
            DependencyService.Get<ITextToSpeech>().SetVoices();
            DependencyService.Get<IPredictionEngine>().Init();
            var symbolsService = App.Container.Resolve<ISymbolsService>();
            symbolsService.Init();
        }

        private void Vm_ResourcesDownloadStarted(object sender, System.EventArgs e)
        {
        }

        private void CancelReactiveLayout_Tapped(object sender, System.EventArgs e)
        {
            var navigationService = App.Container.Resolve<INavigationService>();
            navigationService.PopRGPopupAsync();
        }
    }
}
