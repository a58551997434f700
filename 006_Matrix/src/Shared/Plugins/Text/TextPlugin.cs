/*
 * Runs the actions of a text grid cell according to its TextConfiguration. Execute checks the
 * parameter and hands the current configuration to RunConfig. RunConfig first moves focus, then
 * picks one branch by the item's ActionValue or ActionType. Branches can set a font colour, inject
 * shift or letter text, change grammar settings in the resolved grammar service, start an AI
 * request, or forward an edit command, each through MessagingCenter or an injected service.
 * Anything unmatched goes to the base plugin. AI_ProcessExecute runs requests in the background
 * and sends their output back on the main thread as "ChangeTextTo".
 */
using Autofac;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.AAC;
using Matrix.Shared.Interfaces.MatrixAI;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Services;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Matrix.Shared.Plugins.Text
{
    /// <summary>
    /// Declared with the Multiple instance type and TextConfiguration as its configuration type, so
    /// several configured copies of this plugin can exist.
    /// </summary>
    [IstanceType(PluginIstanceType.Multiple, typeof(TextConfiguration))]
    public class TextPlugin : PluginBase
    {
        public TextPlugin()
        {
        }
        /// <summary>
        /// Runs the base setup first, then subscribes a handler that has an empty body to
        /// ViewModelBase's external item property changes, removing it before adding it.
        /// </summary>
        public override void Init()
        {
            base.Init();
            ExternalItemPropertyChangeDelegate externalOnPropertyChange = (entiy, oldValue, newValue, propName) =>
            {
            };

            ViewModels.ViewModelBase.RemoveExternalItemPropertyChangedHandler(externalOnPropertyChange);
            ViewModels.ViewModelBase.ExternalItemPropertyChanged -= externalOnPropertyChange;
            ViewModels.ViewModelBase.ExternalItemPropertyChanged += externalOnPropertyChange;
        }
        /// <summary>
        /// Selects the saved structure, grid, cell container, cell and content in the editor from
        /// the five IDs in TargetPath, in that order. A path shorter than five entries, or a cell
        /// or content ID with no match (First throws), ends in the catch, which shows an alert
        /// instead of throwing.
        /// </summary>
        private void GetSavedTartgetContentPath(TextPluginConfigurationViewModel editorViewModel)
        {
            try
            {
                // With no saved path there is nothing to restore, so the editor's current
                // selections stay as they are.
                if (editorViewModel.CurrentValue?.TargetPath == null ||
                !editorViewModel.CurrentValue.TargetPath.Any())
                {
                    return;
                }
                string?[] contentPath = editorViewModel.CurrentValue.TargetPath;
                var structure = contentPath[0] != null ? editorViewModel.TextStructureViewModel.Items.FirstOrDefault(s => s.ID == contentPath[0]) : null;
                var grid = contentPath[1] != null ? editorViewModel.TextStructureViewModel.VMGrids.Items.FirstOrDefault(g => g.ID == contentPath[1]) : null;
                var cellContainer = editorViewModel.TextStructureViewModel.VMGrids.VMCellContainers.Items.FirstOrDefault(cc => cc.ID == contentPath[2]);
                var cell = contentPath?[3] != null ? editorViewModel.TextStructureViewModel.VMGrids.VMCellContainers.VMCells.Items.First(cl => cl.ID == contentPath?[3]) : null;
                var content = contentPath?[4] != null ? editorViewModel.TextStructureViewModel.VMGrids.VMCellContainers.VMCells.VMContents.Items.First(co => co.ID == contentPath?[4]) : null;

                // Selections are applied only after every lookup has succeeded, so a failed lookup
                // leaves all five levels unchanged.
                editorViewModel.TextStructureViewModel.Current = structure ?? structure;
                editorViewModel.TextStructureViewModel.VMGrids.Current = grid ?? grid;
                editorViewModel.TextStructureViewModel.VMGrids.VMCellContainers.Current = cellContainer;
                editorViewModel.TextStructureViewModel.VMGrids.VMCellContainers.VMCells.Current = cell;
                editorViewModel.TextStructureViewModel.VMGrids.VMCellContainers.VMCells.VMContents.Current = content;
            }
            catch (Exception)
            {
                ExtensionCommand.Call(Commands.DisplayAlert, "ATTENZIONE", "Non è stato possibile recuperare uno o più elementi!", "OK", new[] { "" });
            }
        }
        /// <summary>
        /// The configuration runs only when CanRunConfig accepts the parameter for
        /// TextConfiguration and a current configuration exists; otherwise the call does nothing.
        /// </summary>
        public override async Task Execute(object parameter)
        {
            if (CanRunConfig(parameter, nameof(TextConfiguration)) && CurrentConfiguration != null)
            {
                await RunConfig(CurrentConfiguration);
            }
        }
        /// <summary>
        /// Focus is handled before the configuration type is checked, so a configuration that is
        /// not a TextConfiguration still gets it before being passed to the base class.
        /// </summary>
        public override async Task RunConfig(object conf)
        {
            if (CurrentStateService.CurrentGrid.GridType == GridType.ComputerControl)
            {
                //NOTE: If is in scanning, set the focus on the main window to allow injection to target process
                await Matrix.Shared.Utility.ConsoleLinker.Instance.FocusOnMainWindow();
            }
            else
            {
                //NOTE: in case the player is updated with the Executed action on the grid, when a plugin is executed we need to jump back to the last grid opened
                SendMessageToFocus();
            }
            // The first matching branch below wins. An item whose ActionValue is "Shift" or
            // "CustomFontColor" is never treated as PushShiftRelatedText, even when its ActionType
            // matches.
            if (conf is not TextConfiguration config)
            {
                await base.RunConfig(conf);
                return;
            }
            //NOTE: Setting an user custom font color from color picker
            if (config.PluginWorkItemData.ActionValue == "CustomFontColor")
            {
                //NOTE: sending a message to cell viewer to apply the custom font color
                MessagingCenter.Send(this, "SetCustomTextColor", Xamarin.Forms.Color.FromHex(config.TextColor));
            }
            else if (config.PluginWorkItemData.ActionValue == "Shift")
            {
                //NOTE: simple text injection based on the current state (single or shifted letter)
                string textToInject = $"{config.ShiftPluginExecutionMode}Shift";
                // The plugin takes the head's injector when it is made; it is resolved here again
                // only if none was registered then.
                Injector ??= DependencyService.Get<ItextInjector>();
                // The injected text is the shift mode's text followed by "Shift". A mode whose
                // text is "OneTime" injects "OneTimeShift".
                await Injector.Inject(textToInject, config.PluginWorkItemData.ActionType);
            }

            //NOTE: this function add a letter to the dPrediction
            else if (config.PluginWorkItemData.ActionType == "PushShiftRelatedText")
            {
                // Letter cells push their Name and other cells their ActionValue. A "Letters" cell
                // named "a" pushes "a", whatever its ActionValue is.
                var stringToBePushed = config.PluginWorkItemData.Header == "Letters" ? config.PluginWorkItemData.Name : config.PluginWorkItemData.ActionValue;
                if (!string.IsNullOrWhiteSpace(stringToBePushed))
                {
                    // Without the head's injector letters are neither pushed nor injected.
                    if (Injector != null)
                    {
                        // A one-time or blocked shift, or a text control's sentence start (Running, Activated,
                        // Dormant), gives upper case; a disabled shift, or a text control's lower case (Normal,
                        // Deactivated, Idle), lower case; any other state leaves the text as configured.
                        stringToBePushed = AppViewModel.App.PlayerService.CurrentShiftKeyState switch
                        {
                            PluginExecutionState.Disabled or PluginExecutionState.Normal or PluginExecutionState.Deactivated or PluginExecutionState.Idle => stringToBePushed.ToLower(),
                            PluginExecutionState.OneTime or PluginExecutionState.Blocked or PluginExecutionState.Running or PluginExecutionState.Activated or PluginExecutionState.Dormant => stringToBePushed.ToUpper(),
                            _ => stringToBePushed
                        };
                        //NOTE: sends the text to the dPrediction
                        MessagingCenter.Send<PluginBase, string>(this, config.PluginWorkItemData.ActionType, stringToBePushed);
                        // CanDoInjection is set back to true at the end of every TextConfiguration
                        // run. A false value therefore skips injection only for the run that sees
                        // it, while the text still reaches the prediction message.
                        if (CanDoInjection)
                        {
                            await Injector.Inject(stringToBePushed, config.PluginWorkItemData.ActionType);
                        }
                    }
                }
            }
            //NOTE: actions related to grammar plugins
            else if (config.PluginWorkItemData.ActionValue == "Grammar_SetPerson")
            {
                // Each grammar branch resolves the grammar service from the container at the
                // moment it runs.
                var gService = App.Container.Resolve<IGrammarServiceAAC>();
                // IsNotPersistant is inverted, so the persona is kept unless the configuration
                // marks it as not persistent.
                gService.SetPersona(config.PersonToUse, !config.IsNotPersistant, config.GrammarGenderToUse);
            }
            else if (config.PluginWorkItemData.ActionValue == "Grammar_ModifyPerson")
            {
                var gService = App.Container.Resolve<IGrammarServiceAAC>();
                // Unlike Grammar_SetPerson, this call is always non-persistent and passes false as
                // the last argument. Listeners are then told through a message that the person was
                // modified.
                gService.SetPersona(config.PersonToUse, false, config.GrammarGenderToUse, false);
                MessagingCenter.Send<PluginBase>(this, "Grammar_ModifyPerson");
            }
            else if (config.PluginWorkItemData.ActionValue == "Grammar_SetTense")
            {
                var gService = App.Container.Resolve<IGrammarServiceAAC>();
                // The selected tense text is parsed with MoodAndTense.FromString, and it persists
                // unless IsNotPersistant is set.
                gService.SetMoodAndTense(Matrix.Shared.Utility.VerbConjugation.MoodAndTense.FromString(config.SelectedVerbalTense), !config.IsNotPersistant);
            }
            else if (config.PluginWorkItemData.ActionValue == "Grammar_SetPlural")
            {
                var gService = App.Container.Resolve<IGrammarServiceAAC>();
                gService.SwitchPlural();
            }
            else if (config.PluginWorkItemData.ActionValue == "Grammar_SetCase")
            {
                var gService = App.Container.Resolve<IGrammarServiceAAC>();
                gService.SetGrammarCase(config.SelectedVerbalCase);
            }
            else if (config.PluginWorkItemData.ActionValue == "Grammar_ModifyTense")
            {
                var gService = App.Container.Resolve<IGrammarServiceAAC>();
                // This is the non-persistent counterpart of Grammar_SetTense, followed by a
                // "Grammar_ModifyTense" message for listeners.
                gService.SetMoodAndTense(Matrix.Shared.Utility.VerbConjugation.MoodAndTense.FromString(config.SelectedVerbalTense), false, false);
                MessagingCenter.Send<PluginBase>(this, "Grammar_ModifyTense");
            }
            else if (config.PluginWorkItemData.ActionValue == "Grammar_DynamicVerb")
            {
                var gService = App.Container.Resolve<IGrammarServiceAAC>();
                // Called with an empty string and true.
                gService.ConjugateVerb("", true);
            }
            else if (config.PluginWorkItemData.ActionValue == "Grammar_DynamicNoun")
            {
                var gService = App.Container.Resolve<IGrammarServiceAAC>();
                gService.ConjugateNoun("", true);
            }
            else if (config.PluginWorkItemData.ActionValue == "Grammar_SetPredictionCellsAAC")
            {
                // The whole configuration is sent, so receivers get its settings for the
                // prediction cells.
                MessagingCenter.Send<PluginBase, TextConfiguration>(this, "Grammar_SetPredictionCellsAAC", config);
            }
            else if (config.PluginWorkItemData.ActionValue == "AI_FixText")
            {
                // Fixing text, fixing CAA and translating reset the AI on every query. Answering
                // keeps the conversation, and a custom action uses its configured flag and
                // instructions.
                AI_ProcessExecute(AITaskPresets.CorrectText, "", true);
            }
            else if (config.PluginWorkItemData.ActionValue == "AI_Answer")
            {
                AI_ProcessExecute(AITaskPresets.AnswerQuestion, "", false);
            }
            else if (config.PluginWorkItemData.ActionValue == "AI_FixCAA")
            {
                AI_ProcessExecute(AITaskPresets.CorrectCAA, "", true);
            }
            else if (config.PluginWorkItemData.ActionValue == "AI_Translate")
            {
                // Only this branch passes a language. The other AI calls fall back to English,
                // which matters only when instructions are built from a preset.
                AI_ProcessExecute(AITaskPresets.TranslateTo, "", true, config.SelectedAILanguageForTranslation);
            }
            else if (config.PluginWorkItemData.ActionValue == "AI_Configured")
            {
                AI_ProcessExecute(AITaskPresets.Custom, config.AIInstructions, config.ResetAIEveryQuery);
            }
            //NOTE: the document or text command chosen in the text editor goes to the text controls
            else if (config.PluginWorkItemData.ActionType == "EditText" && !string.IsNullOrWhiteSpace(config.SelectedCommandType))
            {
                // Sent only when a command type is selected; an EditText item without one goes to
                // the base plugin.
                MessagingCenter.Send<PluginBase, string>(this, "EditText", config.SelectedCommandType);
            }
            else
            {
                await base.RunConfig(conf);
            }

            // This runs before any background AI request started above has finished, because
            // AI_ProcessExecute does not wait for it.
            CanDoInjection = true;
        }

        /// <summary>
        /// Starts the request with Task.Run and returns at once, so callers cannot await or observe
        /// its result or errors.
        /// </summary>
        void AI_ProcessExecute(AITaskPresets preset, string AIInstructions = "", bool ResetAIEveryQuery = false, AILanguagesForTranslation language = AILanguagesForTranslation.English) 
        {
            Task.Run(async () =>
            {
                var mAService = App.Container.Resolve<IMatrixAIService>();
                // A custom preset uses the given instructions unchanged, and any other preset has
                // its instructions built from the preset and language.
                var result = preset == AITaskPresets.Custom ? AIInstructions : MatrixAIService.CreateInstructionsFromPreset(language, preset);

                // Resetting sends a single stand-alone request; otherwise the query goes through
                // QueryAndPrintTextFieldAsync with the instructions passed as both of its first
                // two arguments. Both use the player's current prediction text as input.
                if (ResetAIEveryQuery)
                    await mAService.RunSingleRequestAsync(result, AppViewModel.App.PlayerService.CurrentDpredictionText, finalOutput =>
                                                        {
                                                            // The callback may run off the UI thread, so the
                                                            // message is sent on the main thread for the text
                                                            // controls that receive "ChangeTextTo".
                                                            Device.BeginInvokeOnMainThread(() =>
                                                            {
                                                                MessagingCenter.Send<PluginBase, string>(this, "ChangeTextTo", finalOutput);
                                                            });
                                                        });
                else
                    await mAService.QueryAndPrintTextFieldAsync(result, result, AppViewModel.App.PlayerService.CurrentDpredictionText, finalOutput =>
                                                        {
                                                            Device.BeginInvokeOnMainThread(() =>
                                                            {
                                                                MessagingCenter.Send<PluginBase, string>(this, "ChangeTextTo", finalOutput);
                                                            });
                                                        });
            });
        }
        /// <summary>
        /// Only the base class is disposed. The ExternalItemPropertyChanged subscription made in
        /// Init is not removed here.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
