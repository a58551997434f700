/*
 * Code-behind for the email preview cell; it is registered for the editor with its editor view,
 * configuration and view model types, and it passes BindingContext through to player code.
 */
using System.Threading.Tasks;
using Matrix.Shared.Interfaces;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.DEmail.EmailPreview
{
    /// <summary>
    /// A mail of the inbox shown in a cell: sender and subject, styled from CurrentValue.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Matrix.Shared.Models.Description("it-IT", "Visualizza l'anteprima di una email")]
    [Matrix.Shared.Models.Description("us-US", "Shows an email preview")]
    [EditorIControl(typeof(EmailPreviewEditorView), typeof(EmailPreviewConfiguration), typeof(EmailPreviewViewModel), 1)]
    public partial class EmailPreview : IControlBase, IPlayerIControl
    {
        public EmailPreview()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Disposes the bound view model, if it is an EmailPreviewViewModel, before the base
        /// dispose.
        /// </summary>
        public override void Dispose()
        {
            (BindingContext as EmailPreviewViewModel)?.Dispose();
            base.Dispose();
        }

        public Task InitAsync() => Task.CompletedTask;

        /// <summary>
        /// The player's BindingContext maps to the view's own, so setting either one binds the
        /// XAML.
        /// </summary>
        object IPlayerIControl.BindingContext { get => base.BindingContext; set => BindingContext = value; }
    }
}
