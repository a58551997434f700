/*
 * Runs the matrix-settings actions in the player, choosing the action by the configured work
 * item's ActionValue. The actions change the saved autoclick duration, switch selection pause, run
 * a timed wait that can brighten the calling cell, ask for the toolbar, and toggle an in-player
 * editor mode for cell folders. Execute only checks that it may run, then hands the current
 * configuration to RunConfig. The timed wait and the editor-mode toggle report per-cell brightness
 * and input transparency through the static UICellInfoChanging handler. The editor mode keeps its
 * jump view model, plugin service and unit of work in static fields shared by all instances, and
 * part of its work runs on background tasks that RunConfig does not await.
 */
using Autofac;
using Matrix.DataAccess;
using Matrix.DataAccess.UnitOfWork;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Matrix.Shared.Plugins.Jump;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Utility;
using Cell = Matrix.Shared.Models.Cell;

namespace Matrix.Shared.Plugins.MatrixSettings
{
    [IstanceType(PluginIstanceType.Multiple, "Matrix.Shared.Plugins.MatrixSettings.MatrixSettingsConfiguration")]
    public class MatrixSettingsPlugin : PluginBase
    {
        /// <summary>
        /// Pairs the on/off state of the in-player editor with the cell whose plugin turned it on.
        /// </summary>
        public class EditorPluginMode
        {
            public bool IsEditorInPlayer;
            public Cell CellWithEditorPlugin;

            public EditorPluginMode(bool isEditorInPlayer, Cell cellWithEditorPlugin)
            {
                IsEditorInPlayer = isEditorInPlayer;
                CellWithEditorPlugin = cellWithEditorPlugin;
            }

            /// <summary>
            /// Flips the flag in place and returns the new value.
            /// </summary>
            public bool InvertIsEditorInPlayer()
            {
                IsEditorInPlayer = !IsEditorInPlayer;
                return IsEditorInPlayer;
            }
        }
        /// <summary>
        /// Cell-change notifications are raised with this plugin as sender and an object[] payload
        /// of { cell ID, brightness as double, inputTransparent as bool }. The handler is public
        /// and static, so one assignment serves every instance.
        /// </summary>
        public static EventHandler<object> UICellInfoChanging;

        /// <summary>
        /// These three are static and shared by all instances. jumpVM and executionPluginService
        /// are created on first use when editor mode turns on. unitOfWork is resolved again each
        /// time editor mode turns off.
        /// </summary>
        private static JumpPluginConfigurationViewModel jumpVM;
        private static IExecutionPluginService executionPluginService;
        private static IUnitOfWork unitOfWork;

        public MatrixSettingsPlugin() : base() { }


        public async override Task Execute(object parameter)
        {
            if (!CanRunConfig(parameter, nameof(MatrixSettingsConfiguration)) || CurrentConfiguration == null)
                return;
            await RunConfig(CurrentConfiguration);
        }


