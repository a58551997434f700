/*
 * Page that takes its ChooseUserViewModel from the Autofac container and initializes it, with no
 * argument, whenever the page appears.
 */
using Matrix.ViewModels;
using Autofac;
using Xamarin.Forms.Xaml;
using Matrix.View.Controls;

namespace Matrix.View.Editor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseUserView : DisposableContent
    {
        public ChooseUserView()
        {
            BindingContext = App.Container.Resolve<ChooseUserViewModel>();
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            // Base appearing logic runs only after this initialization finishes.
            await (BindingContext as ChooseUserViewModel).InitializeAsync(null);
            base.OnAppearing();
        }
    }
}
