/*
 * View model for an email preview list item. All instances share one EmailsHelper stored on the
 * player service: Init creates it if needed, then calls the base Init and refreshes messages. Two
 * MessagingCenter subscriptions drive it. One attaches an item to the current value when its key
 * matches the current content, and the other hands the current value's message to the helper.
 * AssociatedMessage and its flattened From, Subject, date, body and read fields raise change
 * notifications that carry the previous value.
 */
using Autofac;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Utility.EmailHelper;
using Matrix.Shared.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Mail;
using Xamarin.Forms;
using Content = Matrix.Shared.Models.Content;

namespace Matrix.View.Controls.IControls.DEmail.EmailPreview
{
    public class EmailPreviewViewModel : ListItemIControlViewModelBase<EmailPreviewConfiguration>
    {
        private EmailsHelper _currentIControlHelper;
        public EmailsHelper CurrentIControlHelper
        {
            get => _currentIControlHelper;
            set
            {
                // Skips reassigning the same helper. A new helper is also stored in
                // IControlHelperBase, so base-class code uses this same instance.
                if (_currentIControlHelper == value)
                    return;

                _currentIControlHelper = value;
                IControlHelperBase = value;
            }
        }
        
        private Shared.Utility.EmailHelper.MailMessage _associatedMessage;
        public Shared.Utility.EmailHelper.MailMessage AssociatedMessage
        {
            get => _associatedMessage;
            set
            {
                // Unlike the flattened fields below, this notifies only when the reference
                // actually changes.
                if (_associatedMessage != value)
                {
                    var oldValue = _associatedMessage;
                    _associatedMessage = value;
                    OnPropertyChanged(oldValue);
                }
            }
        }


        private string _associatedMessage_From;
        public string AssociatedMessage_From
        {
            get => _associatedMessage_From;
            set
            {
                var oldValue = _associatedMessage_From;
                _associatedMessage_From = value;
                OnPropertyChanged(oldValue);                
            }
        }

        private string _associatedMessage_Subject;
        public string AssociatedMessage_Subject
        {
            get => _associatedMessage_Subject;
            set
            {
                var oldValue = _associatedMessage_Subject;
                _associatedMessage_Subject = value;
                OnPropertyChanged(oldValue);
            }
        }

        private string _associatedMessage_Date_DateTime;
        public string AssociatedMessage_Date_DateTime
        {
            get => _associatedMessage_Date_DateTime;
            set
            {
                var oldValue = _associatedMessage_Date_DateTime;
                _associatedMessage_Date_DateTime = value;
                OnPropertyChanged(oldValue);
            }
        }

        private string _associatedMessage_TextBody;
        public string AssociatedMessage_TextBody
        {
            get => _associatedMessage_TextBody;
            set
            {
                var oldValue = _associatedMessage_TextBody;
                _associatedMessage_TextBody = value;
                OnPropertyChanged(oldValue);
            }
        }

        private bool _associatedMessage_ToRead;
        public bool AssociatedMessage_ToRead
        {
            get => _associatedMessage_ToRead;
            set
            {
                var oldValue = _associatedMessage_ToRead;
                _associatedMessage_ToRead = value;
                OnPropertyChanged(oldValue);
            }
        }

        /// <summary>
        /// Matches no content and sets NoSetCurrent to true.
        /// </summary>
        public EmailPreviewViewModel() : base(x => false, null, true) { }
        public EmailPreviewViewModel(Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false) : base(query, Includes, NoSetCurrent) { }
        public EmailPreviewViewModel(ViewModelBase<Content> ViewModel) : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent) { }

        public override void Init()
        {
            // Created lazily, so every preview shares the player service's single helper.
            if (AppViewModel.App.PlayerService.CurrentEmailsHelper == null)
            {
                AppViewModel.App.PlayerService.CurrentEmailsHelper = new EmailsHelper();
            }

            // The helper, and through it IControlHelperBase, is assigned before base.Init is
            // called.
            CurrentIControlHelper = AppViewModel.App.PlayerService.CurrentEmailsHelper;

            base.Init();

            AppViewModel.App.PlayerService.CurrentEmailsHelper.RefreshMessages();
        }

        public override void SubscribeToMessaging()
        {
            base.SubscribeToMessaging();

            // MessagingCenter delivers this only when the sender is an IControlsHelper and the
            // payload is a Dictionary<object, object>.
            MessagingCenter.Subscribe<IControlsHelper, Dictionary<object, object>>(this, "SetEmailPreviewCurrentValue", (s, args) =>
            {
                AutoSetCurrentValue(args);
            });

            MessagingCenter.Subscribe<Shared.Plugins.PluginBase, string>(this, "OpenEmail", (s, m) =>
            {
                OpenEmail(m);
            });
        }

        public override void UnsubscribeFromMessaging()
        {
            base.UnsubscribeFromMessaging();

            // The type arguments must match those used in the subscription, or the handler stays
            // registered.
            MessagingCenter.Unsubscribe<IControlsHelper, Dictionary<object, object>>(this, "SetEmailPreviewCurrentValue");
            MessagingCenter.Unsubscribe<Shared.Plugins.PluginBase, string>(this, "OpenEmail");
        }

        public override void AutoSetCurrentValue(object args)
        {
            // Anything other than a dictionary, and any empty dictionary, is ignored.
            if (!(args is Dictionary<object, object> valueBindings))
                return;

            if (!valueBindings.Any())
                return;

            // Only the first entry counts. The dynamic cast makes == bind on the key's runtime
            // type, so a boxed number is compared by value. For example, {42: msg} with Current.ID
            // 42 sets AssociatedItem to msg. If Current is null, a matching null key is required.
            if ((dynamic)valueBindings.Keys.FirstOrDefault() == Current?.ID)
            {
                CurrentValue.AssociatedItem = valueBindings.Values.First();
                CurrentValue.IsAutoConfigurated = true;
            }
        }

        public override void OnCurrentChange(Content oldValue, Content newValue)
        {
            // Records the helper's list-item content type as the last content type before the base
            // class handles the change.
            IControlHelperBase.IControlsHelper.LastContentType = CurrentIControlHelper.ListItemContentType;
            base.OnCurrentChange(oldValue, newValue);
        }

        public void OpenEmail(string message)
        {
            // The message is broadcast to every preview, so the payload must be exactly
            // "OpenEmail".
            if (message != "OpenEmail")
                return;

            var cell_id = Autofac.ResolutionExtensions.Resolve<Matrix.Shared.Interfaces.Services.ICurrentStateService>(App.Container).CurrentCell.ID;
            // Only the preview whose current content belongs to the current cell acts, and it does
            // nothing if there is no current content.
            if (Current == null || Current.Cell_ID != cell_id)
                return;

            var selectedMessage = CurrentValue.AssociatedItem;
            // A JObject item is turned back into a MailMessage through its JSON text; any other
            // item is passed on unchanged.
            if (CurrentValue.AssociatedItem is JObject)
            {
                selectedMessage = JsonConvert.DeserializeObject<Shared.Utility.EmailHelper.MailMessage>(CurrentValue.AssociatedItem.ToString());
            }

            CurrentIControlHelper.SelectedMessage = selectedMessage;
            // Stores which content opened the message alongside the selected message.
            CurrentIControlHelper.LastSelectedContentId =  Current.ID;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
