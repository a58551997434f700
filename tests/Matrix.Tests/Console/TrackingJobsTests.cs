/*
 * Runs three tracking jobs through the app with the external tracker. The first is a
 * dwell-and-sensor click on each of three computer-control cells. The second is a dwell that runs
 * a cell only when the gaze stays through the mark's animation. The third is a second start of
 * tracking whose new settings must reach the mouse program's ini file. Each test changes shared
 * user settings and console state and resets them in finally, so later tests in the process start
 * with no tracker and touch-and-mouse interaction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Matrix.DataAccess;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins.MatrixSettings;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Matrix.Tests.Plugins;
using Matrix.View.Controls;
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

        /// <summary>
        /// Resolved on every read, so it refers to the current user's settings even after another
        /// user signs in.
        /// </summary>
        static OcularParameters Ocular => App.Container.Resolve<ICurrentStateService>().CurrentUserSettings.OcularParameters;

        [Fact]
        public async Task DwellClickCells_OnAComputerControlGrid_EachClickAtTheStillPointerComesBack()
        {
            // Counts ClickSimulationEnded events; each cell's check compares against the count
            // taken just before its gaze.
            int clicks = 0;
            EventHandler ended = (sender, e) => clicks++;
            ConsoleLinker.Instance.ClickSimulationEnded += ended;
            // The user's gaze moves the pointer, a sensor selects the cell; the console clicks after half a second where
            // the pointer stays, below the grid at the top of the screen.
            await using var job = await PluginJob.Choosing("EyeTracker", "ET_Click", "Add", settings =>
            {
                settings.OcularParameters.SelectedEyeTracker = EyeTrackers.ExternalTracker;
                settings.OcularParameters.PcControlAutoclickDurationSeconds = 0.5f;
                settings.OcularParameters.TrackingClick = OcularSelection.Sensor;
                settings.GridInteractionType = GridInteractionType.Tracker;
            });
            try
            {
                // Keeps each plugin's cell and container so the player loop can find the cell's
                // shape and check that the cell ran.
                var cells = new List<(string Plugin, Cell Cell, CellContainer Container)> { ("ET_Click", job.Cell, job.Container) };
                foreach (var plugin in new[] { "ET_RightClick", "ET_DoubleClick" })
                {
                    // A cell beside the last, its plugin chosen on the plugin page.
                    await PluginJob.Until(() => job.Created.Count == cells.Count);
                    job.Press("Close");
                    job.Cell = await job.AddCell("Matrix.View.Controls.IControls.TextImage.TextImage", new TextImageConf { ContentText = plugin });
                    // The container is read back from the repository and given a cell list holding
                    // only the new cell.
                    job.Container = await App.Container.Resolve<IGenericRepository<CellContainer>>().GetByIdAsync(job.Cell.CellContainer_ID);
                    job.Container.Cells = new TableSource<Cell> { job.Cell };
                    await job.OpenPluginPage();
                    await job.Choose("EyeTracker", plugin);
                    job.Press("Add");
                    cells.Add((plugin, job.Cell, job.Container));
                }
                await PluginJob.Until(() => job.Created.Count == cells.Count);
                // A computer-control grid at the top centre. The grid is stored before the player
                // opens, and the tracker must be active first.
                job.Grid.GridType = GridType.ComputerControl;
                job.Grid.GridPosition = GridPosition.TopCenter;
                await App.Container.Resolve<IGenericRepository<Grid>>().UpdateAsync(job.Grid.ID, job.Grid);
                Assert.True(await PluginJob.Until(() => ConsoleLinker.Instance.EyeTrackerActivated));
                await job.OpenPlayer();

                var player = (PlayerViewModel)job.Player.BindingContext;
                var state = App.Container.Resolve<ICurrentStateService>();
                foreach (var (plugin, cell, container) in cells)
                {
                    // The gaze rests on the cell until the player marks it, then the sensor is pressed and released.
                    var shape = PluginJob.Tree(job.Player).OfType<ShapeContainer>().Single(s => (s.BindingContext as CellContainer)?.ID == container.ID);
                    var before = clicks;
                    shape.OnPointerEntered();
                    Assert.True(await PluginJob.Until(() => (player.PreselectedItem as CellContainer)?.ID == container.ID));
                    shape.OnPointerPressed();
                    shape.OnPointerReleased();

                    Assert.True(await PluginJob.Until(() => clicks > before, 15), plugin + " brought no click back");
                    Assert.Equal(cell.ID, state.CurrentCell?.ID);
                }
            }
            finally
            {
                // The handler is removed and the settings are set back to fixed values, not to
                // those read before the test, whether the test passed or failed.
                ConsoleLinker.Instance.ClickSimulationEnded -= ended;
                App.Container.Resolve<ICurrentStateService>().CurrentUserSettings.GridInteractionType = GridInteractionType.TouchAndMouse;
                Ocular.TrackingClick = OcularSelection.Autoclick;
                Ocular.PcControlAutoclickDurationSeconds = 2.5f;
                Ocular.SelectedEyeTracker = EyeTrackers.None;
            }
        }

        [Fact]
        public async Task DwellOnACell_InTrackerInteraction_RunsTheCellWithNoPress_LeavingBeforeItsAnimationEndsRunsNothing()
        {
            // A fresh user with its own folders, so the settings saved below belong to it alone.
            var user = await App.Container.Resolve<IGenericRepository<User>>().InsertAsync(new User { ID = Guid.NewGuid().ToString(), Name = "Dwell" });
            await PluginJob.MakeFolders(user);
            try
            {
                // Tracker interaction with the external tracker, chosen and activated on the settings page's Accessibility tab; the page
                // closed (saved).
                var (page, _) = await SettingsTests.SignedIn(user);
                var settings = await SettingsTests.OpenSettingsFromTheCard(page, user);
                var accessibility = SettingsTests.Tab(settings, "Accessibility");
                await MatrixHost.Program.OnMainThread(() =>
                {
                    SettingsTests.Named<Xamarin.Forms.Picker>(accessibility, "GridInteractionTypePicker").SelectedItem = GridInteractionType.Tracker;
                    SettingsTests.Named<Xamarin.Forms.Picker>(accessibility, "EyeTrackerPicker").SelectedItem = EyeTrackers.ExternalTracker;
                    // Pressing the device-key button activates the chosen tracker; the test waits
                    // for that before closing.
                    SettingsTests.Press(SettingsTests.Named<ReactiveLayout>(accessibility, "CheckEyeTrackerDeviceKeyButton"));
                });
                Assert.True(await PluginJob.Until(() => ConsoleLinker.Instance.EyeTrackerActivated));
                await MatrixHost.Program.OnMainThread(() => SettingsTests.Press(SettingsTests.Named<ReactiveLayout>(settings, "ClosePopupReactiveLayout")));
                // The settings popup is gone once no page is on top.
                Assert.True(await PluginJob.Until(() => PluginJob.Top == null));

                // A cell whose plugin sets the autoclick time: half a second, chosen in its editor's stepper and saved.
                await using var job = await PluginJob.Choosing("MatrixSettings", "MatrixSettings_SetAutoclickSpeed", "Configure", user: user);
                var editor = PluginJob.Top;
                var times = PluginJob.Tree(editor).OfType<NumbersPicker>().Single();
                // Items are compared rounded to one decimal, so a float slightly off 0.5 still
                // matches; First throws if none does.
                await MatrixHost.Program.OnMainThread(() => times.SelectedItem = times.ItemsSource.Cast<float>().First(t => Math.Round(t, 1) == 0.5));
                await MatrixHost.Program.OnMainThread(() => PluginJob.Tap(PluginJob.EditorButton(editor, "SetAutoclickSpeedCommand")));
                // The saved configuration is checked to two decimal places.
                Assert.Equal(0.5f, (await job.Configured<MatrixSettingsConfiguration>()).SelectedAutoclickSpeed, 2);
                await job.OpenPlayer();

                var player = (PlayerViewModel)job.Player.BindingContext;
                var state = App.Container.Resolve<ICurrentStateService>();
                var shape = PluginJob.Tree(job.Player).OfType<ShapeContainer>().Single(s => (s.BindingContext as CellContainer)?.ID == job.Container.ID);
                // This is the duration before the cell runs; the first pass must leave it
                // unchanged.
                var time = Ocular.AutoclickDurationSeconds;
                // The gaze rests on the cell until the player marks it and leaves it before the mark's animation (the autoclick time)
                // ends: the cell does not run.
                await MatrixHost.Program.OnMainThread(shape.OnPointerEntered);
                Assert.True(await PluginJob.Until(() => (player.PreselectedItem as CellContainer)?.ID == job.Container.ID));
                await MatrixHost.Program.OnMainThread(shape.OnPointerExited);
                // Waits two seconds beyond the full animation, so a run that started late would
                // show in the checks.
                await Task.Delay(TimeSpan.FromSeconds(time + 2));
                Assert.Equal(time, Ocular.AutoclickDurationSeconds);
                Assert.NotEqual(job.Cell.ID, state.CurrentCell?.ID);

                // The gaze rests on it: once the animation ends the cell runs, with no press, and sets the autoclick time.
                await MatrixHost.Program.OnMainThread(shape.OnPointerEntered);
                // Both conditions share one wait: the cell became current, and its plugin set the
                // duration to 0.5 s.
                Assert.True(await PluginJob.Until(() => state.CurrentCell?.ID == job.Cell.ID && Ocular.AutoclickDurationSeconds == 0.5f), "the cell did not run");
                await MatrixHost.Program.OnMainThread(shape.OnPointerExited);
            }
            finally
            {
                // Stops the tracker started through settings and resets the interaction type,
                // tracker and duration to fixed defaults.
                await ConsoleLinker.Instance.StopEyeTracker();
                App.Container.Resolve<ICurrentStateService>().CurrentUserSettings.GridInteractionType = GridInteractionType.TouchAndMouse;
                (Ocular.SelectedEyeTracker, Ocular.AutoclickDurationSeconds) = (EyeTrackers.None, 1.5f);
            }
        }

        [Fact]
        public async Task StartTrackingTwice_WithASettingsChangeBetween_TracksAndKeepsTheSettingsInTheMouseProgramsFile()
        {
            // Counts pupil data events; the handler is added only after the second start, so the
            // count reflects the restarted tracking.
            int pupils = 0;
            Action<ConsoleLinker.PupilsData> seen = data => pupils++;
            var ocular = Ocular;
            // The original smoothness and eye choice are kept so that finally can restore them.
            var (smoothness, eyes) = (ocular.Smoothness, ocular.SelectedTrackingEyes);
            try
            {
                ocular.SelectedEyeTracker = EyeTrackers.ExternalTracker;
                await ConsoleLinker.Instance.StartTracking(AppViewModel.CurrentDpi, ocular);
                ocular.Smoothness = 150;
                ocular.SelectedTrackingEyes = EyesToTracker.OnlyLeftEye;
                // This second start, after the change, is what must rewrite the file read below.
                await ConsoleLinker.Instance.StartTracking(AppViewModel.CurrentDpi, ocular);
                ConsoleLinker.PupilsDataChanged += seen;

                Assert.True(await PluginJob.Until(() => pupils >= 3));
                // The file sits under XDG_CONFIG_HOME in the mouse program's folder; each setting
                // is a key=value line, matched whole.
                var file = Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), "Mill Mouse", "mm.ini");
                // Smoothness 150 is stored as MOVE_SPEED=2, and the eye choice as the enum's
                // integer value.
                Assert.Contains("MOVE_SPEED=2", File.ReadAllLines(file));
                Assert.Contains("EYE_TO_USE=" + (int)EyesToTracker.OnlyLeftEye, File.ReadAllLines(file));
            }
            finally
            {
                // Unsubscribes, stops the tracker, and restores the saved values with the tracker
                // set back to none.
                ConsoleLinker.PupilsDataChanged -= seen;
                await ConsoleLinker.Instance.StopEyeTracker();
                (ocular.Smoothness, ocular.SelectedTrackingEyes, ocular.SelectedEyeTracker) = (smoothness, eyes, EyeTrackers.None);
            }
        }
    }
}
