/*
 * Plays an alarm sound chosen by an AlarmConfiguration. Execute first checks that the parameter
 * may run this configuration and that one is loaded, then hands it to RunConfig. RunConfig turns
 * the alarm type into a sound path and passes it to the platform's IAlarm service, found through
 * DependencyService. The attribute tags the plugin with PluginIstanceType.Multiple and the full
 * name of its configuration type.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Matrix.Shared.Utility;
using Matrix.Shared.Extensions;
using System.Text.Json;

namespace Matrix.Shared.Plugins.Alarm
{
    [IstanceType(PluginIstanceType.Multiple, "Matrix.Shared.Plugins.BaseCommand.AlarmConfiguration")]
    public class AlarmPlugin : PluginBase
    {
        /// <summary>
        /// Plays the configured alarm
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public override async Task Execute(object parameter)
        {
            // Any exception from the check or the run is caught and dropped, so Execute itself
            // never faults.
            try
            {
                // Both checks must pass; a null CurrentConfiguration plays nothing.
                if (this.CanRunConfig(parameter, nameof(AlarmConfiguration)) && CurrentConfiguration != null)
                {
                    // When RunConfig returns null, awaiting it throws, and the catch below absorbs
                    // that.
                    await RunConfig(CurrentConfiguration);
                }
            }
            catch (Exception)
            {
            }
        }

        public override Task RunConfig(object conf)
        {
            try
            {
                // A missing or wrongly typed configuration yields null rather than a Task.
                if (conf == null)
                {
                    return null;
                }

                var conf2 = conf as AlarmConfiguration;
                if (conf2 == null)
                {
                    return null;
                }

                AlarmConfiguration.AlarmType cAlarmType = conf2.SelectedAlarmType;
                string fileSrc = string.Empty;

                // setting alarm type
                switch (cAlarmType)
                {
                    // The custom path is the relative one that AlarmViewModel stores, under the
                    // structure set's Media folder.
                    case AlarmConfiguration.AlarmType.PersonalizedAlarm:
                        fileSrc = conf2.PersonalizedAlarmPath;
                        break;
                    case AlarmConfiguration.AlarmType.Beep:
                        // Built-in sounds are relative paths with backslash separators; resolving
                        // them is left to the IAlarm implementation.
                        fileSrc = @"Alarms\beep.mp3";
                        break;
                    case AlarmConfiguration.AlarmType.Clap:
                        fileSrc = @"Alarms\clap.mp3";
                        break;
                    case AlarmConfiguration.AlarmType.Bell:
                        fileSrc = @"Alarms\bell.mp3";
                        break;
                    case AlarmConfiguration.AlarmType.Ring:
                        fileSrc = @"Alarms\ring.mp3";
                        break;
                    // Unlisted types leave fileSrc empty, so nothing plays.
                    default:
                        break;
                }

                // This also skips a custom alarm whose path is null or empty.
                if(!string.IsNullOrEmpty(fileSrc))
                    DependencyService.Get<IAlarm>().ReproducesAlarm(fileSrc);
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                // Any failure, including from the IAlarm call, is turned into a null result.
                return null;
            }
        }
    }
}
