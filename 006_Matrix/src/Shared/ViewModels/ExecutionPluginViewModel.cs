/*
 * Manages ExecutionPlugin records, which tie the current plugin and the current grid to an entity,
 * along with the Configuration rows that belong to each record. Init creates a configuration view
 * model, wires the commands, and then runs the base Init and Load; every Load broadcasts the
 * loaded items through MessagingCenter. When a non-null item becomes current, the configuration
 * view model is re-scoped to that item's ID and reloaded. Deleting an item does four things in
 * order: it clears the jump type on the matching grid or cell, deletes the item's configurations,
 * deletes the item itself, and removes cell tags named in the first configuration's JSON.
 */
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using Xamarin.Forms;
using Cell = Matrix.Shared.Models.Cell;
using Grid = Matrix.Shared.Models.Grid;

namespace Matrix.Shared.ViewModels
{
    public class ExecutionPluginViewModel : ViewModelBase<ExecutionPlugin>
    {
        private Command _addExecutionPluginCommand;
        private ConfigurationViewModel _vmConfigurations;
        public ICommand ChangeExecutionEditingStatusCommand { get; set; }
        public bool IsEditing { get; set; }

        #region Properties

        public ConfigurationViewModel VMConfigurations
        {
            get
            {
                return _vmConfigurations;
            }
            set
            {
                var previousItem = _vmConfigurations;
                // Skips the assignment and the change notification when the same reference is set
                // again.
                if (previousItem == value) return;

                _vmConfigurations = value;
                OnPropertyChanged(previousItem);
            }
        }

        public Command AddExecutionPluginCommand
        {
            get
            {
                return _addExecutionPluginCommand;
            }
            set
            {
                var previousItem = _addExecutionPluginCommand;
                if (previousItem == value) return;

                _addExecutionPluginCommand = value;
                OnPropertyChanged(previousItem);
            }
        }

        #endregion Properties

        #region Constructors

        public ExecutionPluginViewModel() { }

        public ExecutionPluginViewModel(Expression<Func<ExecutionPlugin, bool>> query = null, Includes<ExecutionPlugin> Includes = null, bool NoSetCurrent = false)
            : base(query, Includes, NoSetCurrent)
        { }

        public ExecutionPluginViewModel(ViewModelBaseIplugin<ExecutionPlugin> ViewModel)
            : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        { }

        #endregion Constructors

        public override void Init()
        {
            // The query accepts every row, so until an item becomes current this view model holds
            // all configurations.
            VMConfigurations = new ConfigurationViewModel(x => true, NoSetCurrent: false);

            // Loads only when no item collection exists yet.
            if (VMConfigurations.Items == null)
            {
                VMConfigurations.Load();
            }

            ChangeExecutionEditingStatusCommand = new Command(b =>
            {
                // Parses the parameter's string form, so only "true" or "false" in any letter case
                // is accepted; any other text throws FormatException.
                IsEditing = bool.Parse(b.ToString());
            }, null);

            // The command parameter is the entity that the new execution plugin attaches to.
            AddExecutionPluginCommand = new Command(item =>
            {
                Add(item);
            }, null);


            // OnCurrentChange and DeleteItem use VMConfigurations, so it is created before items
            // load.
            base.Init();
            Load();
        }

        public override void Load(object item = null, Action<object> OnCompleted = null)
        {
            base.Load(item: item, OnCompleted: OnCompleted);

            // Subscribers receive a copy of the items, taken after the base load has run.
            MessagingCenter.Send(this, "ExecutionPluginVMLoadCompleted", Items.ToList());
        }

        public override void OnCurrentChange(ExecutionPlugin oldValue, ExecutionPlugin newValue)
        {
            if (newValue != null)
            {
                string execution_ID = newValue != null ? newValue.ID : string.Empty;
                // New configurations default to this execution's ID, and the query limits loading
                // to that same ID.
                VMConfigurations.Default = new Configuration() { ExecutionPlugin_ID = execution_ID };
                VMConfigurations.Query = x => x.ExecutionPlugin_ID == execution_ID;
                VMConfigurations.NoSetCurrent = NoSetCurrent;
                VMConfigurations.Load();
            }

            // A change to null is not passed to the base class.
            if (newValue != null)
                base.OnCurrentChange(oldValue, newValue);
        }

        public override bool CanAdd(object item = null)
        {
            return true;
        }

