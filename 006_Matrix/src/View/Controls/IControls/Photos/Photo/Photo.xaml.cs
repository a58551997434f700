/*
 * A Xamarin.Forms view that shows a photo. Its attributes give culture-keyed descriptions and name
 * PhotoEditorView, PhotoConfiguration and PhotoViewModel as its editor, configuration and view
 * model types. Dispose disposes the view model only if the binding context is a PhotoViewModel.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.Photos.Photo
{
    [Description("it-IT", "Visualizza un controllo photo")]
    [Description("us-US", "Shows a photo control")]
    [EditorIControl(typeof(PhotoEditorView), typeof(PhotoConfiguration), typeof(PhotoViewModel))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Photo : ContentView
    {
        public string Binder { get; set; }
        public string Binder1 { get; set; }
        public string Binder2 { get; set; }
        public string Binder3 { get; set; }
        public string Binder4 { get; set; }
        public Object Value { get; set; }
        public Object ControlImage { get; set; }
        public Object Context { get; set; }
        
        public Photo()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Any other binding context, including null, is left untouched.
        /// </summary>
        public void Dispose()
        {
            if(this.BindingContext is PhotoViewModel viewModel)
            {
                viewModel.Dispose();
                viewModel = null;
            }
        }
        /// <summary>
        /// Empty body, so a focus request has no effect on this view.
        /// </summary>
        public void Focus()
        {
        }
    }
}