        /// <summary>
        /// Returns without effect unless conf is a MatrixSettingsConfiguration with work item data
        /// and the app is running as player with a PlayerVM. ActionValue is matched against enum
        /// member names, so an unmatched value does nothing.
        /// </summary>
        public async override Task RunConfig(object conf)
        {
            MatrixSettingsConfiguration sConf = conf as MatrixSettingsConfiguration;

            if (sConf == null)
                return;

            if (sConf.PluginWorkItemData == null)
                return;

            string actionValue = sConf.PluginWorkItemData.ActionValue;

            var playerVM = AppViewModel.App.PlayerVM;
            if (playerVM == null || !AppViewModel.App.IsPlayer) return;

            switch (actionValue)
            {
                case nameof(MatrixSettingsEnum.MatrixSettings_IncreaseAutoclickSpeed):
                    {
                        if (CurrentStateService.CurrentUserSettings.OcularParameters != null)
                        {
                            // Increasing speed shortens the duration by 0.2 s, with a floor of 0.1
                            // s. For example, 0.25 becomes 0.05, which is clamped to 0.1.
                            float newDuration = CurrentStateService.CurrentUserSettings.OcularParameters.AutoclickDurationSeconds - 200f / 1000.0f;
                            if (newDuration < 0.1f)
                                newDuration = 0.1f;
                            CurrentStateService.CurrentUserSettings.OcularParameters.AutoclickDurationSeconds = newDuration;
                            // The whole settings object is serialized and handed to the state
                            // service, then the current user record is written through the
                            // repository.
                            string settingsString = JsonConvert.SerializeObject(CurrentStateService.CurrentUserSettings);
                            CurrentStateService.SetCurrentUserSettings(settingsString);
                            await App.Container.Resolve<IGenericRepository<User>>().UpdateAsync(CurrentStateService.CurrentUser.ID, CurrentStateService.CurrentUser);
                        }
                        break;
                    }

                case nameof(MatrixSettingsEnum.MatrixSettings_DecreaseAutoclickSpeed):
                    {
                        if (CurrentStateService.CurrentUserSettings.OcularParameters != null)
                        {
                            // Decreasing speed lengthens the duration by 0.2 s, with a ceiling of
                            // 10 s. For example, 9.9 becomes 10.1, which is clamped to 10.
                            float newDuration = CurrentStateService.CurrentUserSettings.OcularParameters.AutoclickDurationSeconds + 200f / 1000.0f;
                            if (newDuration > 10f)
                                newDuration = 10f;
                            CurrentStateService.CurrentUserSettings.OcularParameters.AutoclickDurationSeconds = newDuration;
                            string settingsString = JsonConvert.SerializeObject(CurrentStateService.CurrentUserSettings);
                            CurrentStateService.SetCurrentUserSettings(settingsString);
                            await App.Container.Resolve<IGenericRepository<User>>().UpdateAsync(CurrentStateService.CurrentUser.ID, CurrentStateService.CurrentUser);
                        }
                        break;
                    }

                case nameof(MatrixSettingsEnum.MatrixSettings_SetAutoclickSpeed):
                    {
                        if (CurrentStateService.CurrentUserSettings.OcularParameters != null)
                        {
                            // No clamping is done here. The view model's SetAutoclickSpeed keeps
                            // the chosen value within 0.1 to 10 when it is picked.
                            CurrentStateService.CurrentUserSettings.OcularParameters.AutoclickDurationSeconds = sConf.SelectedAutoclickSpeed;
                            string settingsString = JsonConvert.SerializeObject(CurrentStateService.CurrentUserSettings);
                            CurrentStateService.SetCurrentUserSettings(settingsString);
                            await App.Container.Resolve<IGenericRepository<User>>().UpdateAsync(CurrentStateService.CurrentUser.ID, CurrentStateService.CurrentUser);
                        }
                        break;
                    }

                case nameof(MatrixSettingsEnum.MatrixSettings_SelectionPause):
                    {
                        // Activate and Deactivate set pause explicitly and Reverse toggles it. Any
                        // other mode leaves pause unchanged.
                        switch (sConf.PluginExecutionMode)
                        {
                            case PluginExecutionModes.Activate:
                                playerVM.SetIsPauseActive(true);
                                break;
                            case PluginExecutionModes.Deactivate:
                                playerVM.SetIsPauseActive(false);
                                break;
                            case PluginExecutionModes.Reverse:
                                playerVM.SetIsPauseActive(!playerVM.IsPauseActive);
                                break;
                        }
                        break;
                    }

                case nameof(MatrixSettingsEnum.MatrixSettings_Timer):
                    {
                        // WaitingTime is in seconds and the countdown is in milliseconds. For
                        // example, 2.5 becomes 2500.
                        int remainingWaitingTime = (int)(sConf.WaitingTime * 1000);
                        string timerMessage = sConf.WaitingMessage;

                        // opacità che cambia col tempo
                        double currentBrightness = 0;
                        double timerInterval = 10;
                        // Each 10 ms tick adds this step, so with 2500 ms the step is 0.004, and
                        // brightness reaches 1 after 250 ticks. With a zero wait the first tick
                        // completes the wait before the step is ever used.
                        double brightnessSpeed = timerInterval / remainingWaitingTime;

                        // creo un task completion source per aspettare il timer
                        var tcs = new TaskCompletionSource<bool>();

                        // effetto tramite timer che wait n secondi
                        System.Timers.Timer timer = new System.Timers.Timer(timerInterval);
                        // System.Timers.Timer raises Elapsed on thread-pool threads, so
                        // UICellInfoChanging subscribers are called off the UI thread.
                        timer.Elapsed += (sender, e) =>
                        {
                            // For 2500 ms, the countdown decrements on 250 ticks and the next tick
                            // stops the timer. The real wait is therefore at least one interval
                            // longer than requested.
                            if (remainingWaitingTime > 0)
                            {
                                if (sConf.ChangeCellColor)
                                {
                                    //currentBrightness = 0 - > 1
                                    currentBrightness += brightnessSpeed;
                                    // The step is already scaled to the wait, so the value sent
                                    // reaches 1 when the wait ends.
                                    double currentBrightnessPerc = Math.Min(currentBrightness, 1);
                                    bool inputTransparent = false;

                                    // When the plugin was not started from a Cell, the countdown
                                    // still runs but no brightness updates are sent.
                                    var cell = ParentCallingEntity as Cell;
                                    if (cell != null)
                                    {
                                        var previewContent = cell.Contents.FirstOrDefault();
                                        var info2 = new object[]
                                        {
                                            cell.ID,
                                            currentBrightnessPerc,
                                            inputTransparent,
                                        };
                                        MatrixSettingsPlugin.UICellInfoChanging?.Invoke(this, info2);
                                    }
                                }
                                remainingWaitingTime -= (int)timerInterval;
                            }
                            else
                            {
                                timer.Stop();
                                // Quando il timer è concluso, impostiamo il risultato del TaskCompletionSource
                                tcs.SetResult(true);
                            }

                        };
                        timer.Start();

                        // RunConfig, and so Execute, does not return until the countdown
                        // completes.
                        await tcs.Task;
                        break;
                    }


                case nameof(MatrixSettingsEnum.MatrixSettings_ShowToolbar):
                    {
                        // The toolbar request is only published through MessagingCenter, with this
                        // plugin as sender and the enum member name as message. Whatever
                        // subscribes does the showing.
                        MessagingCenter.Send(this, nameof(MatrixSettingsEnum.MatrixSettings_ShowToolbar));
                        break;
                    }


                case nameof(MatrixSettingsEnum.MatrixSettings_EditCellFoldersState):
                    {
                        var cellWithPlugin = this.ParentCallingEntity;

                        //prendo la cell da cui è stato triggherato il plugin editor
                        var selectedEditCell = (cellWithPlugin as Cell);
                        // Started from anything other than a Cell, the action returns and editor
                        // mode stays as it was.
                        if (selectedEditCell == null)
                            return;

                        //invert editor mode state
                        playerVM.EditorPluginMode = new EditorPluginMode(!playerVM.EditorPluginMode.IsEditorInPlayer, selectedEditCell);

                        //call the edit of cells ordering
                        if (playerVM.EditorPluginMode.IsEditorInPlayer)
                        {
                            //setto le impostazioni dello spotlight
                            double brightnessTarget = 0.55;
                            bool inputTransparent = false;
                            var info = new object[]
                            {
                                selectedEditCell.ID,
                                brightnessTarget,
                                inputTransparent,
                            };
                            // Turning the editor on first spotlights the triggering cell at 0.55
                            // brightness while keeping it interactive.
                            MatrixSettingsPlugin.UICellInfoChanging?.Invoke(this, info);

                            var configurationService = App.Container.Resolve<IConfigurationService>();
                            // Both services are created once and reused on later toggles, across
                            // all plugin instances.
                            jumpVM = jumpVM ?? new JumpPluginConfigurationViewModel(null, configurationService);
                            executionPluginService = executionPluginService ?? App.Container.Resolve<IExecutionPluginService>();

                            // This runs as an unawaited background task. RunConfig returns before
                            // the grid is processed, and exceptions in the task do not reach the
                            // caller.
                            _ = Task.Run(async () =>
                            {
                                foreach (var cf in playerVM.SelectedGrid.CellContainers)
                                {
                                    var cell = cf.Cells.FirstOrDefault();
                                    //se la cella non è quella dove ho avviato il plugin editor
                                    if (cell?.ID != selectedEditCell.ID)
                                    {
                                        if (cf.Cells.Count > 1)
                                        {
                                            foreach (var fCell in cf.Cells)
                                            {
                                                // In a folder, each cell's execution plugins are
                                                // replaced by one generated jump-to-next plugin. The
                                                // calls are awaited one after another because they
                                                // share the single static jumpVM.
                                                var epCep = await setJumpToNextExecutionPluginInPlayer(fCell);
                                                fCell.ExecutionPlugins = new TableSource<ExecutionPlugin>
                                                {
                                                    epCep
                                                };
                                            }
                                        }
                                        else
                                        {
                                            // spengo loro spotlight
                                            brightnessTarget = 0.25;
                                            // A single-cell container is dimmed to 0.25 and made
                                            // input transparent, so only folders stay usable while
                                            // editing.
                                            inputTransparent = true;
                                            info = new object[]
                                            {
                                                cell.ID,
                                                brightnessTarget,
                                                inputTransparent,
                                            };
                                            MatrixSettingsPlugin.UICellInfoChanging?.Invoke(this, info);
                                        }
                                    }
                                }
                            });
                        }
                        else
                        {
                            // Turning the editor off restores brightness 1 and interactivity for
                            // every container in the player. It then saves the new folder ordering
                            // through a freshly resolved unit of work, again on an unawaited
                            // background task.
                            unitOfWork = App.Container.Resolve<IUnitOfWork>();
                            _ = Task.Run(async () =>
                             {
                                 foreach (CellContainer currentCf in playerVM.CellContainers)
                                 {
                                     //spengo spotlight
                                     double brightnessTarget = 1;
                                     bool inputTransparent = false;
                                     var info = new object[]
                                     {
                                         currentCf.DisplayedCellID,
                                         brightnessTarget,
                                         inputTransparent,
                                     };
                                     MatrixSettingsPlugin.UICellInfoChanging?.Invoke(this, info);
                                 }

                                 // cellFolders is a deferred query, so Count() and ElementAt run
                                 // the filter again on every pass of the loop.
                                 var cellFolders = playerVM.SelectedGrid.CellContainers.Where(cc => cc.Cells.Count > 1);
                                 for (int cfIndex = 0; cfIndex < cellFolders.Count(); cfIndex++)
                                 {
                                     var cFolder = cellFolders.ElementAt(cfIndex);

                                     var currentDisplayedCellID = cFolder.DisplayedCellID;
                                     // OrderBy on a bool puts false first, so the displayed cell
                                     // leads and the rest keep their ZIndex order. For example,
                                     // A(3), B(1) and C(2, displayed) become C, B, A with ZIndex
                                     // 0, 1, 2.
                                     var orderedCells = cFolder.Cells.OrderBy(c => c.ID != currentDisplayedCellID)
                                     .ThenBy(c => c.ZIndex)
                                     .ToList();
                                     for (int i = 0; i < orderedCells.Count; i++)
                                     {
                                         orderedCells[i].ZIndex = i;
                                         await unitOfWork.CellRepository.EditAsync(orderedCells[i]);
                                     }
                                 }
                                 // Each cell edit is queued on the unit of work, and all of them
                                 // are committed together once every folder is renumbered.
                                 await unitOfWork.CompleteAsync();
                             });


                        }
                        break;
                    }

            }

        }


