/*
 * Hosts a Xamarin.Forms content view behind the IControl and IPlayerIControl contracts, tied
 * through the EditorIControl attribute to an editor view, configuration and view model. The
 * constructor builds the XAML layout, then starts InitAsync. The binding context, also reachable
 * through the explicit IPlayerIControl property, is where Dispose looks for a
 * ContactPreviewViewModel to release.
 */
using System.Threading.Tasks;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.Contacts.ContactPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Description("it-IT", "Visualizza un controllo browser per la navigazione")]
    [Description("us-US", "Shows a browser control")]
    [EditorIControl(typeof(ContactPreviewEditorView), typeof(ContactPreviewConfiguration),typeof(ContactPreviewViewModel))]
    public partial class ContactPreview : ContentView, IControl, IPlayerIControl
    {

        public string Binder { get; set; }
        public string Binder1 { get; set; }
        public string Binder2 { get; set; }
        public string Binder3 { get; set; }
        public string Binder4 { get; set; }
        /// <summary>
        /// Restituisce o imposta il valore del controllo
        /// </summary>
        public object Value { get; set; }


        /// <summary>
        /// Restituisce o imposta l'immagine del controllo
        /// </summary>
        public object ControlImage { get; set; }


        /// <summary>
        /// Restituisce o imposta il contesto a cui appartiene il controllo
        /// </summary>
        public object Context { get; set; }


        public ContactPreview()
        {
            InitializeComponent();
            // The returned task is not awaited, so the constructor returns without waiting for
            // InitAsync to complete.
            InitAsync();
        }
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Reads and writes the view's own BindingContext, so a player assigning it also raises
        /// OnBindingContextChanged.
        /// </summary>
        object IPlayerIControl.BindingContext
        {
            get { return base.BindingContext; }
            set { base.BindingContext = value; }
        }

        #region IControl
        /// <summary>
        /// Disposizione del controllo
        /// </summary>
        public void Dispose()
        {
            // Only a ContactPreviewViewModel context is disposed; with a null or any other
            // context, Dispose does nothing.
            if(BindingContext is ContactPreviewViewModel cpvm)
            {
                cpvm.Dispose();
                cpvm = null;
            }   
        }

        /// <summary>
        /// Focalizza il controllo
        /// </summary>
        void IControl.Focus()
        {
         
        }

      
        public async Task InitAsync()
        {
        }

    

        #endregion

    }


}
