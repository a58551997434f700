/*
 * View model for a list-item control that shows a call contact hint, bound to the PhoneCallsHelper
 * shared through the player service. Init creates that helper when none exists and the user's
 * settings enable phone use, then stores it as both the typed helper and the base helper. A
 * message from IControlsHelper updates the current value and, on the main thread, whether the
 * contact image is shown. A plugin message forwards the selected hint's associated item to the
 * phone helper when the current content belongs to the current cell.
 */
using System;
using System.Collections.Generic;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls.IControls.Phone.CallLogs;
using Matrix.Shared.Utility.Events;
using Matrix.Shared.Utility.Phone;
using Newtonsoft.Json;
using Xamarin.Forms;
using Autofac;
using Exception = System.Exception;

namespace Matrix.View.Controls.IControls.Phone.Calls.CallContactHint
{
    public class CallContactHintViewModel : ListItemIControlViewModelBase<CallContactHintConfiguration>
    {
        PhoneCallsHelper _currentIControlHelper;

        /// <summary>
        /// The setter also assigns IControlHelperBase, so base-class logic uses the same helper
        /// instance.
        /// </summary>
        public PhoneCallsHelper CurrentIControlHelper
        {
            get => _currentIControlHelper;
            set
            {
                if (_currentIControlHelper == value)
                    return;
                    
                _currentIControlHelper = value;

                IControlHelperBase = value;
            }
        }
        

        bool _contactImageVisibility;
        /// <summary>
        /// OnPropertyChanged is raised only when the value actually changes.
        /// </summary>
        public bool ContactImageVisibility
        {
            get => _contactImageVisibility;
            set
            {
                var oldValue = _contactImageVisibility;
                if (_contactImageVisibility == value)
                    return;
                _contactImageVisibility = value;

                OnPropertyChanged(oldValue, nameof(ContactImageVisibility));
            }
        }

        /// <summary>
        /// Passes a query that matches nothing, no includes and NoSetCurrent set to true.
        /// </summary>
        public CallContactHintViewModel() : base(x=>false, null, true)
        {
        }
        public CallContactHintViewModel(System.Linq.Expressions.Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false) : base(query, Includes, NoSetCurrent)
        {
        }
        public CallContactHintViewModel(ViewModelBase<Content> ViewModel) : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent) { }


        /// <summary>
        /// The helper must be assigned before base.Init. If phone use is disabled and no helper
        /// exists yet, CurrentIControlHelper stays null.
        /// </summary>
        public override void Init()
        {
            if (AppViewModel.App.PlayerService.CurrentPhoneCallsHelper == null)
                if (App.Container.Resolve<ICurrentStateService>().CurrentUserSettings.UsePhone)
                    AppViewModel.App.PlayerService.CurrentPhoneCallsHelper = new PhoneCallsHelper();

            CurrentIControlHelper = AppViewModel.App.PlayerService.CurrentPhoneCallsHelper;    


            base.Init();
        }



        public override void SubscribeToMessaging()
        {
            base.SubscribeToMessaging();

            MessagingCenter.Subscribe<IControlsHelper, Dictionary<object,object>>(this, "SetCallContactHintCurrentValue", (s, args) =>
            {
                AutoSetCurrentValue(args);
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "SelectCallContactHint", (s, m) =>
            {
                SelectCallContactHint(m);
            });
        }

        public override void UnsubscribeFromMessaging()
        {
            base.UnsubscribeFromMessaging();

            MessagingCenter.Unsubscribe<PluginBase, string>(this, "SelectCallContactHint");

            MessagingCenter.Unsubscribe<IControlsHelper, Dictionary<object, object>>(this, "SetCallContactHintCurrentValue");
        }

        public override void OnCurrentChange(Content oldValue, Content newValue)
        {
            // Records the helper's preview content type before the base class handles the change.
            IControlHelperBase.IControlsHelper.LastContentType = CurrentIControlHelper.ListItemContentType;

            base.OnCurrentChange(oldValue, newValue);
        }

        public override void AutoSetCurrentValue(object args)
        {
            base.AutoSetCurrentValue(args);

            // Runs on the main thread because it changes a property the view is bound to.
            Device.BeginInvokeOnMainThread(() =>
            {
                var item = CurrentValue?.AssociatedItem as CallContact;

                if (item != null)
                {
                    // The image is shown only when ImagePath has non-whitespace text.
                    ContactImageVisibility = !String.IsNullOrWhiteSpace(item.ImagePath);
                }
                else
                    if (CurrentValue == null || CurrentValue?.AssociatedItem == null)
                {
                    // Hidden when there is no current value or item. An associated item that is
                    // not a CallContact leaves visibility unchanged.
                    ContactImageVisibility = false;
                }
            });
        }

        public void SelectCallContactHint(string message)
        {
            // The message payload must equal the message name itself; any other text is ignored.
            if (message != "SelectCallContactHint")
                return;

            var CurrentStateService = (ICurrentStateService)App.Container.Resolve(typeof(ICurrentStateService));

            // Only the hint whose content belongs to the current cell reacts, so other hints
            // ignore the message.
            if (Current == null || Current.Cell_ID != CurrentStateService.CurrentCell.ID)
                return;

            object data = CurrentValue.AssociatedItem;

            // A JObject item is re-parsed from its JSON text before it is handed to the helper.
            if (data is Newtonsoft.Json.Linq.JObject)
            {
                data = JsonConvert.DeserializeObject<object>(data.ToString());
            }

            CurrentIControlHelper.SelectFromPreview(data);
            // Set after the selection so the helper records which content the selection came from.
            CurrentIControlHelper.LastSelectedContentId = Current.ID;
        }

       


        public override void Dispose()
        {
            base.Dispose();
        }
    }

    /// <summary>
    /// Adds nothing to ListItemIControlConfiguration; it is used as the type argument of the view
    /// model's base class.
    /// </summary>
    public class CallContactHintConfiguration : ListItemIControlConfiguration
    {

        public CallContactHintConfiguration()
        { }
    }

   
}