        /// <summary>
        /// Builds a Jump plugin for the cell, configured to jump to the next card with reverse.
        /// SetConfiguration must run first because CurrentValue and SelectedConfiguration are read
        /// from the shared jumpVM afterwards. The cell's JumpType is set to the same jump type, and
        /// the configuration object is added to the new plugin before it is returned.
        /// </summary>
        private async Task<ExecutionPlugin> setJumpToNextExecutionPluginInPlayer(Cell cell)
        {
            var executionPluginCreated = executionPluginService.GenerateDefault($"PL_Matrix.Shared.Plugins.Jump.JumpPlugin",
                                             cell.ID);
            //inserisco la configurazione del plugin: jumptonext
            var jumpTaskItem = new PluginWorkItem
            {
                ActionType = "JumpToNext",
                Description = "JumpToNextDescription",
                Header = "Jumps",
                Name = "JumpToNext",
                NavigationTarget = "Matrix.View.Plugins.Jump.JumpToNextEditorView",
                PluginConfigurationViewModel = "Matrix.Shared.Plugins.Jump.JumpPluginConfigurationViewModel",
                WorkItemType = PluginWorkItem.WorkItemTypeEnum.Config
            };

            await jumpVM.SetConfiguration(executionPluginCreated, jumpTaskItem, cell, null, null);
            var jumpInfo = new JumpInfo()
            {
                JumpType = JumpType.ToNextCardWithReverse,
                Reverse = true
            };
            string selectedJumpConfiguration = JsonConvert.SerializeObject(new JumpConfiguration()
            {
                JumpInfo = jumpInfo,
                IsExecute = true,
                PluginWorkItemData = jumpVM.CurrentValue.PluginWorkItemData
            });
            jumpVM.SelectedConfiguration.Value = selectedJumpConfiguration;
            cell.JumpType = JumpTypeEnum.ToNextCardWithReverse;
            executionPluginCreated.Configurations.Add(jumpVM.SelectedConfiguration);

            return executionPluginCreated;
        }
    }
}
