/*
 * Shows a terms-of-use PDF in this view's web view, using a file path built from the executing
 * assembly's folder.
 */
using System.Reflection;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Matrix.View.Controls;

namespace Matrix.View.Popup.Settings.Views.Audio.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VoiceForPurposeTermsOfUseView : ContentView
    {
        public VoiceForPurposeTermsOfUseView()
        {
            InitializeComponent();

            // Must follow InitializeComponent, because TermsOfUseWebView is only set once the XAML
            // has loaded.
            DisplayTermsOfUse();
        }

        #region Helpers

        private void DisplayTermsOfUse()
        {
            var location        = Assembly.GetExecutingAssembly().Location;
            var path            = System.IO.Path.GetDirectoryName(location);
            // For example, an assembly at /app/Matrix.dll gives
            // /app/Resources/Pdf/VoiceForPurposeTermsOfUse.pdf.
            var source          = System.IO.Path.Combine(path, "Resources", "Pdf", "VoiceForPurposeTermsOfUse.pdf");

            // The string converts implicitly to a URL web view source.
            TermsOfUseWebView.Source = source;
        }

        #endregion
    }
}
