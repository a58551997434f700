/*
 * Runs keyboard shortcuts stored in a shortcut plugin configuration, and defines a small
 * key-action model. Execute proceeds only when CanRunConfig accepts the parameter and a
 * CurrentConfiguration exists. It then calls RunConfig, which validates the configuration, moves
 * focus and passes the stored ActionValue to ExecuteShortcut. ExecuteShortcut turns text such as
 * {control+c} into separate key names for the platform injector.
 */
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Services;
namespace Matrix.Shared.Plugins.Shortcut
{
    public class SingleKeyAction : INotifyPropertyChanged
    {
        private DKeyAction _Action;
        public DKeyAction Action
        {
            get { return _Action; }
            set
            { 
                if (_Action != value)
                {
                    var oldValue = _Action;
                    _Action = value;
                    OnPropertyChanged(oldValue);
                }
            }
        }

        /// <summary>
        /// Receives the previous value, with the property name filled in by the compiler from the
        /// calling setter.
        /// </summary>
        void OnPropertyChanged(object oldValue, [System.Runtime.CompilerServices.CallerMemberName] String propertyName = null)
        {

        }
        public event PropertyChangedEventHandler PropertyChanged;

        private VirtualKey _Val;
        public VirtualKey Val
        {
            get { return _Val; }
            set
            { 
                if (_Val != value)
                {
                    var oldValue = _Val;
                    _Val = value;
                    OnPropertyChanged(oldValue);
                }
            }
            
        }
    }

    /// <summary>
    /// Only one instance of this plugin is allowed, configured by ShortcutConfiguration.
    /// </summary>
    [IstanceType(PluginIstanceType.Single, "Matrix.Shared.Plugins.Shortcut.ShortcutConfiguration")]
    public class ShortcutPlugin : PluginBase
    {
        public override void Init()
        {
            base.Init();

        }

        public override async Task Execute(object parameter)
        { 
            // Any exception from the check or the run is caught and dropped, so callers of Execute
            // never see a failure.
            try
            {
                if (CanRunConfig(parameter, nameof(ShortcutConfiguration)) && CurrentConfiguration !=null)
                { 
                    await RunConfig(CurrentConfiguration);
                }
            }
            catch (Exception)
            {
            }
        }

        public async Task ExecuteShortcut(string shortcut)
        {
            if (string.IsNullOrEmpty(shortcut))
                return;
            string lshortcut = shortcut;
            // Braces are stripped only when both are present: {control+c} becomes control+c, while
            // control+c passes through unchanged.
            if (lshortcut.StartsWith("{")&& lshortcut.EndsWith("}"))
            {
                lshortcut = lshortcut.Remove(0, 1);
                lshortcut = lshortcut.Remove(lshortcut.Length - 1, 1);
            }
            // Trims, then splits on '+', so control+c yields the two names control and c, which
            // the injector receives as one shortcut.
            var split = lshortcut.Trim().Split('+');
            try
            {
                if (split.Length != 0)
                    await Injector.PlatformBasedInjectShortcutAsync(split.ToArray());
            }
            catch (Exception ex)
            {
                string.Concat("Exception catched on ShortcutPlugin.ExecuteShortcut(...): ", ex.Message);
            }
           
        }
        public override async Task RunConfig(object conf)
        {
            if (conf == null)
                return;
            var currentConfiguration = conf as ShortcutConfiguration;
            if (currentConfiguration == null)
                return;
            // Without work item data there is no stored shortcut, so nothing is focused or
            // injected.
            if (currentConfiguration.PluginWorkItemData == null)
                return;
            // Focus is requested before injecting because synthesized key presses go to whichever
            // window holds focus. Computer control grids focus the main window directly; other
            // grids broadcast a SetFocus message with this plugin as sender.
            if (CurrentStateService.CurrentGrid.GridType == Enums.GridType.ComputerControl)
                await ConsoleLinker.Instance.FocusOnMainWindow();
            else
                MessagingCenter.Send<PluginBase>(this, "SetFocus");

            await ExecuteShortcut(currentConfiguration.PluginWorkItemData?.ActionValue);

        }
    }
}
