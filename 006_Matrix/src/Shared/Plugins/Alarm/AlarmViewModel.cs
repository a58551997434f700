/*
 * Edits an AlarmConfiguration for the alarm plugin. Init makes sure a configuration object exists
 * before the base class sets up. SetConfiguration hands the base class a callback that maps the
 * work item's ActionType text to an alarm type. For a custom alarm, the callback also uploads a
 * file into the current structure set's Media folder and records its path relative to the app
 * folder, the path that AlarmPlugin later plays.
 */
using Autofac;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Matrix.Shared.Plugins.Alarm
{
    /// <summary>
    /// Class to manage Alarm plugin view model
    /// </summary>
    public class AlarmViewModel : VMPluginConfiguration<AlarmConfiguration>
    {
        /// <summary>
        /// Instantiate ViewModel
        /// </summary>
        /// <param name="navigationService"></param>
        /// <param name="configurationService"></param>
        public AlarmViewModel(INavigationService navigationService, IConfigurationService configurationService) : base(navigationService, configurationService)
        {
        }

        /// <summary>
        /// Initialize method
        /// </summary>
        public override void Init()
        {
            // An existing value is kept, so reopening the editor keeps earlier choices.
            if (CurrentValue == null)
                CurrentValue = new AlarmConfiguration();
            // Runs after CurrentValue is set, so the base class never sees null.
            base.Init();
        }

        /// <summary>
        /// Set configuration
        /// </summary>
        /// <param name="executionPluginEntity"></param>
        /// <param name="workItemData"></param>
        /// <param name="callingEntity"></param>
        /// <param name="action"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        public override Task<Models.Configuration> SetConfiguration(Models.ExecutionPlugin executionPluginEntity, Utility.PluginWorkItem workItemData, object callingEntity, Func<Task> action = null, Models.Configuration config = null)
        {
            // The callback given here takes the place of any action argument from the caller;
            // config is still passed through.
            return base.SetConfiguration(executionPluginEntity, workItemData, callingEntity, async () =>
            {
                // Matching is exact and case-sensitive against these texts.
                switch (workItemData.ActionType)
                {
                    case "PersonalizedAlarm":
                        //load media folder
                        CurrentValue.SelectedAlarmType = AlarmConfiguration.AlarmType.PersonalizedAlarm;

                        ICurrentStateService currentstateService = App.Container.Resolve<ICurrentStateService>();
                        // The absolute upload target, e.g. Folder "C:\App" with DBName "Site1"
                        // gives "C:\App\Site1\Media".
                        string _MediaFolder = System.IO.Path.Combine(AppViewModel.Folder, currentstateService.CurrentStructureSet.DBName, "Media");
                        // The UploadFile command receives the target folder and returns the stored
                        // file's name.
                        var _fileName = await ExtensionCommand.CallAsync<string>(Commands.UploadFile, _MediaFolder);
                        // AppViewModel.Folder is left off, so the saved path is relative, e.g.
                        // "Site1\Media\siren.mp3".
                        CurrentValue.PersonalizedAlarmPath = System.IO.Path.Combine(currentstateService.CurrentStructureSet.DBName, "Media", _fileName.ToString());
                        break;
                    case "Beep":
                        CurrentValue.SelectedAlarmType = AlarmConfiguration.AlarmType.Beep;
                        break;
                    case "Bell":
                        CurrentValue.SelectedAlarmType = AlarmConfiguration.AlarmType.Bell;
                        break;
                    case "Clap":
                        CurrentValue.SelectedAlarmType = AlarmConfiguration.AlarmType.Clap;
                        break;
                    case "Ring":
                        CurrentValue.SelectedAlarmType = AlarmConfiguration.AlarmType.Ring;
                        break;
                    // Any unknown action type falls back to Beep.
                    default:
                        CurrentValue.SelectedAlarmType = AlarmConfiguration.AlarmType.Beep;
                        break;
                }
            }, config);
        }
    }
}
