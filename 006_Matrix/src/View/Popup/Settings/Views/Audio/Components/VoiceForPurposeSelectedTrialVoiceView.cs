/*
 * Code-behind for a content view whose layout comes from compiled XAML markup loaded at
 * construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup.Settings.Views.Audio.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VoiceForPurposeSelectedTrialVoiceView : ContentView
    {
        public VoiceForPurposeSelectedTrialVoiceView()
        {
            // Builds the child elements declared in the paired XAML; without this call the view
            // shows nothing.
            InitializeComponent();
        }
    }
}
