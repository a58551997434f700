/*
 * Keeps the phone number and contact name shown by the numeric keypad, and edits the number from
 * keypad messages sent by plugins. Init attaches the view model to the PhoneCallsHelper stored on
 * the player service, creating that helper on first use, and copies any contact already selected.
 * It then subscribes to fifteen message keys and to the helper's contact-change event. Every
 * change of the number is written back to the helper as the number to call. Dispose removes the
 * same subscriptions and handler.
 */
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility.Events;
using Matrix.Shared.Utility.Phone;
using Matrix.Shared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Matrix.View.Controls.IControls.Phone.Calls.NumericKeypad
{
    public class NumericKeypadViewModel : VMPluginContent<NumericKeypadConfiguration>
    {
        #region Properties...

        /// <summary>
        /// Once Init has run, this is the same instance as the player service's
        /// CurrentPhoneCallsHelper. It is null before that.
        /// </summary>
        public PhoneCallsHelper CurrentIControlHelper { get; set; }

        private string _currentPhoneNumber = string.Empty;
        /// <summary>
        /// The current phone number.
        /// </summary>
        public string CurrentPhoneNumber
        {
            get
            {
                return _currentPhoneNumber;
            }
            set
            {
                var _oldValue = _currentPhoneNumber;
                if (_currentPhoneNumber == value)
                    return;

                _currentPhoneNumber = value;

                OnPropertyChanged(_oldValue, "CurrentPhoneNumber");

                // The helper is dereferenced here, so the number must not be set before Init
                // assigns CurrentIControlHelper. An unchanged value returns early and is not
                // written to the helper.
                CurrentIControlHelper.CurrentPhoneNumberToCall = value;
            }
        }

        private string _currentCallContactName = string.Empty;
        /// <summary>
        /// The current call contact name.
        /// </summary>
        public string CurrentCallContactName
        {
            get
            {
                return _currentCallContactName;
            }
            set
            {
                var _oldValue = _currentCallContactName;
                if (_currentCallContactName == value)
                    return;
                _currentCallContactName = value;
                OnPropertyChanged(_oldValue, "CurrentCallContactName");
            }
        }
        #endregion Properties...

        #region Constructors...

        /// <summary>
        /// Passes a query that rejects every Content item and sets NoSetCurrent.
        /// </summary>
        public NumericKeypadViewModel() : base(x => false, NoSetCurrent: true)
        {
        }

        public NumericKeypadViewModel(Expression<System.Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false)
            : base(query, Includes, NoSetCurrent)
        {
        }

        /// <summary>
        /// Reuses the query, includes and NoSetCurrent flag of an existing view model.
        /// </summary>
        public NumericKeypadViewModel(ViewModelBase<Content> ViewModel)
    : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {
        }
        #endregion Constructors...

        #region Methods...
        public override void Init()
        {
            // Creates the helper only when the player service has none, so later keypads reuse the
            // same helper and its selected contact.
            if (AppViewModel.App.PlayerService.CurrentPhoneCallsHelper == null)
                AppViewModel.App.PlayerService.CurrentPhoneCallsHelper = new PhoneCallsHelper();

            CurrentIControlHelper = AppViewModel.App.PlayerService.CurrentPhoneCallsHelper;
            // Seeds number and name from a contact selected before this view model was
            // initialised. The number setter also writes the number to the helper.
            if (CurrentIControlHelper.SelectedCallContact != null)
            {
                CurrentPhoneNumber = CurrentIControlHelper.SelectedCallContact.Number;
                CurrentCallContactName = CurrentIControlHelper.SelectedCallContact.Name;
            }

            base.Init();

            // Subscriptions start only after base.Init, and Dispose removes each of them by the
            // same key.
            SubscribeToMessaging();

            CurrentIControlHelper.SelectedCallContactChanged += CurrentIControlHelper_SelectedCallContactChanged;
        }

        /// <summary>
        /// Subscribe to keypad messages from plugins...
        /// </summary>
        protected void SubscribeToMessaging()
        {
            // Numbers...
            MessagingCenter.Subscribe<PluginBase, string>(this, "DM_0", (s, m) =>
            {
                // Each handler ignores the sender and the string payload. Only the message key
                // decides the character appended, for example DM_7 appends 7.
                WriteLetterOnPhoneNumber("0");
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "DM_1", (s, m) =>
            {
                WriteLetterOnPhoneNumber("1");
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "DM_2", (s, m) =>
            {
                WriteLetterOnPhoneNumber("2");
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "DM_3", (s, m) =>
            {
                WriteLetterOnPhoneNumber("3");
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "DM_4", (s, m) =>
            {
                WriteLetterOnPhoneNumber("4");
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "DM_5", (s, m) =>
            {
                WriteLetterOnPhoneNumber("5");
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "DM_6", (s, m) =>
            {
                WriteLetterOnPhoneNumber("6");
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "DM_7", (s, m) =>
            {
                WriteLetterOnPhoneNumber("7");
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "DM_8", (s, m) =>
            {
                WriteLetterOnPhoneNumber("8");
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "DM_9", (s, m) =>
            {
                WriteLetterOnPhoneNumber("9");
            });

            // *, +, #
            MessagingCenter.Subscribe<PluginBase, string>(this, "DM_+", (s, m) =>
            {
                WriteLetterOnPhoneNumber("+");
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "DM_*", (s, m) =>
            {
                WriteLetterOnPhoneNumber("*");
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "DM_#", (s, m) =>
            {
                WriteLetterOnPhoneNumber("#");
            });

            // Delete digit...
            MessagingCenter.Subscribe<PluginBase, string>(this, "DM_DeleteDigit", (s, m) =>
            {
                // DM_DeleteDigit removes one trailing character, while DM_DeleteAll empties the
                // whole number.
                DeleteLastDigitOnPhoneNumber();
            });

            // Delete all digits...
            MessagingCenter.Subscribe<PluginBase, string>(this, "DM_DeleteAll", (s, m) =>
            {
                DeleteAllDigitsOnPhoneNumber();
            });
        }

        /// <summary>
        /// UnSubscribeFromMessaging...
        /// </summary>
        protected void UnsubscribeFromMessaging()
        {
            // Numbers..
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DM_0");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DM_1");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DM_2");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DM_3");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DM_4");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DM_5");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DM_6");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DM_7");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DM_8");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DM_9");
            // *, +, #
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DM_+");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DM_*");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DM_#");

            // Delete digit...
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DM_DeleteDigit");
            // Delete all digits...
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DM_DeleteAll");
        }

        /// <summary>
        /// Mirrors the helper's selection. A new contact replaces both number and name, while
        /// clearing the selection sets both to null rather than empty; the edit methods below cope
        /// with a null number.
        /// </summary>
        private void CurrentIControlHelper_SelectedCallContactChanged(object sender, PropertyValueChangedEventArgs<CallContact> e)
        {
            if (e.NewValue != null)
            {
                CurrentPhoneNumber = e.NewValue.Number;
                CurrentCallContactName = e.NewValue.Name;
            }
            else
            {
                CurrentPhoneNumber = null;
                CurrentCallContactName = null;
            }
        }

        void GetPhoneBook()
        {
        }

        private void WriteLetterOnPhoneNumber(string character)
        {
            // A null number, as left by a cleared contact, is first made empty so that appending
            // works: null then 5 gives "5", and "12" then # gives "12#". Both steps go through the
            // setter, so each intermediate value also reaches the helper.
            if (CurrentPhoneNumber == null)
            {
                CurrentPhoneNumber = string.Empty;
            }

            CurrentPhoneNumber += character;
        }

        private void DeleteLastDigitOnPhoneNumber()
        {
            try
            {
                // Trace: "123" becomes Remove(2), giving "12". An empty number makes Remove(-1)
                // throw ArgumentOutOfRangeException, and a null number throws
                // NullReferenceException. Both are swallowed below, leaving the number unchanged.
                CurrentPhoneNumber = CurrentPhoneNumber.Remove(CurrentPhoneNumber.Length - 1);
            }
            catch (Exception)
            {
            }
        }

        private void DeleteAllDigitsOnPhoneNumber()
        {
            // Sets empty rather than null, and through the setter this also clears the helper's
            // number to call.
            CurrentPhoneNumber = "";
        }

        public override void Dispose()
        {
            base.Dispose();
            // Unsubscribing all fifteen keys and detaching the handler stops messages and contact
            // changes from reaching a disposed view model. The null check covers Dispose called
            // before Init.
            UnsubscribeFromMessaging();
            if (CurrentIControlHelper != null)
                CurrentIControlHelper.SelectedCallContactChanged -= CurrentIControlHelper_SelectedCallContactChanged;
        }
        #endregion Methods...
    }

    /// <summary>
    /// Adds no settings of its own beyond ConfigBase. It is the configuration type named by the
    /// control's editor attribute and by the view model's generic base.
    /// </summary>
    public class NumericKeypadConfiguration : ConfigBase
    {
        #region Constructors...
        public NumericKeypadConfiguration() : base()
        {
        }
        #endregion Constructors...
    }
}
