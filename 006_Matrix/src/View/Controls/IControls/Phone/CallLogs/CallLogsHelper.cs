/*
 * Records phone calls as a per-user list of LoggedCall entries, stored as JSON under the app
 * folder in Profiles/<current user name>/CallLogs.json. Init sets the preview content type, builds
 * the file path and loads the stored list. In player mode it then subscribes to the shared
 * PhoneCallsHelper. Phone state changes create a pending call when a call starts, set its type
 * when it is accepted, and add its duration and append it when it ends. AddLoggedCall re-sorts the
 * list newest first and rewrites the whole file. Paging comes from plugin messages, and selection
 * through a preview raises SelectedLoggedCallChanged.
 */
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility.Events;
using Matrix.Shared.Utility.Phone;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls.IControls.Phone.Calls;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

using Autofac;
namespace Matrix.View.Controls.IControls.Phone.CallLogs
{
    public class CallLogsHelper : IControlHelperBase
    {
        static ICurrentStateService _currentStateService;
        /// <summary>
        /// While nothing has been assigned, each read resolves the service again from
        /// App.Container; assigning a value replaces that lookup.
        /// </summary>
        public static ICurrentStateService CurrentStateService
        {
            get => _currentStateService ?? (ICurrentStateService)App.Container.Resolve(typeof(ICurrentStateService));
            set => _currentStateService = value;
        }
        ICellService cellService { get; set; }

        private IFolderManager _folderManager { get; set; }

        /// <summary>
        /// Read through the player service on every access, so Init and Dispose each use whichever
        /// helper is current at that moment.
        /// </summary>
        private PhoneCallsHelper _currentPhoneCallsHelper => AppViewModel.App.PlayerService.CurrentPhoneCallsHelper;

        public string CallLogsStorageFileFullPath { get; private set; }
        public string CallLogsStorageFileName { get;} = "CallLogs.json";
        /// <summary>
        /// Computed as a property initializer during construction, so
        /// CurrentStateService.CurrentUser must already be available when the helper is created.
        /// The directory then stays fixed for the helper's lifetime.
        /// </summary>
        public string CallLogsStorageFileDirectoryPath { get; } = System.IO.Path.Combine(Matrix.Shared.ViewModels.AppViewModel.Folder, "Profiles", CurrentStateService.CurrentUser.Name);

        List<LoggedCall> _loggedCalls;
        /// <summary>
        /// The setter also assigns ListFromUserSettings, so the base list logic shares this list.
        /// Its guard compares references, so changing the list in place does not update
        /// ListFromUserSettings; this is why AddLoggedCall assigns a new sorted list.
        /// </summary>
        public List<LoggedCall> LoggedCalls
        {
            get => _loggedCalls;
            set
            {
                if (_loggedCalls == value)
                    return;
                _loggedCalls = value;
                ListFromUserSettings = value;
            }
        }


        LoggedCall _selectedLoggedCall;
        public LoggedCall SelectedLoggedCall
        {
            get => _selectedLoggedCall;
            set
            {
                var oldValue = _selectedLoggedCall;
                if (_selectedLoggedCall == value)
                    return;
                _selectedLoggedCall = value;
                OnSelectedLoggedCallChanged(oldValue, value);
            }
        }

        public event EventHandler<PropertyValueChangedEventArgs<LoggedCall>> SelectedLoggedCallChanged;

        /// <summary>
        /// Holds the call between its start state and CallEnded; contact changes that arrive during
        /// the call are written into it.
        /// </summary>
        LoggedCall _currentCall { get; set; }

        public bool CanDoInjection = true;

        public CallLogsHelper() { }


