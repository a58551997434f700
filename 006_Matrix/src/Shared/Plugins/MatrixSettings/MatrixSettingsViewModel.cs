/*
 * Backs the matrix-settings configuration editor with two commands that write the user's choice
 * into the current configuration and send it on through the base class. The selection-pause
 * command first adds the work item's tags to the calling cell. It then adds or removes a fixed
 * highlight tag depending on HighlightCell. The autoclick command keeps the chosen duration within
 * 0.1 to 10 seconds before storing it.
 */
using Autofac;
using Matrix.DataAccess;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Cell = Matrix.Shared.Models.Cell;

namespace Matrix.Shared.Plugins.MatrixSettings
{
    public class MatrixSettingsViewModel : VMPluginConfiguration<MatrixSettingsConfiguration>
    {
        public Command SetSelectionPauseCommand { get; set; }
        public Command SetAutoclickSpeedCommand { get; set; }

        public MatrixSettingsViewModel(INavigationService navigationService, IConfigurationService configurationService) : base(navigationService, configurationService)
        { }

        public override void Init()
        {
            // Commands are created only after base initialization, so bindings see null commands
            // until Init has run.
            base.Init();
            SetSelectionPauseCommand = new Command(SetSelectionPause);
            // The parameter is unboxed as float, so a boxed double or a string throws
            // InvalidCastException.
            SetAutoclickSpeedCommand = new Command((par) => SetAutoclickSpeed((float)par));
        }

        private void SetSelectionPause()
        {
            // Without a current configuration nothing is tagged or sent.
            if (CurrentValue == null) return;

            if (!string.IsNullOrWhiteSpace(CurrentValue.PluginWorkItemData?.Tags))
            {
                AddCellPluginTags(CallingEntity as Cell, CurrentValue.PluginWorkItemData.Tags);
            }
            ManageSelectionPauseHighlightCellTag(CallingEntity as Cell, CurrentValue.HighlightCell);

            base.SendConfiguration();
        }

        private void ManageSelectionPauseHighlightCellTag(Cell cell, bool highlightCell)
        {
            string selectionPauseHighlightCellTag = "-MatrixSettings_SelectionPause_Highlight-";
            if (highlightCell)
            {
                AddCellPluginTags(cell, $"{selectionPauseHighlightCellTag}");
            }
            else
            {
                RemoveCellPluginTags(cell, $"{selectionPauseHighlightCellTag}");
            }
        }

        private void SetAutoclickSpeed(float autoclickSpeed)
        {
            float autoclickSpeedAdjusted = autoclickSpeed;
            // Uses the same 0.1 to 10 second bounds as the plugin's step changes. For example, 12
            // is stored as 10 and 0.05 as 0.1.
            if (autoclickSpeedAdjusted < 0.1f)
                autoclickSpeedAdjusted = 0.1f;
            if (autoclickSpeedAdjusted > 10f)
                autoclickSpeedAdjusted = 10f;
            CurrentValue.SelectedAutoclickSpeed = autoclickSpeedAdjusted;
            base.SendConfiguration();
        }

    }
}
