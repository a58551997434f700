/*
 * View model for one logged-call preview list item, wired to a CallLogsHelper kept on the player
 * service so other code can reach the same instance. Init creates that helper if none exists yet,
 * then assigns it before base initialisation runs. Two MessagingCenter messages drive the item: a
 * current-value message refreshes the contact text on the main thread, and a select message passes
 * the current item to the helper when this item's content belongs to the current cell. The
 * unsubscribe calls repeat the same sender types and message names as the subscribe calls, since
 * MessagingCenter matches on both.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.ComponentModel;
using Autofac;
using Xamarin.Forms;
using Matrix.Shared.ViewModels;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.Phone;
using Matrix.Shared.Interfaces.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Matrix.View.Controls.IControls.Phone.CallLogs.LoggedCallPreview
{
    public class LoggedCallPreviewViewModel : ListItemIControlViewModelBase<LoggedCallPreviewConfiguration>
    {
        private CallLogsHelper _currentIControlHelper;
        private string _displayedContactInfo;

        //====================================================================
        public CallLogsHelper CurrentIControlHelper
        {
            get
            {
                return _currentIControlHelper;
            }
            set
            {
                if (_currentIControlHelper == value) return;
                _currentIControlHelper = value;
                // The base class's helper reference is updated too, so base code and this typed
                // property always point at the same helper.
                IControlHelperBase = value;
            }
        }
        //--------------------------------------------------------------------
        public string DisplayedContactInfo
        {
            get { return _displayedContactInfo; }
            set
            {
                // The old value is captured before assignment because OnPropertyChanged takes it
                // as an argument.
                string oldValue = _displayedContactInfo;
                if (_displayedContactInfo == value) return;
                _displayedContactInfo = value;
                OnPropertyChanged(oldValue, "DisplayedContactInfo");
            }
        }
        //--------------------------------------------------------------------

        public LoggedCallPreviewViewModel() : base(x => false, null, true) { }
        public LoggedCallPreviewViewModel(
            Expression<Func<Content, bool>> query = null,
            Includes<Content> Includes = null,
            bool NoSetCurrent = false)
            : base(query, Includes, NoSetCurrent)
        {
        }
        /// <summary>
        /// Copies the query, includes and NoSetCurrent flag from another view model of the same
        /// content type.
        /// </summary>
        public LoggedCallPreviewViewModel(ViewModelBase<Content> ViewModel) : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent) { }
        public override void Init()
        {
            // The helper is created lazily once and then reused by every preview that initialises
            // afterwards.
            if (AppViewModel.App.PlayerService.CurrentCallLogsHelper == null)
            {
                AppViewModel.App.PlayerService.CurrentCallLogsHelper = new CallLogsHelper();
            }
            // Assigned before base.Init so the helper is already in place when base initialisation
            // runs.
            CurrentIControlHelper = AppViewModel.App.PlayerService.CurrentCallLogsHelper;
            base.Init();
        }

        public override void SubscribeToMessaging()
        {
            base.SubscribeToMessaging();
            MessagingCenter.Subscribe<IControlsHelper, Dictionary<object, object>>(
                this,
                "SetLoggedCallPreviewCurrentValue",
                (s, args) => { AutoSetCurrentValue(args); });
            MessagingCenter.Subscribe<Shared.Plugins.PluginBase, string>(
                this,
                "SelectLoggedCall",
                (s, m) => SelectLoggedCall(m));
        }
        public override void UnsubscribeFromMessaging()
        {
            base.UnsubscribeFromMessaging();
            MessagingCenter.Unsubscribe<Shared.Plugins.PluginBase, string>(
                this,
                "SelectLoggedCall");
            MessagingCenter.Unsubscribe<IControlsHelper, Dictionary<object, object>>(
                this,
                "SetLoggedCallPreviewCurrentValue");
        }

        public override void AutoSetCurrentValue(object args)
        {
            base.AutoSetCurrentValue(args);
            // DisplayedContactInfo raises a property change, so the update is queued on the main
            // thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (CurrentValue?.AssociatedItem is LoggedCall c_LoggedCall)
                {
                    // If the name is null, empty or whitespace, the number is shown. If Contact is
                    // null, both branches yield null.
                    if (String.IsNullOrWhiteSpace(c_LoggedCall.Contact?.Name))
                    {
                        DisplayedContactInfo = c_LoggedCall.Contact?.Number;
                    }
                    else
                    {
                        DisplayedContactInfo = c_LoggedCall.Contact?.Name;
                    }
                }
            });
        }

        public override void OnCurrentChange(Content oldValue, Content newValue)
        {
            // The shared controls helper records this list's content type before base handling of
            // the change.
            this.IControlHelperBase.IControlsHelper.LastContentType = CurrentIControlHelper.ListItemContentType;
            base.OnCurrentChange(oldValue, newValue);
        }

        public void SelectLoggedCall(string message)
        {
            // Only this exact message text triggers a selection.
            if (message != "SelectLoggedCall") return;
            // Ignored when there is no current content or when that content belongs to a cell
            // other than the current one.
            if (this.Current == null || this.Current.Cell_ID != App.Container.Resolve<ICurrentStateService>().CurrentCell.ID) return;

            var selectedItem = CurrentValue.AssociatedItem;
            // A JObject is re-parsed from its JSON text before the helper receives it.
            if(selectedItem is JObject)
            {
                selectedItem = JsonConvert.DeserializeObject<object>(selectedItem.ToString());
            }
            CurrentIControlHelper.SelectFromPreview(selectedItem);
            // The helper stores the selected content's ID.
            CurrentIControlHelper.LastSelectedContentId = Current.ID;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