        public override ExecutionPlugin Add(object item = null)
        {
            // A null entity adds nothing and returns null.
            if (item == null) return null;

            var EntityPlugin = AppViewModel.App.PluginViewModel.Current;
            ExecutionPlugin ex = new ExecutionPlugin
                                                        {
                                                            Plugin_ID = EntityPlugin.ID,
                                                            CreationDate = DateTime.Now,
                                                            Plugin = EntityPlugin,
                                                            Name = EntityPlugin.Name.Split('.')[3],
                                                            Entity_ID = ((EntityBase)item).ID,

                                                            Grid = AppViewModel.App.StructureViewModel.VMGrids.Current,
                                                            ID = GenerateId()
            };

            ExecutionPlugin executionPlugin = ex;


            return base.Add(executionPlugin);
        }

        /// <summary>
        /// Hands the item directly to the base Add, skipping the construction that the override
        /// performs.
        /// </summary>
        public void defaultAdd(object item = null)
        {           
         
            base.Add(item);
        }

        public override void DeleteItem(object item = null)
        {
            // Uses dynamic so that Entity and Entity_ID are resolved at runtime; with no argument,
            // the current item is deleted.
            dynamic element = item ?? Current;

            ExecutionPlugin currentExecutionPlugin = (ExecutionPlugin)element;

            // When the Entity navigation is loaded, its type chooses the target. The reset is
            // applied to the currently selected grid or cell, not to the entity object itself.
            if (element.Entity != null)
            {
                if (element.Entity is Grid)
                {
                    AppViewModel.App.StructureViewModel.VMGrids.Current.JumpType = JumpTypeEnum.None;
                }
                else if (element.Entity is Cell)
                {
                    Cell jumpCell = AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.Current;
                    if (jumpCell != null)
                    {
                        jumpCell.JumpType = JumpTypeEnum.None;
                    }
                }
            }
            else
            {
                // With no loaded Entity, Entity_ID is looked up among the loaded grids and then
                // the loaded cells. A grid match takes precedence over a cell match.
                Grid jumpGrid = AppViewModel.App.StructureViewModel.VMGrids.Items
                    .FirstOrDefault(g => g.ID == element.Entity_ID);

                Cell jumpCell = AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.Items
                    .FirstOrDefault(g => g.ID == element.Entity_ID);

                if (jumpGrid != null)
                {
                    AppViewModel.App.StructureViewModel.VMGrids.Current.JumpType = JumpTypeEnum.None;
                }
                else if (jumpCell != null)
                {
                    AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.Current.JumpType = JumpTypeEnum.None;
                }                
            }            

            // Reloads the configurations using the current query before filtering them by this
            // item's ID.
            VMConfigurations.Load();

            // A null plugin ID makes the filter match configurations whose ExecutionPlugin_ID is
            // null.
            List<Configuration> itemsToDelete = VMConfigurations.Items.Where(w => w.ExecutionPlugin_ID == currentExecutionPlugin?.ID).ToList();

            VMConfigurations.DeleteItems(itemsToDelete);

            base.DeleteItem(item);

            // Reads the configurations from the local reference, which is still available after
            // the base delete.
            PluginWorkItem pwiData = GetPluginWorkItemData(currentExecutionPlugin);

            if (pwiData != null)
            {
                // For the Letters, Numbers and Symbols headers, tags are removed by their tag
                // list; for every other header, they are removed by the work item's name.
                if (pwiData.Header == "Letters" || pwiData.Header == "Numbers" || pwiData.Header == "Symbols")
                {
                    AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.RemovePluginTags(pwiData.Tags);
                }
                else
                {
                    AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.RemoveCommonPluginTags(pwiData.Name);
                }
            }
        }

        /// <summary>
        /// Only the first configuration's Value is read. A null plugin, no configurations, a blank
        /// value, a null result or any exception, including a JSON parse error, returns null.
        /// </summary>
        public PluginWorkItem GetPluginWorkItemData(ExecutionPlugin executionPlugin)
        {
            PluginWorkItem PluginWorkItemData = null;
            try
            {
                if (executionPlugin == null)
                {
                    return PluginWorkItemData;
                }

                if (executionPlugin.Configurations == null || executionPlugin.Configurations?.Count < 1)
                {
                    return PluginWorkItemData;
                }

                string pluginValue = executionPlugin.Configurations[0]?.Value;

                if (string.IsNullOrWhiteSpace(pluginValue))
                {
                    return PluginWorkItemData;
                }

                ConfigBase config = JsonConvert.DeserializeObject<ConfigBase>(value: pluginValue);

                if (config == null)
                {
                    return PluginWorkItemData;
                }

                PluginWorkItemData = config.PluginWorkItemData;
            }
            catch (Exception)
            {
                PluginWorkItemData = null;
            }

            return PluginWorkItemData;
        }
    }
}
