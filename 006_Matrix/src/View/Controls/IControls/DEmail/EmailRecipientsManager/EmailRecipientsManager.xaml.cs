/*
 * Shows recipient, Cc and Bcc labels above a text editor for typing email addresses, and keeps
 * that editor focused when its view model asks. When the binding context becomes an
 * EmailRecipientsManagerViewModel, the control subscribes to its InputAreaFocusRequired event.
 * Each time that event is raised, the control focuses the editor and arms a one-shot Unfocused
 * handler that pulls focus back once. Dispose clears the XAML bindings, then unsubscribes from the
 * view model and disposes it, and only then runs the base cleanup.
 */
using Matrix.Shared.Interfaces;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.DEmail.EmailRecipientsManager
{
    using Editor = Xamarin.Forms.Editor;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Shared.Models.Description("it-IT", "Visualizza un'area di scrittura per l'inserimento dei destinatari email")]
    [Shared.Models.Description("us-US", "Shows a writing area for entering email recipients")]
    [EditorIControl(null, typeof(EmailRecipientsManagerConfiguration), typeof(EmailRecipientsManagerViewModel), 1)]
    public partial class EmailRecipientsManager : IControlBase, IPlayerIControl
    {
        public EmailRecipientsManager()
        {
            InitializeComponent();
            // The task from InitAsync is discarded rather than awaited, because a constructor
            // cannot await.
            _ = InitAsync();
        }

        /// <summary>
        /// This explicit implementation lets IPlayerIControl callers set the context through the
        /// interface. It forwards to the bindable BindingContext, so setting it also runs
        /// OnBindingContextChanged.
        /// </summary>
        object IPlayerIControl.BindingContext
        {
            get => BindingContext;
            set => BindingContext = value;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Only a view model of this type wires up focus requests; with any other context the
            // editor never gets refocused.
            if (BindingContext is EmailRecipientsManagerViewModel vm)
                vm.InputAreaFocusRequired += Vm_FocusOnInputViewRequired;
        }

        private void Vm_FocusOnInputViewRequired(object sender, EventArgs e)
            => SetFocusOnEditor();

        private void EmailAddressesEditor_Unfocused(object sender, FocusEventArgs e)
        {
            //WION UWP the Editor in the Frame gets focus but it looses it immediately, 
            //I decided to find a fix because I want consistancy and in this iControl the editor should always be focused

            EmailAddressesEditor.Focus();
            // The handler removes itself after one refocus, so each focus request gives one retry
            // and later losses of focus are left alone.
            EmailAddressesEditor.Unfocused -= EmailAddressesEditor_Unfocused;
        }

        private void SetFocusOnEditor()
        {
            // The handler is armed before Focus is called, so a loss of focus right after focusing
            // is caught.
            EmailAddressesEditor.Unfocused += EmailAddressesEditor_Unfocused;

            // If the editor is already focused, Focus is skipped but the handler stays armed for
            // the next loss of focus.
            if (!EmailAddressesEditor.IsFocused)
                EmailAddressesEditor.Focus();
        }

        public override void Dispose()
        {
            // All bindings are cleared while the view model is still alive; it is disposed further
            // down.
            RemoveBinding(BackgroundColorProperty);

            RecipientsLabel.RemoveBinding(Label.TextColorProperty);
            RecipientsLabel.RemoveBinding(Label.FontSizeProperty);
            RecipientsLabel.RemoveBinding(Label.FontFamilyProperty);
            RecipientsSpan.RemoveBinding(Span.TextProperty);

            CcRecipientsLabel.RemoveBinding(Label.TextColorProperty);
            CcRecipientsLabel.RemoveBinding(Label.FontSizeProperty);
            CcRecipientsLabel.RemoveBinding(Label.FontFamilyProperty);
            CcRecipientsSpan.RemoveBinding(Span.TextProperty);

            BccRecipientsLabel.RemoveBinding(Label.TextColorProperty);
            BccRecipientsLabel.RemoveBinding(Label.FontSizeProperty);
            BccRecipientsLabel.RemoveBinding(Label.FontFamilyProperty);
            BccRecipientsSpan.RemoveBinding(Span.TextProperty);

            EmailAddressesEditor.RemoveBinding(Editor.PlaceholderColorProperty);
            EmailAddressesEditor.RemoveBinding(Editor.TextProperty);
            EmailAddressesEditor.RemoveBinding(Editor.TextColorProperty);
            EmailAddressesEditor.RemoveBinding(Editor.FontFamilyProperty);
            EmailAddressesEditor.RemoveBinding(Editor.FontSizeProperty);

            if (BindingContext is EmailRecipientsManagerViewModel vm)
            {
                // Unsubscribing first stops the view model's event from holding a reference to
                // this control after disposal.
                vm.InputAreaFocusRequired -= Vm_FocusOnInputViewRequired;
                vm.Dispose();
                vm = null;
            }

            base.Dispose();
        }

        public async Task InitAsync()
        {

        }
    }
}
