/*
 * Supplies phone-number hint items from the user's contacts, narrowed to numbers that contain the
 * active call's number. In player mode the constructor subscribes to the player service's
 * ActiveNumberChanged event. Each change rebuilds the filtered list through the
 * ListFromUserSettings setter and then calls SetAutoConfiguration. Dispose uses the same guards to
 * detach the handler.
 */
using Matrix.Shared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Matrix.View.Controls.IControls.Phone
{
    public class PhoneHelper : IControlHelperBase
    {
        public override IEnumerable<object> ListFromUserSettings
        {
            // The full contact list is returned until a filter is stored. After that the stored
            // sequence is returned, even when it is empty.
            get => filteredContacts ?? UserSettings.UserContactsList;
            set
            {
                filteredContacts = value;
                base.ListFromUserSettings = value;
            }
        }
        private IEnumerable<object> filteredContacts;
        #region Class lifecycle methods
        public PhoneHelper()
        {
            base.ListItemContentType = "Matrix.View.Controls.IControls.Phone.PhoneNumberHint.PhoneNumberHint";
            if (AppViewModel.App.IsPlayer && AppViewModel.App.PlayerService != null && AppViewModel.App.PlayerService.CurrentPhoneCallsHelper != null)
            {
                AppViewModel.App.PlayerService.CurrentPhoneCallsHelper.ActiveNumberChanged += CurrentPhoneCallsHelper_ActiveNumberChanged;
            }
        }

        private void CurrentPhoneCallsHelper_ActiveNumberChanged(object sender, string e)
        {
            // This is a substring match. With e = "555", a contact numbered "+39 555 1234" is kept
            // and "+39 111 2222" is dropped. Copying the matches into a new List fixes them, so
            // the stored filter does not run the query again.
            var contacts = UserSettings.UserContactsList.Where(element => element.ContactPhoneNumber.Contains(e));
            if (contacts != null)
            {
                ListFromUserSettings = new List<object>(contacts);
            }
            else
            {
                ListFromUserSettings = new List<object>();
            }
            // Runs after the filtered list is stored, so it works from the narrowed contacts.
            SetAutoConfiguration();
        }

        public override void Dispose()
        {
            base.Dispose();
            if (AppViewModel.App.IsPlayer && AppViewModel.App.PlayerService != null && AppViewModel.App.PlayerService.CurrentPhoneCallsHelper != null)
            {
                AppViewModel.App.PlayerService.CurrentPhoneCallsHelper.ActiveNumberChanged -= CurrentPhoneCallsHelper_ActiveNumberChanged;
            }
        }
        #endregion Class lifecycle methods
    }
}
