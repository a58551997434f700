/*
 * A Xamarin.Forms view that previews an audio element and is registered as an editor control with
 * its configuration and view model types. Dispose detaches the bindings on the view, its embedded
 * image and its file-name label. When the binding context is the audio preview view model, Dispose
 * also disposes it.
 */
using System.Threading.Tasks;
using Matrix.Shared.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.Multimedia.Audios.AudioPreview;


[Matrix.Shared.Models.Description("it-IT", "Visualizza l'anteprima di un elemento audio.")]
[Matrix.Shared.Models.Description("us-US", "Shows an audio element preview.")]
[Matrix.Shared.Interfaces.EditorIControl(typeof(AudioPreviewConfiguration), typeof(AudioPreviewViewModel))]
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AudioPreview : ContentView, IControl, IPlayerIControl
{
    public string Binder { get; set; }
    public string Binder1 { get; set; }
    public string Binder2 { get; set; }
    public string Binder3 { get; set; }
    public string Binder4 { get; set; }
    
    public object Value { get; set; }
    public object ControlImage { get; set; }
    /// <summary>
    /// The new modifier hides the inherited Context member with a plain settable object.
    /// </summary>
    public new object Context { get; set; }

    /// <summary>
    /// The player interface reads and writes the view's own BindingContext, so both names refer to
    /// one value.
    /// </summary>
    object IPlayerIControl.BindingContext { get => BindingContext; set { BindingContext = value; } }

    public AudioPreview()
    {
        InitializeComponent();
        // InitAsync has no body, so it completes at once even though it is not awaited.
        InitAsync();
    }

    public void Dispose()
    {
        RemoveBinding(BackgroundColorProperty);
        EmbeddedImage.RemoveBinding(EmbeddedImage.EmbeddedImageSourceProperty);
        DisplayedFileName.RemoveBinding(Label.TextProperty);
        DisplayedFileName.RemoveBinding(Label.TextColorProperty);
        DisplayedFileName.RemoveBinding(Label.FontSizeProperty);
        DisplayedFileName.RemoveBinding(Label.FontFamilyProperty);
        if (BindingContext is AudioPreviewViewModel editor)
        {
            editor.Dispose();
            editor = null;
        }
    }

    void IControl.Focus()
    {
    }

    public async Task InitAsync()
    {
    }
}
