/*
 * Carries out PC control actions for a cell. Execute checks that the parameter suits a
 * PcControlConfiguration and, if a current configuration exists, hands it to RunConfig. RunConfig
 * reads the action from PluginWorkItemData.ActionValue and routes it to one target: the
 * calibration starter resolved from the container, the player service or view model, a
 * Xamarin.Forms message, or the ConsoleLinker singleton. ConsoleLinker handles the eye-tracker
 * click, brightness, volume, power, window and launch commands. A missing configuration, a missing
 * work item or an ActionValue that matches no case produces no action.
 */
using Autofac;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Matrix.Shared.Interfaces;

namespace Matrix.Shared.Plugins.PcControl
{
    /// <summary>
    /// Names the configuration class by its full type name as a string, which the compiler does not
    /// check against the actual class.
    /// </summary>
    [IstanceType(PluginIstanceType.Multiple, "Matrix.Shared.Plugins.PcControl.PcControlConfiguration")]
    public class PcControlPlugin : PluginBase
    {
        INavigationService navigationService;

        public override void Init()
        {
            base.Init();
            navigationService = App.Container.Resolve<INavigationService>();
        }

        /// <summary>
        /// Exceptions thrown by the check or by RunConfig are caught here and not passed on, so the
        /// returned task completes normally.
        /// </summary>
        public override async Task Execute(object parameter)
        {
            try
            {
                // RunConfig runs only when CanRunConfig accepts the parameter for the
                // PcControlConfiguration name and a current configuration has been set; otherwise
                // Execute does nothing.
                if (CanRunConfig(parameter, nameof(PcControlConfiguration)) && CurrentConfiguration != null)
                    await RunConfig(CurrentConfiguration);
            }
            catch (Exception)
            {
            }
        }

        public override async Task RunConfig(object conf)
        {
            // A conf that is null, is not a PcControlConfiguration, or has no work item data ends
            // the method before any action runs.
            PcControlConfiguration configuration = conf as PcControlConfiguration;
            if (configuration == null) return;
            if (configuration.PluginWorkItemData == null) return;

            // The cases match exact, case-sensitive strings; an ActionValue that matches none of
            // them falls out of the switch with no effect.
            switch (configuration.PluginWorkItemData.ActionValue)
            {
                    case "ET_StartCalibration":
                    {
                        // The flag is raised before the calibration start is awaited, so it is
                        // already true while that call runs.
                        AppViewModel.App.IsEyeTrackerCalibrationStarted = true;
                        await App.Container.Resolve<ICalibrationStarter>().StartCalibrationAsync(false);
                        break;
                    }
                    case "DeviceControl_SimulateClick":
                    {
                        AppViewModel.App.PlayerService.ManageClickSimulation(configuration.SelectedClickType, configuration.SelectedClickExecutionMode);
                        break;
                    }
                    case "ET_Click":
                    {
                        // The four eye-tracker click cases differ only in the command name they
                        // send, and each passes false as the second argument.
                        ConsoleLinker.Instance.SetEyeTrackerPluginCellSelectedCommand("leftClick", false);
                        break;
                    }
                    case "ET_DoubleClick":
                    {
                        ConsoleLinker.Instance.SetEyeTrackerPluginCellSelectedCommand("doubleClick", false);
                        break;
                    }
                    case "ET_RightClick":
                    {
                        ConsoleLinker.Instance.SetEyeTrackerPluginCellSelectedCommand("rightClick", false);
                        break;
                    }
                    case "ET_LeftLongClick":
                    {
                        ConsoleLinker.Instance.SetEyeTrackerPluginCellSelectedCommand("leftLongClick", false);
                        break;
                    }                   
                    case "ET_AllowAccessToSpecialIControls":
                    {
                        // Without a player view model there is nothing to change, so the method
                        // returns.
                        if (AppViewModel.App.PlayerVM == null) return;

                        AppViewModel.App.PlayerVM.SetSpecialIControlsInputTransparent();
                        break;
                    }
                    case "DeviceControl_ChangeDMonitorMode":
                    {
                        MessagingCenter.Send(this, "DeviceControl_ChangeDMonitorMode");
                        break;
                    }
                    case "B_IncreaseBrightness":
                    {
                        // Brightness moves by a fixed step of 10 in either direction.
                        await ConsoleLinker.Instance.ChangeBrightness("increaseValue", 10);
                        break;
                    }
                    case "B_DecreaseBrightness":
                    {
                        await ConsoleLinker.Instance.ChangeBrightness("decreaseValue", 10);
                        break;
                    }
                    case "DPO_ShutDown":
                    {
                        ConsoleLinker.Instance.DevicePowerOption("shutdown");
                        break;
                    }
                    case "DPO_Restart":
                    {
                        ConsoleLinker.Instance.DevicePowerOption("restart");
                        break;
                    }
                    case "AWM_MaximizeForegroundApp":
                    {
                        ConsoleLinker.Instance.MaximizeForegroundApp();
                        break;
                    }
                    case "AWM_AdaptForegroundApp":
                    {
                        ConsoleLinker.Instance.AdaptSize();
                        break;
                    }
                    case "AWM_RunFile":
                    {
                        if(configuration.Param == null)
                        {
                            // A null Param is replaced with an empty string, so RunFile always
                            // gets a non-null argument string. The path comes from
                            // PersonalizedFilePath, which the configuration view model fills from
                            // a file picker.
                            ConsoleLinker.Instance.RunFile(configuration.PersonalizedFilePath, "");
                        }
                        else
                            ConsoleLinker.Instance.RunFile(configuration.PersonalizedFilePath, configuration.Param);
                        break;
                    }
                    case "AWM_RunBrowser":
                    {
                        ConsoleLinker.Instance.RunBrowserAsync(configuration.Param);                        
                        break;
                    }
                    case "V_IncreaseVolume":
                    {
                        // Volume changes use the same step of 10 as brightness, and mute passes 0
                        // as the amount.
                        await ConsoleLinker.Instance.ChangeVolume("increaseValue", 10);
                        break;
                    }
                    case "V_DecreaseVolume":
                    {
                        await ConsoleLinker.Instance.ChangeVolume("decreaseValue", 10);
                        break;
                    }
                    case "V_MuteVolume":
                    {
                        await ConsoleLinker.Instance.ChangeVolume("muteValue", 0);
                        break;
                    }
            }
        }
    }
}
