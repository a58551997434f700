/*
 * Edits a contact's name, email and phone number in three entries, and keeps focus and a highlight
 * on whichever entry the view model's helper marks as the area to edit. SetFocus is the one place
 * that applies that choice. It is reached from "SetFocus" messages sent by PluginBase or
 * ContactsHelper instances, from any entry losing focus, and from a change of binding context. The
 * constructor sets up those handlers and subscriptions through InitAsync, and Dispose removes them
 * and disposes the bound view model.
 */
using System;
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.Shared.ViewModels;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Helpers;
using Matrix.Shared.Plugins;

namespace Matrix.View.Controls.IControls.Contacts.ContactEditor
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    [EditorIControl(null, typeof(ContactEditorConfiguration), typeof(ContactEditorViewModel), 2)]
    [Description("it-IT", "Visualizza un controllo browser per la navigazione")]
    [Description("us-US", "Shows a browser control")]
    public partial class ContactEditor : ContentView, IControl, IDisposable, IPlayerIControl
    {

        public ContactEditor()
        {
            InitializeComponent();

            InitAsync();
        }

        /// <summary>
        /// The message payload is ignored and only the sender type tells the two subscriptions
        /// apart, so UnsubscribeFromMessaging must remove both.
        /// </summary>
        internal void SubscribeToMessaging()
        {
            MessagingCenter.Subscribe<PluginBase>(this, "SetFocus", (s) => {
                SetFocus();
            });

            MessagingCenter.Subscribe<ContactsHelper>(this, "SetFocus", (s) => {
                SetFocus();
            });
        }

        internal void UnsubscribeFromMessaging()
        {
            MessagingCenter.Unsubscribe<PluginBase>(this, "SetFocus");
            MessagingCenter.Unsubscribe<ContactsHelper>(this, "SetFocus");
        }

        /// <summary>
        /// Reads the selected area fresh on each call, so a caller only has to update the view
        /// model and then invoke this. Does nothing when the binding context is not a
        /// ContactEditorViewModel, such as before binding.
        /// </summary>
        public void SetFocus()
        {
            ContactEditorViewModel viewModel = BindingContext as ContactEditorViewModel;

            if (viewModel != null)
            {
                switch (viewModel.CurrentIControlHelper.SelectedAreaToEdit)
                {
                    case ContactEditorAreaToEdit.None:

                        // Handlers are removed while unfocusing so that each Unfocus call does not
                        // raise Entry_Unfocused and re-enter SetFocus. HookEvents afterwards
                        // leaves exactly one subscription per event.
                        UnhookEvents();

                        ContactNameEntry.Unfocus();
                        ContactEmailEntry.Unfocus();
                        ContactPhoneEntry.Unfocus();

                        // Each entry goes back to the hex background colour stored in the current
                        // value.
                        ContactNameEntry.BackgroundColor = Color.FromHex(viewModel.CurrentValue.BackgroundColor);
                        ContactEmailEntry.BackgroundColor = Color.FromHex(viewModel.CurrentValue.BackgroundColor);
                        ContactPhoneEntry.BackgroundColor = Color.FromHex(viewModel.CurrentValue.BackgroundColor);

                        HookEvents();

                        break;

                    case ContactEditorAreaToEdit.Name:
                      
                        // The selected entry gets a fixed highlight colour and focus, and the
                        // other two are reset to the value's colour. The Email and PhoneNumber
                        // cases follow the same pattern.
                        ContactNameEntry.BackgroundColor = Color.FromHex("FFE2EDF8");
                        ContactNameEntry.Focus();

                        ContactEmailEntry.BackgroundColor = Color.FromHex(viewModel.CurrentValue.BackgroundColor);
                        ContactPhoneEntry.BackgroundColor = Color.FromHex(viewModel.CurrentValue.BackgroundColor);

                        break;

                    case ContactEditorAreaToEdit.Email:
                     
                        ContactEmailEntry.BackgroundColor = Color.FromHex("FFE2EDF8");
                        ContactEmailEntry.Focus();

                        ContactNameEntry.BackgroundColor = Color.FromHex(viewModel.CurrentValue.BackgroundColor);
                        ContactPhoneEntry.BackgroundColor = Color.FromHex(viewModel.CurrentValue.BackgroundColor);

                        break;

                    case ContactEditorAreaToEdit.PhoneNumber:
                        
                        ContactPhoneEntry.BackgroundColor = Color.FromHex("FFE2EDF8");
                        ContactPhoneEntry.Focus();

                        ContactNameEntry.BackgroundColor = Color.FromHex(viewModel.CurrentValue.BackgroundColor);
                        ContactEmailEntry.BackgroundColor = Color.FromHex(viewModel.CurrentValue.BackgroundColor);

                        break;
                }
            }

        }

        /// <summary>
        /// While an area is selected, losing focus calls SetFocus, which puts focus back on the
        /// selected entry. Focus stays there until the area becomes None.
        /// </summary>
        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            SetFocus();
        }

        private void ContactEditor_BindingContextChanged(object sender, EventArgs e)
        {
            SetFocus();
        }

        private void HookEvents()
        {
            BindingContextChanged += ContactEditor_BindingContextChanged;

            ContactNameEntry.Unfocused += Entry_Unfocused;
            ContactPhoneEntry.Unfocused += Entry_Unfocused;
            ContactEmailEntry.Unfocused += Entry_Unfocused;
        }

        private void UnhookEvents()
        {
            BindingContextChanged -= ContactEditor_BindingContextChanged;

            ContactNameEntry.Unfocused -= Entry_Unfocused;
            ContactPhoneEntry.Unfocused -= Entry_Unfocused;
            ContactEmailEntry.Unfocused -= Entry_Unfocused;
        }

        /// <summary>
        /// Subscriptions and handlers are removed before the view model is disposed, so no later
        /// SetFocus call can reach it.
        /// </summary>
        public void Dispose()
        {
            UnsubscribeFromMessaging();
            UnhookEvents();

            ContactEditorViewModel viewModel = BindingContext as ContactEditorViewModel;

            if (viewModel != null)
            {
                viewModel.Dispose();
                viewModel = null;
            }
        }

        void IControl.Focus()
        {
        }

        /// <summary>
        /// Contains no await, so it finishes inside the constructor call.
        /// </summary>
        public async System.Threading.Tasks.Task InitAsync()
        {
            HookEvents();

            SubscribeToMessaging();
        }
    }
}