        /// <summary>
        /// The method is async void, so callers do not wait for it; base.Init runs only after the
        /// stored list has been read.
        /// </summary>
        internal async override void Init()
        {
            ListItemContentType = "Matrix.View.Controls.IControls.Phone.CallLogs.LoggedCallPreview.LoggedCallPreview";

            // Must be set before GetLoggedCalls, which reads from this path.
            CallLogsStorageFileFullPath = System.IO.Path.Combine(CallLogsStorageFileDirectoryPath, CallLogsStorageFileName);


            var items = await GetLoggedCalls();
            // With no file or malformed JSON the list stays null; AddLoggedCall creates it for the
            // first recorded call.
            LoggedCalls = items != null ? items.ToList() : null;


            // Calls are recorded only in player mode; in other modes the helper only shows the
            // stored list.
            if (AppViewModel.App.IsPlayer)
            {
                if (_currentPhoneCallsHelper != null)
                {
                    _currentPhoneCallsHelper.CurrentStateChanged += CurrentPhoneCallsHelper_CurrentStateChanged;
                    _currentPhoneCallsHelper.CurrentCallingContactChanged += _currentPhoneCallsHelper_CurrentCallingContactChanged;
                }
            }

            base.Init();
        }

        public override void SubscribeToMessaging()
        {
            base.SubscribeToMessaging();

            // The message text is passed unchanged to the base paging methods; only senders typed
            // as PluginBase are received.
            MessagingCenter.Subscribe<PluginBase, string>(this, "ShowNextLoggedCalls", (s, m) =>
            {
                NextItems(m);
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "ShowPreviousLoggedCalls", (s, m) =>
            {
                PreviousItems(m);
            });

        }

        public override void UnsubscribeFromMessaging()
        {
            base.UnsubscribeFromMessaging();

            MessagingCenter.Unsubscribe<PluginBase, string>(this, "ShowNextLoggedCalls");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "ShowPreviousLoggedCalls");
        }


        /// <summary>
        /// Lets a contact that is identified after the call starts reach the pending entry. A null
        /// new value is ignored, so a known contact is not erased.
        /// </summary>
        private void _currentPhoneCallsHelper_CurrentCallingContactChanged(object sender, PropertyValueChangedEventArgs<CallContact> e)
        {
            if(e.NewValue != null && _currentCall != null)
            {
                _currentCall.Contact = e.NewValue;
            }
        }

