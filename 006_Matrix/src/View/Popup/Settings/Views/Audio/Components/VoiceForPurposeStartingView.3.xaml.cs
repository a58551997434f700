using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup.Settings.Views.Audio.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VoiceForPurposeStartingView : ContentView
    {
    }
}
