/*
 * Code-behind for a XAML-compiled Xamarin.Forms view built on DisposableContent; its constructor
 * only loads the markup-defined layout.
 */
using Matrix.View.Controls;
using Matrix.Shared.ViewModels;
using Xamarin.Essentials;
using Newtonsoft.Json;

#pragma warning disable CS1591
namespace Matrix.View.Editor
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class HomeView : DisposableContent
    {
        #region COSTRUTTORI

        /// <summary>
        /// Inizializza le componenti all'avvio del componente
        /// </summary>
        public HomeView() : base()
        {
            // Builds the XAML-declared elements; code that uses them must run after this call.
            this.InitializeComponent();
        }
        #endregion
    }
}
