/*
 * Drives a contact preview tile and ties it to one ContactsHelper kept on the player service,
 * which all instances share. Init first makes sure that helper exists and stores it here and as
 * IControlHelperBase, then runs the base init and builds the command that picks a custom contact.
 * Through MessagingCenter, a "SelectContact" message from a plugin copies the tile's contact into
 * the helper's user settings, and "SetContactPreviewCurrentValue" is passed on to the base
 * AutoSetCurrentValue.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Windows.Input;
using Autofac;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.ViewModels;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Matrix.Shared.Plugins;

namespace Matrix.View.Controls.IControls.Contacts.ContactPreview
{
    public class ContactPreviewViewModel : ListItemIControlViewModelBase<ContactPreviewConfiguration>
    {
        #region Properties

        private ContactsHelper _currentIControlHelper;

        public ICommand SetCustomConfigurationCommand { get; set; }

        public ContactsHelper CurrentIControlHelper
        {
            get => _currentIControlHelper;
            set
            {
                // Compares references as object, so any overloaded equality is bypassed; the same
                // helper set twice leaves IControlHelperBase untouched.
                if ((object)_currentIControlHelper == (object)value) return;
                _currentIControlHelper = value;
                // Keeps the base class pointing at the same helper instance as this property.
                this.IControlHelperBase = value;
            }
        }

        #endregion
        #region Methods
        #region Lifecycle methods
        /// <summary>
        /// The query x =&gt; false matches no Content, and NoSetCurrent is true.
        /// </summary>
        public ContactPreviewViewModel() : base(x => false, null, true) { }
        public ContactPreviewViewModel(Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false) : base(query,Includes,NoSetCurrent) { }
        /// <summary>
        /// Copies the query, includes and NoSetCurrent flag of another view model.
        /// </summary>
        public ContactPreviewViewModel(ViewModelBase<Content> ViewModel) : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent) { }
        public override void Init()
        {
            // Creates the shared helper lazily, so every preview initialized afterwards reuses the
            // same instance and its CustomAddedContacts list.
            if (AppViewModel.App.PlayerService.CurrentContactsHelper == null) AppViewModel.App.PlayerService.CurrentContactsHelper = new ContactsHelper();
            // Set before base.Init, so IControlHelperBase is already assigned while the base init
            // runs.
            CurrentIControlHelper = AppViewModel.App.PlayerService.CurrentContactsHelper;
            base.Init();
            #region Commands
            SetCustomConfigurationCommand = new Xamarin.Forms.Command(
                (userContact) => {
                    // The command parameter is cast straight to UserContact, so a parameter of
                    // another type throws InvalidCastException.
                    SetCustomConfiguration((UserContact)userContact);
                });

            #endregion Commands
        }
        public override void SubscribeToMessaging()
        {
            base.SubscribeToMessaging();
            // The handler ignores the string payload; SetCurrentUserContact filters on the current
            // cell instead.
            MessagingCenter.Subscribe<PluginBase, string>(this, "SelectContact", SetCurrentUserContact);
            MessagingCenter.Subscribe<IControlsHelper, Dictionary<object, object>>(this, "SetContactPreviewCurrentValue", (s, args) =>
            {
                base.AutoSetCurrentValue(args);
            });
        }
        public override void UnsubscribeFromMessaging()
        {
            base.UnsubscribeFromMessaging();
            // Uses the same sender types and message names as the subscriptions; a different type
            // pair would not remove them.
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "SelectContact");
            MessagingCenter.Unsubscribe<IControlsHelper, Dictionary<object, object>>(this, "SetContactPreviewCurrentValue");
        }

        #endregion Lifecycle methods
        public void OLDAddDefaultPlugin()
        {
            if (Current == null||CurrentIControlHelper==null) return;
            // Returns early when the first configuration of the first execution plugin already
            // mentions "SelectContact", so the plugin is not set twice.
            if (Current.Cell.ExecutionPlugins?.Count>0&& Current.Cell.ExecutionPlugins[0].Configurations.Count>0&&Current.Cell.ExecutionPlugins[0].Configurations[0].Value.Contains("SelectContact")) return;
            CurrentIControlHelper.PluginManagementViewModel.SelectedCategory = new PluginWorkItem {Name="Contacts",PluginNamespace="Matrix.Shared.Plugins.Contacts.ContactsPlugin", PluginConfigurationViewModel="Matrix.Shared.Plugins.Contacts.ContactsViewModel" };
            CurrentIControlHelper.PluginManagementViewModel.SelectedPlugin = new PluginWorkItem {Name="SelectContact",Description= "SelectContactDescription",ImagePath="Browser.FavoriteBig.png",ImagePath2="Browser.FavoriteBigN.png",ItemColor="#FF29BBC4",ActionType="SelectContact",ActionValue="SelectContact",Erasable=false };
            // Works on the cell held by the structure view model, not on Current.Cell.
            var cell = AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells;
            cell.VMExecutionPlugin.ChangeExecutionEditingStatusCommand.Execute(false);
            CurrentIControlHelper.PluginManagementViewModel.SetExecutionPluginCommand.Execute(cell);
            cell.Refresh(null);
        }

        void OLDSetCurrentValue(object args)
        {
            var dict = args as Dictionary<object, object>;
            if (dict == null) return;
            if (!dict.Any()) return;
            // Only the first key and value of the dictionary are used, compared at run time
            // through dynamic.
            if ((dynamic)dict.Keys.FirstOrDefault() == Current.ID)
            {
                CurrentValue.AssociatedItem = dict.Values.First();
                CurrentValue.IsCustomConfigurated = false;
            }
        }

        #region AppActionActions

        //Action
        public void SetCustomConfiguration(UserContact userContact)
        {
            // Removes the previous custom contact before adding the new one, so the shared list
            // holds one entry per tile. An associated item loaded from JSON stays a JObject, which
            // is no entry of the list, so nothing is removed for it.
            CurrentIControlHelper.CustomAddedContacts.Remove(CurrentValue.AssociatedItem as UserContact);
            CurrentValue.AssociatedItem = userContact;
            CurrentIControlHelper.CustomAddedContacts.Add(userContact);
        }

        //executing Actions
        public void SetCurrentUserContact(PluginBase arg1, string arg2)
        {
            // Every preview receives the message, so only the one whose cell is the current cell
            // goes on to set the contact.
            if (Current == null || Current.Cell_ID != App.Container.Resolve<ICurrentStateService>().CurrentCell.ID) return;
            var assocItem = CurrentValue.AssociatedItem;
            // A contact loaded from JSON stays a JObject and is rebuilt as a UserContact from its
            // JSON text; any other non-null type fails the cast below.
            if(assocItem is JObject)
                assocItem = JsonConvert.DeserializeObject<UserContact>(assocItem.ToString());
            CurrentIControlHelper.UserSettings.CurrentUserContact = (UserContact)assocItem;
            // Records which content supplied the selected contact.
            CurrentIControlHelper.LastSelectedContentId = Current.ID;
        }


        #endregion AppActionActions
        public override void OnCurrentChange(Content oldValue, Content newValue)
        {
            // Sets the helper's LastContentType before the base class handles the change.
            this.IControlHelperBase.IControlsHelper.LastContentType = CurrentIControlHelper.ListItemContentType;
            base.OnCurrentChange(oldValue, newValue);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion Methods
    }
}
