/*
 * Picks and builds the configuration view model for an execution plugin from its Plugin_ID. Every
 * view model built here receives the same navigation and configuration services. The shortcut and
 * jump cases also parse the plugin's stored JSON configuration to seed their view models. The jump
 * case may look up grid and structure records through the application's Autofac container. Plugin
 * types without a matching view model, and unknown ones, write a line to the console and yield
 * null.
 */
using Autofac;
using Matrix.DataAccess;
using Matrix.Shared;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Interfaces.Services.Utility;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins.Browser;
using Matrix.Shared.Plugins.Email;
using Matrix.Shared.Plugins.HomeAutomation;
using Matrix.Shared.Plugins.Jump;
using Matrix.Shared.Plugins.MatrixSettings;
using Matrix.Shared.Plugins.Multimedia;
using Matrix.Shared.Plugins.PcControl;
using Matrix.Shared.Plugins.Shortcut;
using Matrix.Shared.Plugins.Speak;
using Matrix.Shared.Plugins.Text;
using Matrix.Shared.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Matrix.Shared.Services.Utility
{
    internal class PluginUtilityService : IPluginUtilityService
    {
        private readonly INavigationService navigationService;
        private readonly IConfigurationService configurationService;

        public PluginUtilityService(INavigationService navigationService, IConfigurationService configurationService)
        {
            this.navigationService = navigationService;
            this.configurationService = configurationService;
        }

        /// <summary>
        /// Callers must handle a null result. confStringValue is read only for the shortcut and
        /// jump plugins and is ignored for every other plugin type.
        /// </summary>
        public async Task<ConfigurationViewModel> GetSpecificConfigurationViewModel(ExecutionPlugin pluginSelected, string confStringValue)
        {
            ConfigurationViewModel viewModel = null;
            // Matching is an exact, case-sensitive comparison against the "PL_"-prefixed plugin
            // type names.
            switch (pluginSelected.Plugin_ID)
            {
                case "PL_Matrix.Shared.Plugins.Text.TextPlugin":
                    viewModel = new TextPluginConfigurationViewModel(navigationService, configurationService);
                    break;
                case "PL_Matrix.Shared.Plugins.Speak.SpeakPlugin":
                    viewModel = new SpeakViewModel(navigationService, configurationService);
                    break;
                case "PL_Matrix.Shared.Plugins.Shortcut.ShortcutPlugin":
                    var shortcutPluginConf = Newtonsoft.Json.JsonConvert.DeserializeObject<ShortcutConfiguration>(confStringValue);
                    // Only the ActionValue from the stored work item data is passed on to the
                    // shortcut view model.
                    viewModel = new ShortcutViewModel(navigationService, configurationService, shortcutPluginConf.PluginWorkItemData.ActionValue);
                    break;
                case "PL_Matrix.Shared.Plugins.Phone.PhonePlugin":
                    Console.WriteLine("Handled PhonePlugin");
                    break;
                case "PL_Matrix.Shared.Plugins.PcControl.PcControlPlugin":
                    viewModel = new PcControlViewModel(navigationService, configurationService);
                    break;
                case "PL_Matrix.Shared.Plugins.Multimedia.MultimediaPlugin":
                    viewModel = new MultimediaViewModel(navigationService, configurationService);
                    break;
                case "PL_Matrix.Shared.Plugins.Monitor.DMonitorPlugin":
                    Console.WriteLine("Handled DMonitorPlugin");
                    break;
                case "PL_Matrix.Shared.Plugins.MatrixSettings.MatrixSettingsPlugin":
                    viewModel = new MatrixSettingsViewModel(navigationService, configurationService);
                    break;
                case "PL_Matrix.Shared.Plugins.Jump.JumpPlugin":
                    var jumpPluginConf = Newtonsoft.Json.JsonConvert.DeserializeObject<JumpConfiguration>(confStringValue);
                    var jumpInfo = jumpPluginConf.JumpInfo;
                    // All four targets start empty, and each jump type fills at most the ones it
                    // uses; the rest reach the view model as empty strings.
                    string structureSetID = string.Empty; string gridID = string.Empty; string cellContainerID = string.Empty; string cellID = string.Empty;
                    switch (jumpInfo.JumpType)
                    {
                        case JumpType.ToStructure:
                            // Only the first target ID is used, and an empty target list yields
                            // null.
                            structureSetID = jumpInfo.TargetIdsList.Values.FirstOrDefault();
                            break;
                        case JumpType.ToGrid:
                            // A grid target also fills structureSetID by following the grid's
                            // Structure_ID to its structure and taking that structure's
                            // ParentStructureSetId; if no grid has that ID, structureSetID stays
                            // empty.
                            var gridRepo = App.Container.Resolve<IGenericRepository<Grid>>();
                            var structRepo = App.Container.Resolve<IGenericRepository<Structure>>();
                            gridID = jumpInfo.TargetIdsList.Values.FirstOrDefault();
                            var foundGrid = await gridRepo.GetByIdAsync(gridID);
                            if (foundGrid != null)
                            {
                                var struc = await structRepo.GetByIdAsync(foundGrid.Structure_ID);
                                structureSetID = struc.ParentStructureSetId;
                            }
                            break;
                        case JumpType.ToCard:
                            // A card target fills only cellID; structureSetID and gridID stay
                            // empty.
                            cellID = jumpInfo.TargetIdsList.Values.FirstOrDefault();
                            break;
                        case JumpType.ToNextCard:
                            // Returns null at once without building a view model, the same outcome
                            // as the plugin types that have no view model.
                            return null;
                    }
                    // A JumpType value not listed above leaves all IDs empty and still gets a view
                    // model.
                    viewModel = new JumpPluginConfigurationViewModel(navigationService, configurationService, structureSetID, gridID, cellContainerID, cellID);
                    break;
                case "PL_Matrix.Shared.Plugins.HomeAutomation.HomeAutomationPlugin":
                    viewModel = new HomeAutomationViewModel(navigationService, configurationService);
                    break;
                case "PL_Matrix.Shared.Plugins.Email.DEmailPlugin":
                    viewModel = new DEmailViewModel(navigationService, configurationService);
                    break;
                case "PL_Matrix.Shared.Plugins.Contacts.ContactsPlugin":
                    Console.WriteLine("Handled ContactsPlugin");
                    break;
                case "PL_Matrix.Shared.Plugins.Browser.BrowserPlugin":
                    viewModel = new BrowserViewModel(navigationService, configurationService);
                    break;
                case "PL_Matrix.Shared.Plugins.Alarm.AlarmPlugin":
                    Console.WriteLine("Handled AlarmPlugin");
                    break;
                default:
                    Console.WriteLine("Unknown plugin type");
                    break;
            }
            return viewModel;
        }
    }
}
