using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Autofac;
using Matrix.DataAccess;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Matrix.Tests.Plugins;
using Xunit;

namespace Matrix.Tests
{
    /// <summary>
    /// Tracking started from the app with the external tracker, on a console of its own (tracking stops the console's tracker
    /// facade, which the calibration tests' console keeps running).
    /// </summary>
    [Collection("Process environment")]
    public class TrackingJobsTests : IClassFixture<AppWithConsole>
    {
        /// <summary>Each job runs in the player.</summary>
        public TrackingJobsTests(AppWithConsole app) { AppViewModel.App.IsPlayer = true; }

        static OcularParameters Ocular => App.Container.Resolve<ICurrentStateService>().CurrentUserSettings.OcularParameters;

        [Fact]
        public async Task DwellClickCells_OnAComputerControlGrid_EachClickAtTheStillPointerComesBack()
        {
            int clicks = 0;
            EventHandler ended = (sender, e) => clicks++;
            ConsoleLinker.Instance.ClickSimulationEnded += ended;
            var jobs = new List<PluginJob>();
            try
            {
                foreach (var plugin in new[] { "ET_Click", "ET_RightClick", "ET_DoubleClick" })
                {
                    // The user's gaze moves the pointer, a sensor selects the cell; the console clicks after half a second
                    // where the pointer stays, below the grid at the top of the screen.
                    var job = await PluginJob.Choosing("EyeTracker", plugin, "Add", settings =>
                    {
                        settings.OcularParameters.SelectedEyeTracker = EyeTrackers.ExternalTracker;
                        settings.OcularParameters.PcControlAutoclickDurationSeconds = 0.5f;
                        settings.OcularParameters.TrackingClick = OcularSelection.Sensor;
                        settings.GridInteractionType = GridInteractionType.Tracker;
                    });
                    // The player is left at the end only (the page under it resizes the app's window as it comes back).
                    jobs.Add(job);
                    job.Grid.GridType = GridType.ComputerControl;
                    job.Grid.GridPosition = GridPosition.TopCenter;
                    await App.Container.Resolve<IGenericRepository<Grid>>().UpdateAsync(job.Grid.ID, job.Grid);
                    Assert.True(await PluginJob.Until(() => ConsoleLinker.Instance.EyeTrackerActivated));
                    var before = clicks;

                    await job.RunInPlayer();

                    Assert.True(await PluginJob.Until(() => clicks > before, 15), plugin + " brought no click back");
                }
            }
            finally
            {
                ConsoleLinker.Instance.ClickSimulationEnded -= ended;
                jobs.Reverse();
                jobs.ForEach(job => job.Dispose());
                App.Container.Resolve<ICurrentStateService>().CurrentUserSettings.GridInteractionType = GridInteractionType.TouchAndMouse;
                Ocular.TrackingClick = OcularSelection.Autoclick;
                Ocular.PcControlAutoclickDurationSeconds = 2.5f;
                Ocular.SelectedEyeTracker = EyeTrackers.None;
            }
        }

        [Fact]
        public async Task StartTrackingTwice_WithASettingsChangeBetween_TracksAndKeepsTheSettingsInTheMouseProgramsFile()
        {
            int pupils = 0;
            Action<ConsoleLinker.PupilsData> seen = data => pupils++;
            var ocular = Ocular;
            var (smoothness, eyes) = (ocular.Smoothness, ocular.SelectedTrackingEyes);
            try
            {
                ocular.SelectedEyeTracker = EyeTrackers.ExternalTracker;
                await ConsoleLinker.Instance.StartTracking(AppViewModel.CurrentDpi, ocular);
                ocular.Smoothness = 150;
                ocular.SelectedTrackingEyes = EyesToTracker.OnlyLeftEye;
                await ConsoleLinker.Instance.StartTracking(AppViewModel.CurrentDpi, ocular);
                ConsoleLinker.PupilsDataChanged += seen;

                Assert.True(await PluginJob.Until(() => pupils >= 3));
                var file = Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), "Mill Mouse", "mm.ini");
                Assert.Contains("MOVE_SPEED=2", File.ReadAllLines(file));
                Assert.Contains("EYE_TO_USE=" + (int)EyesToTracker.OnlyLeftEye, File.ReadAllLines(file));
            }
            finally
            {
                ConsoleLinker.PupilsDataChanged -= seen;
                await ConsoleLinker.Instance.StopEyeTracker();
                (ocular.Smoothness, ocular.SelectedTrackingEyes, ocular.SelectedEyeTracker) = (smoothness, eyes, EyeTrackers.None);
            }
        }
    }
}
