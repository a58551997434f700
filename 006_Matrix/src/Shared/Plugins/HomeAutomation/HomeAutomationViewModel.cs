/*
 * View model for editing a HomeAutomationConfiguration, reached through CurrentValue. Choosing a
 * remote or a button writes the choice straight into CurrentValue, and learning a code goes
 * AcquireIrCode, then ConsoleLinker, then the AcquiredCode setter, which copies the code into the
 * configuration and the selected button. RemoteControlsCollection is rebuilt from the current user
 * settings on every read, matching the home device by the work item's name, and each read can also
 * restore SelectedRemoteCtrl from the saved remote id. Init must run before the commands are used,
 * since it is where they are created.
 */
namespace Matrix.Shared.Plugins.HomeAutomation
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Input;

    using Autofac;

    using Matrix.Shared.Enums;
    using Matrix.Shared.Interfaces;
    using Matrix.Shared.Interfaces.Services;
    using Matrix.Shared.Interfaces.Services.Core;
    using Matrix.Shared.Models;
    using Matrix.Shared.Utility;
    using Matrix.Shared.ViewModels;
    using Matrix.View.Popup;

    using Microsoft.EntityFrameworkCore;

    using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

    /// <summary/>
    public class HomeAutomationViewModel : VMPluginConfiguration<HomeAutomationConfiguration>, IHomeAutomation
    {
        #region fields

        /// <summary/>
        private string _acquiredCode;

        /// <summary/>
        private bool _learning;

        /// <summary/>
        private bool _signalAcquired;

        /// <summary/>
        private bool _signalSent;

        /// <summary/>
        private RemoteControl _remoteCtrl;

        /// <summary/>
        private GenericDeviceItem _selectedRemoteButton;
        /// <summary/>
        public UserSettings UserSettings => App.Container.Resolve<ICurrentStateService>().CurrentUserSettings;
        #endregion

        #region Properties

        /// <summary/>
        public ICommand AcquireIrCodeCommand { get; set; }

        /// <summary/>
        public ICommand RetryCommand { get; set; }

        /// <summary/>
        public EmittersEnum CurrentOutputDevice { get; set; }

        /// <summary/>
        public ICommand TestIrSignalCommand { get; set; }

        /// <summary/>
        public ICommand NavigateToSettingsPopupCommand { get; set; }

        /// <summary/>
        public string DeviceName { get; set; }

        /// <summary/>
        public string DeviceAddress { get; set; }

        /// <summary/>
        public int DevicePort { get; set; }

        /// <summary/>
        public string TransmissionProtocol { get; set; }

        /// <summary/>
        public string AcquiredCode
        {
            get { return _acquiredCode; }
            set
            {
                // Acquiring the same code as last time returns here, so the configuration, the
                // button and SignalAcquired are left untouched on that repeat.
                if (_acquiredCode == value)
                    return;

                var old = _acquiredCode;
                _acquiredCode = value;
                // Each new code is also written into the configuration and marks the signal as
                // acquired, so these three always change together; it is the chosen button's code,
                // which the plugin sends.
                CurrentValue.IrCode = value;
                // With no button selected, only CurrentValue.IrCode and SignalAcquired change, and
                // RunConfig, which reads the button's Code, will have nothing to send.
                if (SelectedRemoteButton != null)
                    SelectedRemoteButton.Code = value;
                // Nothing in this class sets SignalAcquired back to false; once any new code
                // arrives it stays true.
                SignalAcquired = true;
                OnPropertyChanged(old);
            }
        }

        /// <summary/>
        public bool Learning
        {
            get { return _learning; }
            set
            {
                if (_learning == value)
                    return;
                var old = _learning;
                _learning = value;
                OnPropertyChanged(old);
            }
        }

        /// <summary/>
        public bool SignalAcquired
        {
            get { return _signalAcquired; }
            set
            {
                if (_signalAcquired == value)
                    return;
                var old = _signalAcquired;
                _signalAcquired = value;
                OnPropertyChanged(old);
            }
        }

        /// <summary/>
        public bool SignalSent
        {
            get { return _signalSent; }
            set
            {
                if (_signalSent == value)
                    return;
                var old = _signalSent;
                _signalSent = value;
                OnPropertyChanged(old);
            }
        }

        /// <summary/>
        public List<DeviceModel> HomeAutomationBrandModelList { get; set; }

        /// <summary/>
        public RemoteControl SelectedRemoteCtrl
        {
            get { return _remoteCtrl; }
            set
            {
                if (_remoteCtrl == value)
                    return;
                var old = _remoteCtrl;
                _remoteCtrl = value;
                // Clearing the selection writes null into RemoteCtrlId, so GetRemoteControls stops
                // trying to restore a remote.
                CurrentValue.RemoteCtrlId = _remoteCtrl?.Id;

                OnPropertyChanged(old);
            }
        }

        /// <summary/>
        public GenericDeviceItem SelectedRemoteButton
        {
            get { return _selectedRemoteButton; }
            set
            {
                if (_selectedRemoteButton == value)
                    return;

                var old = _selectedRemoteButton;
                _selectedRemoteButton = value;
                // The same object is handed to the configuration, so a later write to
                // SelectedRemoteButton.Code in the AcquiredCode setter also changes the button the
                // configuration holds.
                CurrentValue.SelectedRemoteButton = _selectedRemoteButton;

                OnPropertyChanged(old);
            }
        }

        /// <summary/>
        public ObservableCollection<RemoteControl> RemoteControlsCollection => GetRemoteControls();
        #endregion

        #region methods
        /// <summary/>
        public HomeAutomationViewModel(INavigationService navigationService, IConfigurationService configurationService)
            : base(navigationService, configurationService)
        {
        }

        /// <summary/>
        private void LoadModels()
        {
            HomeAutomationBrandModelList.Clear();
        }

        /// <summary/>
        public override void Init()
        {
            // The ?? keeps commands created by an earlier Init call, whereas the two acquire
            // commands below are replaced on every call.
            TestIrSignalCommand = TestIrSignalCommand ?? new Command(TestIrSignal);
            NavigateToSettingsPopupCommand = NavigateToSettingsPopupCommand ?? new Command(NavigateToSettingsPopup);
            this.AcquireIrCodeCommand = new Command(this.AcquireIrCode);
            // Retry simply runs the same acquisition again as AcquireIrCodeCommand.
            this.RetryCommand = new Command(this.AcquireIrCode);
            this.HomeAutomationBrandModelList = this.HomeAutomationBrandModelList ?? new List<DeviceModel>();

            // Commands and the model list are in place before the base initialization runs.
            base.Init();
        }

        /// <summary/>
        private async void NavigateToSettingsPopup(object obj)
        {
            // The popup on top is closed first, then the settings popup is shown in its place.
            await NavigationService.PopRGPopupAsync();
            await NavigationService.ShowRGPopupAsync<SettingsPopup>(new SettingsPopup());
        }

        /// <summary/>
        private async void TestIrSignal()
        {
            // Nothing is sent when no button is selected or its code is empty or null.
            if (!string.IsNullOrEmpty(this.CurrentValue.SelectedRemoteButton?.Code))
            {
                // The button is read from CurrentValue, which the SelectedRemoteButton setter
                // keeps pointing to the same object; the returned task is not awaited.
                Matrix.Shared.Utility.ConsoleLinker.Instance.TransmitIrCodeAsync(this.CurrentValue.SelectedRemoteButton.Code);
            }
        }

        /// <summary/>
        public void InitDevice(EmittersEnum deviceType)
        {
        }

        /// <summary/>
        public void DisposeDevice(EmittersEnum deviceType)
        {
            // Only the two listed emitters are accepted, and both do nothing; any other value
            // throws ArgumentOutOfRangeException.
            switch (deviceType)
            {
                case EmittersEnum.AmazonFireOs:
                    break;
                case EmittersEnum.GeekLinkGt1:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(deviceType), deviceType, null);
            }
        }

        /// <summary/>
        public bool InitializeClient()
        {
            // Always reports success; no client is set up here.
            return true;
        }

        /// <summary/>
        public void SendIrSignal(string signal, int times, EmittersEnum outputDevice)
        {
            // As in DisposeDevice, the two known emitters are no-ops and every other value throws,
            // whatever signal or repeat count is passed.
            switch (outputDevice)
            {
                case EmittersEnum.AmazonFireOs:
                    break;
                case EmittersEnum.GeekLinkGt1:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(outputDevice), outputDevice, null);
            }
        }

        /// <summary/>
        public ObservableCollection<RemoteControl> GetRemoteControls()
        {
            // Home devices are matched by name ignoring case, so "Living Room" matches "living
            // room"; SingleOrDefault throws if two devices share that name, and the result is null
            // when none matches or the work item has no name.
            var devices = UserSettings.UserHomeDevices.SingleOrDefault(hd => hd.Name.Equals(CurrentValue?.PluginWorkItemData?.Name, StringComparison.InvariantCultureIgnoreCase))?.DeviceRemotesList;

            // Without a saved remote id, or without matching devices, the list, possibly null, is
            // returned with no selection changed.
            if (string.IsNullOrEmpty(this.CurrentValue.RemoteCtrlId) || devices == null)
                return devices;

            // A side effect of reading the list: if no remote has the saved id and none was
            // selected, the setter returns early and the id stays; if one was selected, the
            // selection and RemoteCtrlId are both cleared.
            this.SelectedRemoteCtrl = devices.FirstOrDefault(rc => rc.Id == this.CurrentValue.RemoteCtrlId);
            
            return devices;
        }

        /// <summary>
        /// Learns the code the infrared receiver hears, through the console, as the settings page does.
        /// </summary>
        public async void AcquireIrCode()
        {
            // Learning stays true for as long as the console waits for a signal.
            Learning = true;
            // The result goes through the AcquiredCode setter, so the configuration and button are
            // updated before Learning is cleared.
            AcquiredCode = await ConsoleLinker.Instance.AcquireIrCodeAsync();
            Learning = false;
        }
        #endregion
    }
}
