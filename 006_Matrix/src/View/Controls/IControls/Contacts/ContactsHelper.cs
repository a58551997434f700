/*
 * Turns contact actions from plugins into changes to the user's contacts, and passes the results
 * on to other listeners as messages. Plugins send MessagingCenter messages whose string payload
 * picks an operation. Add, remove and save go through UserSettings, then the whole settings object
 * is serialized to JSON, cached as current state and written to the stored user record. Mail and
 * call actions send the current contact out in new messages, and focus messages set the editor
 * area before asking for focus. Nothing reacts until SubscribeToMessaging has run, and
 * UnsubscribeFromMessaging removes each subscription this class adds.
 */
using Autofac;
using Matrix.DataAccess;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls.IControls.Contacts.ContactEditor;
using Matrix.View.Controls.IControls.Contacts.ContactPreview;
using MimeKit;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Matrix.View.Controls.IControls.Contacts
{
    public class ContactsHelper : IControlHelperBase, IEditableListItemsHelper
    {
        /// <summary>
        /// Resolved from App.Container when the field initializes, so the container must be built
        /// before any ContactsHelper is constructed.
        /// </summary>
        IGenericRepository<User> userRepository = App.Container.Resolve<IGenericRepository<User>>();

        private ObservableCollection<UserContact> _customAddedContacts;

        /// <summary>
        /// Exposed as object so the remove action can find the current contact in
        /// ListFromUserSettings with IndexOf.
        /// </summary>
        public object CurrentUserSettingsListItem => UserSettings.CurrentUserContact;

        public ObservableCollection<UserContact> CustomAddedContacts
        {
            get { return _customAddedContacts; }

            set { _customAddedContacts = value; }
        }

        /// <summary>
        /// Defaults to Name, so the editor has a target area before any focus message arrives.
        /// </summary>
        private Matrix.View.Controls.IControls.Contacts.ContactEditor.ContactEditorAreaToEdit 
            _selectedAreaToEdit = ContactEditorAreaToEdit.Name;
        public Matrix.View.Controls.IControls.Contacts.ContactEditor.ContactEditorAreaToEdit SelectedAreaToEdit
        {
            get
            {
                return _selectedAreaToEdit;
            }
            set
            {
                if (value == _selectedAreaToEdit)
                {
                    return;
                }

                _selectedAreaToEdit = value;
            }
        }

        /// <summary>
        /// Source list for paging and for the index lookup in the remove action.
        /// </summary>
        public override IEnumerable<object> ListFromUserSettings => UserSettings.UserContactsList;

        public ContactsHelper()
        {
            // The backing field is still null when the constructor runs, so this always creates a
            // new empty collection.
            CustomAddedContacts = CustomAddedContacts ?? new ObservableCollection<UserContact>();

            // Full type name of the preview control, handed to
            // IControlsHelper.SetAutoConfiguration when the list is rebuilt after a removal.
            ListItemContentType = "Matrix.View.Controls.IControls.Contacts.ContactPreview.ContactPreview";
        }

        #region Messaging
        public override void SubscribeToMessaging()
        {
            base.SubscribeToMessaging();

            // ManageContact and SetEntriesFocus switch on the payload m, not on the message name.
            // An action happens only when the payload equals one of their case strings; any other
            // payload does nothing.
            MessagingCenter.Subscribe<PluginBase, string>(this, "FocusContactName", (s, m) =>
            {
                SetEntriesFocus(m);
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "FocusContactPhoneNumber", (s, m) =>
            {
                SetEntriesFocus(m);
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "FocusContactEmail", (s, m) =>
            {
                SetEntriesFocus(m);
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "CO_AddContact", (s, m) =>
            {
                ManageContact(m);
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "CO_RemoveContact", (s, m) =>
            {
                ManageContact(m);
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "CO_SaveContact", (s, m) =>
            {
                ManageContact(m);
            });

            // Paging is handed to the inherited NextItems and PreviousItems with the raw payload.
            MessagingCenter.Subscribe<PluginBase, string>(this, "ShowNextContacts", (s, m) =>
            {
                NextItems(m);
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "ShowPreviousContacts", (s, m) =>
            {
                PreviousItems(m);
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "CO_AddToMailTargets", (s, m) =>
            {
                ManageContact(m);
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "CO_AddToMailCc", (s, m) =>
            {
                ManageContact(m);
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "CO_AddToMailBcc", (s, m) =>
            {
                ManageContact(m);
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "CO_RemoveFromMailTargets", (s, m) =>
            {
                ManageContact(m);
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "CO_RemoveFromMailCc", (s, m) =>
            {
                ManageContact(m);
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "CO_RemoveFromMailBcc", (s, m) =>
            {
                ManageContact(m);
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "CO_Call", (s, m) =>
            {
                ManageContact(m);
            });

            // Changes made on the settings side arrive as KeyValuePair<object, int> and go
            // unchanged to the inherited handlers.
            MessagingCenter.Subscribe<UserSettings, KeyValuePair<object, int>>(this, "ContactAddedFromSettings",
                (
                    UserSettings sender,
                    KeyValuePair<object, int> args
                ) =>
                {
                    AddAddedItemFromSettings(args);
                }
            );

            MessagingCenter.Subscribe<UserSettings, KeyValuePair<object, int>>(this, "ContactRemovedFromSettings",
                (
                    UserSettings sender,
                    KeyValuePair<object, int> args
                ) =>
                {
                    AddRemovedItemFromSettings(args);
                }
            );

            MessagingCenter.Subscribe<UserSettings, KeyValuePair<object, int>>(this, "ContactEditedFromSettings",
                (
                    UserSettings sender,
                    KeyValuePair<object, int> args
                ) =>
                {
                    SetSingleConfigurationFromSettings(args);
                }
            );
        }

        public override void UnsubscribeFromMessaging()
        {
            // Mirrors SubscribeToMessaging, with the same message names and sender and payload
            // types. Unsubscribe matches on all three, so a mismatch would leave a handler
            // attached.
            base.UnsubscribeFromMessaging();

            MessagingCenter.Unsubscribe<PluginBase, string>(this, "FocusContactName");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "FocusContactPhoneNumber");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "FocusContactEmail");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "CO_AddContact");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "CO_RemoveContact");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "CO_SaveContact");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "ShowNextContacts");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "ShowPreviousContacts");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "CO_AddToMailTargets");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "CO_AddToMailCc");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "CO_AddToMailBcc");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "CO_RemoveFromMailTargets");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "CO_RemoveFromMailCc");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "CO_RemoveFromMailBcc");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "CO_Call");

            MessagingCenter.Unsubscribe<UserSettings, KeyValuePair<object, int>>(this, "ContactAddedFromSettings");
            MessagingCenter.Unsubscribe<UserSettings, KeyValuePair<object, int>>(this, "ContactRemovedFromSettings");
            MessagingCenter.Unsubscribe<UserSettings, KeyValuePair<object, int>>(this, "ContactEditedFromSettings");
        }
        #endregion

        /// <summary>
        /// Each subscription calls this without awaiting the returned task. The message handler
        /// returns before the repository read and write finish.
        /// </summary>
        private async Task ManageContact(string actionValue)
        {
            switch (actionValue)
            {
                case "CO_AddContact":
                    {
                        UserSettings.CreateNewContact();

                        break;
                    }
                case "CO_RemoveContact":
                    {
                        // The index is taken before anything is removed. Example: list [A, B, C]
                        // with B current gives 1; a contact not in the list gives -1 and the
                        // action stops.
                        var currentContactIndex = ListFromUserSettings.ToList().IndexOf(CurrentUserSettingsListItem);
                        if (currentContactIndex < 0)
                        {
                            return;
                        }

                        // Which contact is removed is decided inside UserSettings; this call
                        // passes only null.
                        UserSettings.RemoveContact(null);

                        // One serialized string feeds both the cached state and the stored record,
                        // so the two hold identical JSON.
                        var serializedSettings = JsonConvert.SerializeObject(UserSettings);
                        CurrentStateService.SetCurrentUserSettings(serializedSettings);
                        // The stored user is reloaded by the current user's ID, and only its
                        // UserSettings field is replaced before the update.
                        var user = await userRepository.GetByIdAsync(CurrentStateService.CurrentUser.ID);
                        user.UserSettings = serializedSettings;
                        await userRepository.UpdateAsync(CurrentStateService.CurrentUser.ID, user);

                        // The index taken before removal becomes the starting index. Continuing
                        // the example, 1 in the shortened list [A, C] is where C now sits. The
                        // result is stored in LastShownIndex.
                        LastShownIndex = IControlsHelper.SetAutoConfiguration(ListItemContentType, ListFromUserSettings, startingIndex: currentContactIndex);
                        break;
                    }
                case "CO_SaveContact":
                    {
                        // Saving goes through UserSettings with a null argument, then persists
                        // exactly like the remove action.
                        UserSettings.AddContact(null);

                        // Captured before the awaited calls so the rebuild below starts from the
                        // contact that was current when the save began.
                        var currentContact = UserSettings.CurrentUserContact;
                        var serializedSettings = JsonConvert.SerializeObject(UserSettings);
                        CurrentStateService.SetCurrentUserSettings(serializedSettings);
                        var user = await userRepository.GetByIdAsync(CurrentStateService.CurrentUser.ID);
                        user.UserSettings = serializedSettings;
                        await userRepository.UpdateAsync(CurrentStateService.CurrentUser.ID, user);
                        
                        // With no cell containers the settings are still saved, but nothing is
                        // redrawn and the captured contact is not reassigned.
                        if(CellContainers == null)
                        {
                            return;
                        }

                        UserSettings.CurrentUserContact = currentContact;
                        // Rebuilds the list using the number of cells on screen.
                        SetAutoConfiguration(CellContainers.Count);

                        break;
                    }
                case "CO_AddToMailTargets":
                    {
                        // A contact without an email address cannot make a mailbox, so the action
                        // is dropped. An empty ContactName is allowed and passed through as the
                        // display name.
                        if (UserSettings.CurrentUserContact == null ||
                            string.IsNullOrEmpty(UserSettings.CurrentUserContact.ContactEmailAddress))
                        {
                            return;
                        }

                        var user = UserSettings.CurrentUserContact;

                        // MimeKit's MailboxAddress pairs the display name with the address. This
                        // helper is the message sender.
                        var userMailAddress = new MailboxAddress(user.ContactName, user.ContactEmailAddress);

                        MessagingCenter.Send(this, "NewMailTarget", userMailAddress);

                        break;
                    }
                case "CO_AddToMailCc":
                    {
                        // Same guard and address building as the To case. Only the message name
                        // differs: NewMailCc.
                        if (UserSettings.CurrentUserContact == null ||
                            string.IsNullOrEmpty(UserSettings.CurrentUserContact.ContactEmailAddress))
                        {
                            return;
                        }

                        var user = UserSettings.CurrentUserContact;

                        var userMailAddress = new MailboxAddress(user.ContactName, user.ContactEmailAddress);

                        MessagingCenter.Send(this, "NewMailCc", userMailAddress);

                        break;
                    }
                case "CO_AddToMailBcc":
                    {
                        // Same pattern again, sent as NewMailBcc.
                        if (UserSettings.CurrentUserContact == null ||
                         string.IsNullOrEmpty(UserSettings.CurrentUserContact.ContactEmailAddress))
                        {
                            return;
                        }

                        var user = UserSettings.CurrentUserContact;

                        var userMailAddress = new MailboxAddress(user.ContactName, user.ContactEmailAddress);

                        MessagingCenter.Send(this, "NewMailBcc", userMailAddress);

                        break;
                    }
                case "CO_RemoveFromMailTargets":
                    {
                        // Removal messages carry a freshly built MailboxAddress, not a stored
                        // instance. Whatever handles RemoveMailTarget gets only the name and
                        // address pair to identify the entry.
                        if (UserSettings.CurrentUserContact == null ||
                         string.IsNullOrEmpty(UserSettings.CurrentUserContact.ContactEmailAddress))
                        {
                            return;
                        }

                        var user = UserSettings.CurrentUserContact;

                        var userMailAddress = new MailboxAddress(user.ContactName, user.ContactEmailAddress);

                        MessagingCenter.Send(this, "RemoveMailTarget", userMailAddress);

                        break;
                    }
                case "CO_RemoveFromMailCc":
                    {
                        // Same guard and address building, sent as RemoveMailCc.
                        if (UserSettings.CurrentUserContact == null ||
                         string.IsNullOrEmpty(UserSettings.CurrentUserContact.ContactEmailAddress))
                        {
                            return;
                        }

                        var user = UserSettings.CurrentUserContact;

                        var userMailAddress = new MailboxAddress(user.ContactName, user.ContactEmailAddress);

                        MessagingCenter.Send(this, "RemoveMailCc", userMailAddress);

                        break;
                    }
                case "CO_RemoveFromMailBcc":
                    {
                        // Same guard and address building, sent as RemoveMailBcc.
                        if (UserSettings.CurrentUserContact == null ||
                         string.IsNullOrEmpty(UserSettings.CurrentUserContact.ContactEmailAddress))
                        {
                            return;
                        }

                        var user = UserSettings.CurrentUserContact;

                        var userMailAddress = new MailboxAddress(user.ContactName, user.ContactEmailAddress);

                        MessagingCenter.Send(this, "RemoveMailBcc", userMailAddress);

                        break;
                    }
                case "CO_Call":
                    {
                        // Unlike the mail actions, there is no email or phone check here; only a
                        // null contact stops the call.
                        if(UserSettings.CurrentUserContact == null)
                        {
                            return;
                        }

                        var user = UserSettings.CurrentUserContact;

                        // The whole UserContact object is sent, not a MailboxAddress.
                        MessagingCenter.Send(this, "CallContact", user);

                        break;
                    }
            }
        }

        /// <summary>
        /// Maps a focus message to an editor area. A message matching no case leaves
        /// SelectedAreaToEdit unchanged.
        /// </summary>
        public void SetEntriesFocus(string message)
        {
            switch (message) 
            {
                case "FocusContactName":
                    {
                        SelectedAreaToEdit = ContactEditorAreaToEdit.Name;

                        break;
                    }
                case "FocusContactPhoneNumber":
                    {
                        SelectedAreaToEdit = ContactEditorAreaToEdit.PhoneNumber;

                        break;
                    }
                case "FocusContactEmail":
                    {
                        SelectedAreaToEdit = ContactEditorAreaToEdit.Email;

                        break;
                    }
            }

            // Sent after every call, including unmatched messages. It carries no payload, only
            // this helper as sender.
            MessagingCenter.Send(this, "SetFocus");
        }
    }
}
