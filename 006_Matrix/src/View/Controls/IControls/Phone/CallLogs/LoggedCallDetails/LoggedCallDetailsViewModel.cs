/*
 * Mirrors the logged call selected in a CallLogsHelper kept on the app's PlayerService and works
 * out what the details view shows for it. Init first makes sure PlayerService holds a helper,
 * creating one if needed, so later instances reuse the stored helper. It then runs base.Init and
 * subscribes to SelectedLoggedCallChanged. Each new selection lands in DisplayedLoggedCall, whose
 * change handler sets the name and image visibility flags and the duration text. Dispose removes
 * the subscription before calling base.Dispose.
 */
namespace Matrix.View.Controls.IControls.Phone.CallLogs.LoggedCallDetails
{
    using System;
    using System.Linq.Expressions;

    using Matrix.Shared.Models;
    using Matrix.Shared.Plugins;
    using Matrix.Shared.Utility.Events;
    using Matrix.Shared.Utility.Phone;
    using Matrix.Shared.ViewModels;

    public class LoggedCallDetailsViewModel : VMPluginContent<LoggedCallDetailsConfiguration>
    {
        /// <summary>
        /// The setter compares with ==, so assigning the same value raises nothing.
        /// </summary>
        private LoggedCall _displayedLoggedCall;



        /// <summary>
        /// True only when the displayed call's contact has a non-blank name; the image flag works
        /// the same way with ImagePath.
        /// </summary>
        private bool _contactNameVisibility;
        private bool _contactImageVisibility;

        /// <summary>
        /// Null for lost or unanswered calls; for other calls it holds the call's Duration as text.
        /// </summary>
        private string _callDurationString;

        /// <summary>
        /// Init sets this from the shared PlayerService helper, and Dispose unsubscribes from
        /// whichever helper it holds at that time.
        /// </summary>
        public CallLogsHelper CurrentIControlHelper { get; set; }



        // We use this property to be able to manage visual states.
        public LoggedCall DisplayedLoggedCall
        {
            get { return _displayedLoggedCall; }
            set
            {
                var oldSentence = _displayedLoggedCall;
                if (value == _displayedLoggedCall)
                    return;
                _displayedLoggedCall = value;
                OnPropertyChanged(oldSentence, nameof(this.DisplayedLoggedCall));
                this.OnDisplayedLoggedCallChanged(oldSentence, value);
            }
        }

        public bool ContactNameVisibility
        {
            get { return _contactNameVisibility; }
            set
            {
                var oldValue = _contactNameVisibility;
                if (value == _contactNameVisibility)
                    return;
                _contactNameVisibility = value;
                OnPropertyChanged(oldValue, nameof(this.ContactNameVisibility));
            }
        }

        // We use this property to be able to manage visual states.
        public bool ContactImageVisibility
        {
            get { return _contactImageVisibility; }
            set
            {
                var oldValue = _contactImageVisibility;
                if (value == _contactImageVisibility)
                    return;
                _contactImageVisibility = value;
                OnPropertyChanged(oldValue, nameof(this.ContactImageVisibility));
            }
        }

        public string CallDurationString
        {
            get { return _callDurationString; }
            set
            {
                var oldValue = _callDurationString;
                if (value == _callDurationString)
                    return;
                _callDurationString = value;
                OnPropertyChanged(oldValue, nameof(this.CallDurationString));
            }
        }

        /// <summary>
        /// Passes a query predicate that is false for every Content item, no includes, and
        /// NoSetCurrent set to true.
        /// </summary>
        public LoggedCallDetailsViewModel()
            : base(x => false, null, true)
        {
        }

        public LoggedCallDetailsViewModel(Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false)
            : base(query, Includes, NoSetCurrent)
        {
        }

        public LoggedCallDetailsViewModel(ViewModelBase<Content> ViewModel)
            : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {
        }


        /// <summary>
        /// The helper is ensured and stored before base.Init, and the event subscription is added
        /// after it.
        /// </summary>
        public override void Init()
        {
            if (Shared.ViewModels.AppViewModel.App.PlayerService.CurrentCallLogsHelper == null)
            {
                Shared.ViewModels.AppViewModel.App.PlayerService.CurrentCallLogsHelper = new CallLogsHelper();
            }
            CurrentIControlHelper = Shared.ViewModels.AppViewModel.App.PlayerService.CurrentCallLogsHelper;
            base.Init();
            if (CurrentIControlHelper != null)
            {
                CurrentIControlHelper.SelectedLoggedCallChanged += this.CurrentIControlHelper_SelectedLoggedCallChanged;
            }
            this.SubscribeToMessaging();
        }

        protected void UnsubscribeFromMessaging()
        {
        }




        protected void SubscribeToMessaging()
        {
        }

        private void CurrentIControlHelper_SelectedLoggedCallChanged(object sender, PropertyValueChangedEventArgs<LoggedCall> e)
        {
            // Routes through the setter so that the derived display properties are refreshed.
            this.DisplayedLoggedCall = e.NewValue;
        }

        /// <summary>
        /// A null call, such as a cleared selection, leaves both flags and the duration text at
        /// their previous values.
        /// </summary>
        private void OnDisplayedLoggedCallChanged(LoggedCall oldValue, LoggedCall newValue)
        {
            if (newValue != null)
            {
                // With Contact?. a call without a contact counts as having no name, which hides
                // it.
                this.ContactNameVisibility = !string.IsNullOrWhiteSpace(newValue.Contact?.Name);
                this.ContactImageVisibility = !string.IsNullOrWhiteSpace(newValue.Contact?.ImagePath);
                // For example, an UnansweredCall gets a null duration text, while any other call
                // type gets Duration.ToString().
                if (newValue.CallType == Shared.Enums.PhoneCallTypes.LostCall || newValue.CallType == Shared.Enums.PhoneCallTypes.UnansweredCall)
                {
                    CallDurationString = null;
                }
                else
                {
                    this.CallDurationString = newValue.Duration.ToString();
                }
            }
        }

        /// <summary>
        /// PlayerService keeps the helper after this view model is gone, and its event would
        /// otherwise keep this instance reachable and still updating.
        /// </summary>
        public override void Dispose()
        {
            this.UnsubscribeFromMessaging();
            if (CurrentIControlHelper != null)
            {
                CurrentIControlHelper.SelectedLoggedCallChanged -= this.CurrentIControlHelper_SelectedLoggedCallChanged;
            }
            base.Dispose();
        }
    }
}
