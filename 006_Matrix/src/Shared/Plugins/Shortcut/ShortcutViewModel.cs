/*
 * Lets a user define and save the keyboard shortcut of a shortcut plugin configuration. The
 * shortcut text in StringShortcut comes from three sources: a common shortcut pick mapped in
 * OnPropertyChanged, key names captured while listening and joined with '+', or the ActionValue
 * already stored on CurrentValue. AddShortcut saves the text into
 * CurrentValue.PluginWorkItemData.ActionValue through SendConfiguration, which is where
 * ShortcutPlugin reads it. The commands exist only after Init runs, and StartListeningForKeyDown
 * should be paired with StopListeningForKeyDown.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Windows.Input;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Utility;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Matrix.Shared.Services;
using Xamarin.Forms;
using Command = Matrix.Shared.ViewModels.Command;

namespace Matrix.Shared.Plugins.Shortcut
{
    public class ShortcutViewModel : VMPluginConfiguration<ShortcutConfiguration>
    {

        #region CommodShortcuts Selected Command

        private CommonShortcuts _SelectedCommodShortcut;
        /// <summary>
        /// A new pick raises OnPropertyChanged named SelectedCommonShortcut, which the override
        /// below turns into shortcut text.
        /// </summary>
        public CommonShortcuts SelectedCommonShortcut
        {
            get
            {
                return _SelectedCommodShortcut;
            }
            set
            {
                if (_SelectedCommodShortcut != value)
                {
                    var oldValue = _SelectedCommodShortcut;
                    _SelectedCommodShortcut = value;
                    
                    OnPropertyChanged(oldValue);
                }
            }
        }
        #endregion

        /// <summary>
        /// Captured key names in press order; the setter notifies only when a different list
        /// instance is assigned, so Add and Clear raise nothing.
        /// </summary>
        public List<string> Strings
        {
            get { return strings; }
            set 
            {
                if (strings != value)
                {
                    var oldValue = strings;
                    strings = value;
                    OnPropertyChanged(oldValue);
                }
              
            }
           
        }
        private List<string> strings = new List<string>();

        private string _StringShortcut = string.Empty;
        public ShortcutViewModel(INavigationService navigationService, IConfigurationService configurationService) : base(navigationService, configurationService)
        {
        }

        /// <summary>
        /// The assignment runs through the OnPropertyChanged override like any later change.
        /// </summary>
        public ShortcutViewModel(INavigationService navigationService, IConfigurationService configurationService, string actionValue) : base(navigationService, configurationService)
        {
            this.StringShortcut = actionValue;
        }

        public string StringShortcut
        {
            get {return _StringShortcut;}
            set { 
                if (_StringShortcut != value)
                {
                    var oldValue = _StringShortcut;
                    _StringShortcut = value;
                    OnPropertyChanged(oldValue);
                }
            }
        }

        public ICommand AddShortcut { get; set; }
        public ICommand DeleteShortcut { get; set; }
        public ICommand ResetShortcut { get; set; }

        private void ReadConfig()
        {

        }

        public override void Init()
        {
            base.Init();
            // Commands are created here, so they stay null until Init is called.
            AddShortcut = new Command(obj =>
            {
                SendConfiguration();
            });
            // Empties the captured keys and text but not the stored ActionValue, and AddShortcut
            // saves nothing while the text is empty.
            ResetShortcut = new Command(obj =>
            {
                Strings.Clear();
                StringShortcut = string.Empty;
            });
            // Enabled only while an action is selected; CurrentValue_PropertyChanged refreshes
            // this state.
            DeleteShortcut = new Command(obj =>
            {
                this.CurrentValue.ActionList.Remove(this.CurrentValue.SelectedAction);
            },(obj) =>
            {
                return this.CurrentValue.SelectedAction != null? true : false;
            });
        }

        public override void Load(Expression<Func<Configuration, bool>> query)
        {
            base.Load(query);
        }

        /// <summary>
        /// DeleteShortcut's can-execute rule depends on SelectedAction, so it is refreshed after
        /// each change; the null-conditional covers calls before Init.
        /// </summary>
        protected override void CurrentValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.CurrentValue_PropertyChanged(sender, e);
            (DeleteShortcut as Command)?.Refresh();
        }
        /// <summary>
        /// List instance that already carries the item handler, compared by reference so a replaced
        /// list gets its own handler.
        /// </summary>
        private object _subscribedActionList;
        public override void OnItemPropertyChange(Configuration entity, string propertyName)
        {
            // Calls the base handler directly, so this path does not refresh DeleteShortcut.
            base.CurrentValue_PropertyChanged(entity, new PropertyChangedEventArgs(propertyName));
            // Attaches a handler only once per action list.
            if (!ReferenceEquals(_subscribedActionList, CurrentValue.ActionList))
            {
                _subscribedActionList = CurrentValue.ActionList;
                // The handler re-enters this method, where the reference check prevents a second
                // subscription.
                CurrentValue.ActionList.ItemPropertyChanged += (sender, e) => OnItemPropertyChange(this.Current, e);
            }
        }
        /// <summary>
        /// Shortcut text is derived before the base notification for the original property. Setting
        /// StringShortcut re-enters this method, matching neither branch.
        /// </summary>
        public override void OnPropertyChanged(object oldValue, [CallerMemberName]string propertyName = null)
        {
            if (propertyName == "SelectedCommonShortcut")
            {
                switch (SelectedCommonShortcut)
                {
                    // Each common shortcut maps to braced text, e.g. paste gives {control+v};
                    // other values leave StringShortcut unchanged.
                    case CommonShortcuts.copy:
                        this.StringShortcut = "{control+c}";
                        break;
                    case CommonShortcuts.paste:
                        this.StringShortcut = "{control+v}";
                        break;
                    case CommonShortcuts.cut:
                        this.StringShortcut = "{control+x}";
                        break;
                }
            }
            if (propertyName == "CurrentValue")
            {
                // A blank stored value keeps the current text instead of clearing it.
                if (!string.IsNullOrWhiteSpace(CurrentValue?.PluginWorkItemData?.ActionValue))
                {
                    this.StringShortcut = CurrentValue.PluginWorkItemData.ActionValue;
                }
            }
            base.OnPropertyChanged(oldValue, propertyName);
        }
        public override void SendConfiguration()
        {
            // CurrentValue and its PluginWorkItemData must be set, since the text is stored there
            // before the base sends the configuration.
            if (string.IsNullOrEmpty(this.StringShortcut))
                return;
            CurrentValue.PluginWorkItemData.ActionValue = this.StringShortcut;
            base.SendConfiguration();
        }
        /// <summary>
        /// Joins keys with '+': control, shift, s gives control+shift+s without braces, which
        /// ShortcutPlugin also accepts; no keys gives empty text.
        /// </summary>
        void refreshStringShortcut()
        {
            string actionShortcut = "";
            if (Strings?.Count > 0)
            {
                actionShortcut = Strings[0];
                if (Strings.Count > 1)
                {
                    for (var i = 1; i < Strings.Count; i++)
                    {
                        actionShortcut = actionShortcut + "+" + Strings[i];
                    }
                }
            }
            this.StringShortcut = actionShortcut;
        }
        protected void ManageDetectedKeyDown(string key)
        {
            // Blank names are ignored, and keys accumulate until ResetShortcut clears them.
            if (string.IsNullOrWhiteSpace(key))
                return;
            if (this.Strings == null)
                Strings = new List<string>();
            this.Strings.Add(key);
            refreshStringShortcut();
        }
        public void StartListeningForKeyDown()
        {
            // Each key name the listener publishes under KeyboardListener_KeyDownDetected is
            // appended through ManageDetectedKeyDown.
            AppViewModel.App.StartListeningForKeyDown();
            MessagingCenter.Subscribe<IKeyboardListener, string>(this, "KeyboardListener_KeyDownDetected", (sender, args) => ManageDetectedKeyDown(args));
        }

        public void StopListeningForKeyDown()
        {
            // Unsubscribing first means presses published while the listener stops are no longer
            // captured.
            MessagingCenter.Unsubscribe<IKeyboardListener, string>(this, "KeyboardListener_KeyDownDetected");
            AppViewModel.App.StopListeningForKeyDown();
        }
    }
}