        /// <summary>
        /// The call type follows the sequence of states. IncomingCallStart then CallEnded stays
        /// LostCall with no duration set. IncomingCallStart, CallAcepted, CallEnded becomes
        /// IncomingCall with the measured duration. Any exception is swallowed, so the event source
        /// never sees it.
        /// </summary>
        private void CurrentPhoneCallsHelper_CurrentStateChanged(object sender, PropertyValueChangedEventArgs<PhoneStates> e)
        {
            try
            {
                switch (e.NewValue)
                {
                    //Начало входящего звонка
                    case PhoneStates.IncomingCallStart:
                        {
                            _currentCall = new LoggedCall()
                            {
                                Contact = _currentPhoneCallsHelper?.CurrentCallingContact,
                                DateTime = DateTime.Now,
                                CallType = PhoneCallTypes.LostCall
                            };
                        }
                        break;

                    //Начало исходящего звонка
                    case PhoneStates.OutgoingCallStart:
                        {
                            _currentCall = new LoggedCall()
                            {
                                Contact = _currentPhoneCallsHelper?.CurrentCallingContact,
                                DateTime = DateTime.Now,

                                //По дефолту ставим "Исходящий без разговора" 
                                CallType = PhoneCallTypes.UnansweredCall
                            };
                        }
                        break;


                    //Разговор начался
                    case PhoneStates.CallAcepted:
                        {
                            if (_currentCall != null)
                            {
                                // The type is changed only when acceptance directly follows a
                                // start state; acceptance after any other state keeps the default
                                // type.
                                switch (e.OldValue)
                                {
                                    //Если звонок входящий
                                    case PhoneStates.IncomingCallStart:
                                        {
                                            _currentCall.CallType = PhoneCallTypes.IncomingCall;
                                        }
                                        break;

                                    //Если звонок исходящий
                                    case PhoneStates.OutgoingCallStart:
                                        {
                                            _currentCall.CallType = PhoneCallTypes.OutgoingCall;
                                        }
                                        break;
                                }
                            }
                        }
                        break;

                    //Разговор закончен
                    case PhoneStates.CallEnded:
                        {
                            if (_currentCall != null)
                            {
                                //Установить продолжительность звонка
                                switch (e.OldValue)
                                {
                                    // Duration is copied only when the call ends straight from the
                                    // accepted state; unanswered calls keep the default Duration.
                                    case PhoneStates.CallAcepted:
                                        {
                                            _currentCall.Duration = _currentPhoneCallsHelper.CallTimeDuration;
                                        }
                                        break;
                                }

                                // The entry is appended on every CallEnded while _currentCall is
                                // set.
                                AddLoggedCall(_currentCall);
                            }
                        }
                        break;
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// The folder manager is looked up lazily from DependencyService. If no implementation is
        /// registered, nothing is read and null is returned.
        /// </summary>
        private async Task<IEnumerable<LoggedCall>> GetLoggedCalls()
        {
            IEnumerable<LoggedCall> result = null;

            if (_folderManager == null)
                _folderManager = DependencyService.Get<IFolderManager>();

            if (_folderManager != null)
            {
                object items = await _folderManager.GetFileContent(CallLogsStorageFileFullPath);

                // A null result from the folder manager means there is no file, and null is
                // returned. Malformed JSON also returns null.
                if (items == null)
                    return result;

                try
                {
                    var jsonItems = JsonConvert.DeserializeObject<List<LoggedCall>>(items.ToString());
                    result = jsonItems;
                }
                catch (JsonException)
                {
                    result = null;
                }
            }

            return result;
        }


        /// <summary>
        /// The list is kept sorted newest first and saved in full on every add, so the file always
        /// matches the in-memory list.
        /// </summary>
        public async void AddLoggedCall(LoggedCall call)
        {
            if (LoggedCalls == null)
                LoggedCalls = new List<LoggedCall>();

            LoggedCalls.Add(call);

            // OrderByDescending is a stable sort, so calls with equal timestamps keep their
            // insertion order. Assigning the new list goes through the setter, which also updates
            // ListFromUserSettings.
            LoggedCalls = LoggedCalls.OrderByDescending(element => element.DateTime).ToList();

            // After the sort, index 0 holds the newest call.
            SetAutoConfiguration(0);

            var serializedLoggedCalls = JsonConvert.SerializeObject(LoggedCalls);

            if (_folderManager == null)
                _folderManager = DependencyService.Get<IFolderManager>();


            if (_folderManager == null)
                return;

            // The file is written only when CreateFileAsync returns a non-null result; otherwise
            // the in-memory list is updated but not saved.
            var resultCreate = await _folderManager.CreateFileAsync(CallLogsStorageFileDirectoryPath, CallLogsStorageFileName);


            if (resultCreate != null)
                await _folderManager.WriteIntoFileAsync(CallLogsStorageFileFullPath, serializedLoggedCalls);
        }

        internal override void SelectFromPreview(object item)
        {
            base.SelectFromPreview(item);

            // Items that are not LoggedCall set the selection to null, which still raises the
            // change event if a call was selected before.
            SelectedLoggedCall = (item as LoggedCall);
        }

        private void OnSelectedLoggedCallChanged(LoggedCall oldValue, LoggedCall newValue)
        {
            var args = new PropertyValueChangedEventArgs<LoggedCall>(oldValue, newValue);
            RaiseSelectedLoggedCallChanged(args);
        }
        private void RaiseSelectedLoggedCallChanged(PropertyValueChangedEventArgs<LoggedCall> args)
        {
            SelectedLoggedCallChanged?.Invoke(this, args);
        }

        public override void Dispose()
        {
            base.Dispose();

            // The folder manager is cleared, so any later use looks it up again.
            _folderManager = null;

            //Unsub phone events
            if (_currentPhoneCallsHelper != null)
            {
                _currentPhoneCallsHelper.CurrentStateChanged -= CurrentPhoneCallsHelper_CurrentStateChanged;
                _currentPhoneCallsHelper.CurrentCallingContactChanged -= _currentPhoneCallsHelper_CurrentCallingContactChanged;
            }
        }
    }
}
