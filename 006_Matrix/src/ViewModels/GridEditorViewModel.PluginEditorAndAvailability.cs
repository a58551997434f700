/*
 * The code opens the configuration editor for the execution plugin of a tapped cell or grid,
 * taking the plugin from the selected cell or the selected grid. Only the first stored
 * configuration is used. Its JSON drives both the editor view model and the work item data passed
 * to it.
 */
using Autofac;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces.Services.Utility;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Autofac;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Utility;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Matrix.Shared.Interfaces.Services.Utility;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Plugin.FilePicker.Abstractions;
using Plugin.FilePicker;
using System.Threading.Tasks;
using Autofac;
using System.Linq;
using Matrix.Shared.Enums;
using Syncfusion.XForms.TextInputLayout;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
namespace Matrix.ViewModels
{
    public partial class GridEditorViewModel : EditorBaseViewModel
    {
        private async Task SelectedCellExecutionPluginWorkItem_Tapped(object parent)
        {
            try
            {
                ExecutionPlugin executionPlugin = null;
                // If parent is neither a Cell nor a Grid, executionPlugin stays null. The
                // Configurations access below then throws into the empty catch, so the tap does
                // nothing.
                if (parent is Matrix.Shared.Models.Cell)
                {
                    executionPlugin = SelectedCellExecutionPlugin;
                }
                else if (parent is Matrix.Shared.Models.Grid)
                {
                    executionPlugin = SelectedGridExecutionPlugin;
                }

                // If the plugin has no configurations, no editor is shown.
                Configuration configuration = executionPlugin.Configurations.FirstOrDefault();
                if (configuration != null)
                {
                    string serializedConfig = configuration.Value;
                    // The same JSON is read here as ConfigBase only to obtain PluginWorkItemData.
                    // The raw string is also passed on to the service.
                    ConfigBase configBase = JsonConvert.DeserializeObject<ConfigBase>(serializedConfig);
                    // The view model is dynamic, so ShowPluginEditor binds at runtime to the
                    // concrete type. The handler is attached before the editor opens, so a
                    // configuration added there reaches ConfigurationVM_ConfModified.
                    dynamic configurationVM = await App.Container.Resolve<IPluginUtilityService>().GetSpecificConfigurationViewModel(executionPlugin, serializedConfig);
                    (configurationVM as ConfigurationViewModel).ConfigurationAdded += ConfigurationVM_ConfModified;
                    await configurationVM.ShowPluginEditor(executionPlugin, configBase.PluginWorkItemData, parent, null, configuration);
                }
            }
            catch
            {

            }
        }

        private enum AvaiabilityStatus
        {
            Avaiable,
            OccupiedByCell,
            OutOfGrid
        }
    }
}
