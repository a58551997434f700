/*
 * Code-behind for the SMS preview's editor page, named in SmsPreview's EditorIControl attribute.
 * It only loads the compiled XAML layout.
 */
using Matrix.Shared.Plugins;
using Newtonsoft.Json;
using PCLStorage;
using System.ComponentModel.DataAnnotations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.Phone.Messages.SmsPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SmsPreviewEditorView : ContentPage
    {
        public SmsPreviewEditorView()
        {
            InitializeComponent();
        }
    }
}
