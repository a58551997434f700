/*
 * Backs the editing of a PcControlConfiguration for a cell. Init creates the two commands. One
 * saves a browser launch only when a parameter is set, and the other writes click-simulation and
 * highlight tags onto the calling cell before saving. SetConfiguration wraps the base setup with a
 * step that, for a run-file action, asks the user to pick a file and stores its path.
 */
using System;
using System.Linq.Expressions;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Plugin.FilePicker;
using Xamarin.Forms;
using Matrix.Shared.Interfaces.Services.Core;
using System.Threading.Tasks;
using Cell = Matrix.Shared.Models.Cell;
using Command = Xamarin.Forms.Command;

namespace Matrix.Shared.Plugins.PcControl
{
    public class PcControlViewModel : VMPluginConfiguration<PcControlConfiguration>
    {
        private string _currentParam;

        public Command SetSimulateClickPluginCommand { get; set; }
        public Command SetRunBrowserPluginCommand { get; set; }

        public PcControlViewModel(INavigationService navigationService, IConfigurationService configurationService) : base(navigationService, configurationService) { }

        /// <summary>
        /// The getter reads CurrentValue.Param and returns an empty string in place of null. The
        /// setter writes both the backing field and CurrentValue.Param, then notifies with the
        /// previous backing-field value.
        /// </summary>
        public string CurrentParam
        {
            get
            {
                if(CurrentValue.Param == "" || CurrentValue.Param == string.Empty || CurrentValue.Param == null) return "";
                else return CurrentValue.Param;
            }
            set
            {
                var oldValue = _currentParam;
                if (oldValue != value)
                {
                    _currentParam = value;
                    CurrentValue.Param = value;
                    OnPropertyChanged(propertyName: nameof(CurrentParam), oldValue: oldValue);
                }
            }
        }

        public override void Init()
        {
            base.Init();
            SetSimulateClickPluginCommand = new Command(SetSimulateCickPlugin);
            SetRunBrowserPluginCommand = new Command(SetRunBrowserPlugin);
        }

        private void SetRunBrowserPlugin(object obj)
        {
            // Saving is skipped when there is no configuration or no parameter, so a browser
            // action is never saved without a parameter.
            if (CurrentValue == null || string.IsNullOrEmpty(CurrentParam)) return;            

            SendConfiguration();
        }

        private void SetSimulateCickPlugin()
        {
            if (CurrentValue == null) return;

            string currentTags = string.Empty;
            var newTag = $"-DeviceControl_SimulateClick_{CurrentValue.SelectedClickType}-";

            // Check if Plugin Work Item has tags assigned
            if (!string.IsNullOrWhiteSpace(CurrentValue.PluginWorkItemData?.Tags))
                currentTags = CurrentValue.PluginWorkItemData.Tags;
            // For example, with SelectedClickType X and existing tags "-A-", the tags passed on
            // become "-A--DeviceControl_SimulateClick_X-". Null, empty or whitespace-only tags are
            // dropped, and only the new tag is used.
            currentTags += newTag;

            // Add new tags
            AddCellPluginTags(CallingEntity as Cell, currentTags);

            // Manage "Highlight" tag
            ManageSelectionPauseHighlightCellTag(CallingEntity as Cell, CurrentValue.HighlightCell);

            // Save Settings
            SendConfiguration();
        }

        // Add/Remove Highlight 
        private void ManageSelectionPauseHighlightCellTag(Cell cell, bool highlightCell)
        {
            // The highlight tag is added or removed separately from the click-type tag, following
            // the configuration's HighlightCell flag.
            string tag = "-DeviceControl_SimulateClick_Highlight-";
            if (highlightCell)
                AddCellPluginTags(cell, tag);
            else
                RemoveCellPluginTags(cell, tag);
        }


        public override Task<Models.Configuration> SetConfiguration(ExecutionPlugin executionPluginEntity, PluginWorkItem workItemData, object callingEntity, Func<Task> action = null, Configuration conf = null)
        {
            return base.SetConfiguration(executionPluginEntity, workItemData, callingEntity, async () =>
            {                
                // Only the ExecuteRunFile action asks for a file; for any other action the step
                // leaves CurrentValue untouched.
                if(workItemData.ActionType == "ExecuteRunFile")
                {
                    var sourceFile = await CrossFilePicker.Current.PickFile();
                    // When the picker returns null, CurrentValue is set to null rather than being
                    // kept without a file path.
                    if (sourceFile != null)
                    {
                        CurrentValue.PersonalizedFilePath = sourceFile.FilePath;
                    }
                    else
                        CurrentValue = null;
                }
                return;
            }, conf);
        }
    }
}
