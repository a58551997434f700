/*
 * Manages the cells of a cell container: it loads each cell's contents, execution plugins and
 * their configurations through repositories, deletes a cell together with those children, and
 * keeps jump-to-next-card execution plugins in step as cells are added or removed. Add, DeleteItem
 * and DeleteById end by calling RecalculateJumpToNextCard. That method saves the container, picks
 * reverse or normal mode from the cells' JumpType values and hands off to CalculateJump, which in
 * normal mode goes on to UpdateNoReverse. Jump plugins and their configurations are created
 * through the VMExecutionPlugin chain reached from AppViewModel.App.StructureViewModel. The last
 * four methods edit the current cell's PluginTags string, where each tag is stored wrapped in
 * dashes.
 */
using Autofac;
using Matrix.DataAccess;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins.Jump;
using Matrix.Shared.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Cell = Matrix.Shared.Models.Cell;

namespace Matrix.Shared.ViewModels
{
    public class CellViewModel: ViewModelBaseIplugin<Cell>
    {
        /// <summary>
        /// Repositories are resolved from the Autofac container in every constructor. Refresh and
        /// UpdateNoReverse use them to read plugins, configurations and contents straight from
        /// storage, without going through the child view models.
        /// </summary>
        private IGenericRepository<ExecutionPlugin> executionPluginRepository;
        private IGenericRepository<Configuration> configurationsRepository;
        private IGenericRepository<Content> contentsRepository;

        private ContentsViewModel _VMContents;
        public ContentsViewModel VMContents
        {
            get { return _VMContents; }
            set
            {
                if (_VMContents == value)
                    return;

                var oldValue = _VMContents;
                _VMContents = value;
                // CallerMemberName fills in "VMContents" as the property name, so only the old
                // value has to be passed.
                OnPropertyChanged(oldValue);
            }
        }

        private Models.Plugin CurrentJumpPlugin
        {
            get
            {
                // The plugin is looked up by its full type name on every access, so it follows
                // whatever the plugin list currently holds and is null when no such plugin is
                // loaded.
                return AppViewModel.App.PluginViewModel.Items.FirstOrDefault(p => p.Name == "Matrix.Shared.Plugins.Jump.JumpPlugin");
            }
        }

        public bool CanAddJumpPlugin
        {
            get
            {
                // The result is false when there is no current cell, because null never equals
                // JumpTypeEnum.None.
                return Current?.JumpType == JumpTypeEnum.None;
            }
        }

        private Plugins.ConfigBase ConfigBaseInstance { get; set; }

        /// <summary>
        /// Parameterless form: there is no query, Contents is eager-loaded, and NoSetCurrent is
        /// false, so the base class may select a current item.
        /// </summary>
        public CellViewModel() : base(null, new Includes<Cell>(b => b.Contents), false)
        {
	        executionPluginRepository = App.Container.Resolve<IGenericRepository<ExecutionPlugin>>();
	        configurationsRepository = App.Container.Resolve<IGenericRepository<Configuration>>();
	        contentsRepository= App.Container.Resolve<IGenericRepository<Content>>();
        }
        public CellViewModel(System.Linq.Expressions.Expression<Func<Cell, bool>> query = null, Includes<Cell> Includes = null, bool NoSetCurrent = true) : base(query, Includes, NoSetCurrent)
        {
	        executionPluginRepository = App.Container.Resolve<IGenericRepository<ExecutionPlugin>>();
	        configurationsRepository = App.Container.Resolve<IGenericRepository<Configuration>>();
	        contentsRepository= App.Container.Resolve<IGenericRepository<Content>>();
        }

        public CellViewModel(ViewModelBaseIplugin<Cell> ViewModel) : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {
	        executionPluginRepository = App.Container.Resolve<IGenericRepository<ExecutionPlugin>>();
	        configurationsRepository = App.Container.Resolve<IGenericRepository<Configuration>>();
	        contentsRepository= App.Container.Resolve<IGenericRepository<Content>>();
        }
        public override void Init()
        {
            // The query x => false makes the new contents view model start empty. Its NoSetCurrent
            // flag is taken from the app-wide cells' contents view model when that chain exists,
            // and from this view model otherwise.
            if (VMContents == null)
                VMContents = new ContentsViewModel(x => false, null, AppViewModel.App.StructureViewModel?.VMGrids?.VMCellContainers?.VMCells?.VMContents?.NoSetCurrent ?? NoSetCurrent);
            base.Init();
        }

        public override void OnCurrentChange(Cell oldValue, Cell newValue)
        {
            if (newValue != null)
            {
                // The default name for the next cell counts the existing items plus one, so with 3
                // items it is "Scheda 4". If Items is null, the sum is null and only the prefix
                // remains.
                Default.Name = "Scheda " + (Items?.Count + 1);
                if (VMContents == null)
                    VMContents = new ContentsViewModel(x => false,null, false);
                // The contents query is narrowed to the newly selected cell. The result is then
                // copied into Current.Contents so that the cell entity carries its own contents.
                VMContents.Query = x => x.Cell_ID == newValue.ID;
                VMContents.NoSetCurrent = false;
                VMContents.Load();

                if (VMContents?.Items != null)
                    Current.Contents = new TableSource<Content>(VMContents.Items);
            }
            base.OnCurrentChange(oldValue, newValue);
        }

		public override async void Refresh(object item = null)
		{
			base.Refresh(item);
	            // Runs after the base refresh. For each cell it replaces ExecutionPlugins with the
	            // repository's rows for that cell's ID, then starts a configuration load for each
	            // of those plugins.
	            foreach (var cell in Items)
	            {
		            var executionPlugins = await executionPluginRepository.SearchAsync(ex => ex.Entity_ID == cell.ID);
		            cell.ExecutionPlugins = new TableSource<ExecutionPlugin>(executionPlugins);
		            cell.ExecutionPlugins.ToList().ForEach(async ex =>
		            {
			            var configurations = await configurationsRepository.SearchAsync(co => co.ExecutionPlugin_ID == ex.ID);
			            ex.Configurations = new TableSource<Configuration>(configurations);
		            });
	            }
		}
		
        #region specific VM methods

		public bool CheckForPendingExecutionPlugins()
		{
			// Returns true as soon as the repository holds any locally tracked execution plugin
			// entity.
			var executionPlugins = executionPluginRepository.GetLocalEntities();
			return executionPlugins.Any();
		}

		public async Task<List<ExecutionPlugin>> GetPendingExecutionPlugins()
		{
			var dbExecutionPlugins= await executionPluginRepository.GetAllAsync();
			var localExecutionPlugins= executionPluginRepository.GetLocalEntities().ToList();
			// Pending means present locally but absent from the stored set. Except compares
			// elements by the ExecutionPlugin type's own equality, and it also drops duplicates.
			return localExecutionPlugins.Except(dbExecutionPlugins).ToList();
		}
        public override void OnPropertyChanged(object oldValue, [CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(oldValue, propertyName);
        }

        #endregion

        #region overrides

        public override void DeleteItem(object item = null)
        {
            // With no argument, the current cell is the one deleted.
            Cell entity = item != null ? (Cell)item: Current;
            // The cell's contents are loaded and copied into a list before the cell is deleted.
            // The list is deleted only after base.DeleteItem.
            VMContents.Load(x => x.Cell_ID == entity.ID);
            var itemsC = VMContents.Items.ToList();
            entity.ExecutionPlugins = VMExecutionPlugin.Items;
            // Every configuration of an execution plugin is deleted before the plugin itself.
            entity.ExecutionPlugins.ToList().ForEach(e =>
            {
	            e.Configurations.ToList().ForEach(co => { VMExecutionPlugin.VMConfigurations.Delete(co); });
	            VMExecutionPlugin.Delete(e);
            });
            
            if(entity != null)
                AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.Current?.Cells.Remove(entity);
            
            base.DeleteItem(entity);
            VMContents.DeleteItems(itemsC);
            // Deleting a cell changes which cell is last, so jump plugins are recalculated.
            RecalculateJumpToNextCard("CardRemoved");
        }

        public void defaultAdd(object item = null)
        {
            base.Add(item);
        }

		public override async void DeleteById(string id)
		{
			string confirmationWarning = string.Empty;
			// A warning appears only when exactly two cells exist. If the user answers "OK", the
			// method returns without deleting; with any other cell count the string stays empty
			// and deletion goes ahead.
			if (this.Items.Count == 2)
			{
				confirmationWarning = await ExtensionCommand.CallAsync<string>(Commands.DisplayAlert, "Warning: Cell folder items count cannot be less than 2!", null, null, new[] { "OK" });
			}

			if (confirmationWarning == "OK")
				return;

			// Contents are loaded by the given id and deleted first. Then the execution plugins
			// held by the child view model are deleted, each one after its configurations, and
			// only then the cell.
			VMContents.Load(x => x.Cell_ID == id);
            var itemsC = VMContents.Items.ToList();
            VMContents.DeleteItems(itemsC);
            Current.ExecutionPlugins = VMExecutionPlugin.Items;
            Current.ExecutionPlugins.ToList().ForEach(e =>
            {
	            e.Configurations.ToList().ForEach(co => { VMExecutionPlugin.VMConfigurations.Delete(co); });
	            VMExecutionPlugin.Delete(e);
            });
            base.DeleteById(id);
            RecalculateJumpToNextCard("CardRemoved");
        }

        public override Cell Create(bool canGenerateId = true)
        {
            return base.Create(canGenerateId);
        }

        public override Cell Add(object item = null)
        {
            base.Add(item);
            // The container's cell list is rebuilt from Items after every add, so the container
            // and this view model show the same cells.
            AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.Current.Cells = new TableSource<Cell>(Items);
            if (Items.Any())
            {
                // The default content is tied to the last item's ID and named after the current
                // content count, so with 2 contents it becomes "Content 2".
                VMContents.Default = new Content { Cell_ID = Items.LastOrDefault().ID, Name = "Content " + VMContents.Items?.Count, ContentType = "Matrix.View.Controls.IControls.TextImage.TextImage"};
                if (VMContents.CanAdd())
                {
                    // Jump recalculation runs only when the contents view model allows the add.
                    // When it refuses, the new cell gets no content and jumps are left as they
                    // were.
                    Current.Contents = new TableSource<Content>() { VMContents.Add() };
                    RecalculateJumpToNextCard("CardAdded");
                }
            }
            return Current;
        }
        public override void OnItemPropertyChange(Cell entity, string propertyName)
        {
            base.OnItemPropertyChange(entity, propertyName);
        }

        #endregion

        public void RecalculateJumpToNextCard(string collectionEvent)
        {
	        bool reverse = false;
	        // Nothing is done for an empty event name or when at most one cell exists, since a
	        // jump needs a next card.
	        if (string.IsNullOrEmpty(collectionEvent) || this.Items.Count <= 1)
		        return;
            
	        var reverseJumpCount = this.Items.Count(c => c.JumpType == JumpTypeEnum.ToNextCardWithReverse);
	        var normalJumpCount = this.Items.Count(c => c.JumpType == JumpTypeEnum.ToNextCard);

	        // Recalculation happens only if some cell already uses a jump. Reverse mode wins as
	        // soon as at least one cell has ToNextCardWithReverse, even if others use ToNextCard.
	        if (reverseJumpCount <= 0 && normalJumpCount <= 0) 
		        return;

	        if (reverseJumpCount > 0)
		        reverse = true;

	        // The jump plugin is selected app-wide and the container is saved before any jump
	        // plugins are added or deleted.
	        AppViewModel.App.PluginViewModel.Current = CurrentJumpPlugin;
	        AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.SaveCommand.Execute(null);
	        
            // The three known event names all reach CalculateJump. Any other name stops here after
            // the save has already run.
            if (collectionEvent == "CardAdded")
            {
                CalculateJump(reverse, collectionEvent);
                return;
            }

            if (collectionEvent == "CardRemoved")
            {
                CalculateJump(reverse, collectionEvent);
                return;
            }

            if (collectionEvent == "CardSwapped")
            {
                CalculateJump(reverse, collectionEvent);
                return;
            }
        }

        public void CalculateJump(bool reverse, string collectionEvent)
        {
            if (reverse && collectionEvent == "CardAdded")
            {
                // Cells are ordered by ZIndex, so the last card is the one with the highest
                // ZIndex. If that cell already has the jump plugin, nothing changes.
                var localCells= Items.OrderBy(i=>i.ZIndex);
                if(localCells.Last().ExecutionPlugins.Any(ex => ex.Plugin_ID  == CurrentJumpPlugin.ID))
                    return; // Plugin still in lastCard, exit
                var lastCardCell = localCells.Last();

				// A new execution plugin is added for the last card, then one configuration. The
				// configuration at index 0 receives the serialized reverse JumpConfiguration.
				AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.Add(lastCardCell);

				// configurazione per reverse
				JumpConfiguration config = GenerateJumpToNextConf(true);
				AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.VMConfigurations.Add();
				
				AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.VMConfigurations.Items[0].Value =
					JsonConvert.SerializeObject(config);

				lastCardCell.JumpType = JumpTypeEnum.ToNextCardWithReverse;
				
                return;
            }

            if (reverse && collectionEvent == "CardRemoved")
            {
				// After a removal in reverse mode, ZIndexes are updated through MessagingCenter
				// and no plugins are touched here.
				MessagingCenter.Send<CellViewModel>(this, "UpdateZIndexes");
				return;
            }

            if (reverse && collectionEvent == "CardSwapped")
            {
                return;
            }

            // In normal mode, additions, removals and any other event all end in UpdateNoReverse.
            // Removals first send the ZIndex update message.
            if (!reverse && collectionEvent == "CardAdded")
            {
                // Update
                UpdateNoReverse();
                
                return;
            }
            
            if (!reverse && collectionEvent == "CardRemoved")
            {
                // Update
				MessagingCenter.Send<CellViewModel>(this, "UpdateZIndexes");
                UpdateNoReverse();
                return;
            }

            UpdateNoReverse();
        }

        public async void UpdateNoReverse()
        {
				try
		        {
			        // Each cell's plugins, configurations and contents are reloaded from the
			        // repositories and awaited in turn. The checks below therefore run against
			        // stored state rather than the in-memory lists.
			        foreach (var cell in Items)
			        {
				        var executionPlugins = await executionPluginRepository.SearchAsync(ex => ex.Entity_ID == cell.ID);
				        var contents = await contentsRepository.SearchAsync(co => co.Cell_ID== cell.ID);
				        cell.ExecutionPlugins = new TableSource<ExecutionPlugin>(executionPlugins);
				        // The configurations are loaded and awaited one execution plugin at a
				        // time, so they are set before the loop below reads them.
				        foreach (var ex in cell.ExecutionPlugins.ToList())
				        {
					        var configurations = await configurationsRepository.SearchAsync(co => co.ExecutionPlugin_ID == ex.ID);
					        ex.Configurations = new TableSource<Configuration>(configurations);
				        }
				        cell.Contents = new TableSource<Content>(contents);
			        }
			        var orderedItems = new List<Cell>();
			        Items.ToList().ForEach(i=>orderedItems.Add(i));
			        orderedItems =orderedItems.OrderBy(c=>c.ZIndex).ToList();
			        // Every cell except the last gets a ToNextCard jump if it has none. For
			        // example, with ZIndexes 0, 1 and 2 the loop visits the first two cells, and
			        // the last card is handled afterwards.
			        for (int i = 0; i < orderedItems.Count - 1; i++)
			        {
				        var localCell = orderedItems.ElementAt(i);
				        if (!localCell.ExecutionPlugins.Any(ex => ex.Plugin_ID == CurrentJumpPlugin.ID))
				        {
					        AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.Add(localCell);

					        JumpConfiguration config = GenerateJumpToNextConf(false);
					        AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.VMConfigurations.Add();

					        AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.VMConfigurations.Items[0].Value =
						        JsonConvert.SerializeObject(config);
					        localCell.JumpType = JumpTypeEnum.ToNextCard;

					        // Saving after each added plugin persists it before the next cell is
					        // examined.
					        AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.Save();
				        }
			        }

			        var lastCell = orderedItems.LastOrDefault();

			        // A null last cell means Items is empty; pending changes are still saved.
			        if (lastCell == null)
			        {
				        AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin
					        .Save();
				        return;
			        }

			        // SingleOrDefault throws when a cell holds more than one jump plugin. That
			        // exception ends in the catch block below and is shown in an alert.
			        var lastCardJumpPlugin = lastCell.ExecutionPlugins.SingleOrDefault(ex => ex.Plugin_ID == CurrentJumpPlugin.ID);

			        if (lastCardJumpPlugin == null)
				        return;

			        // The jump type is read from the first configuration's JSON value, because the
			        // last card's stored plugin may hold either jump kind.
			        var deserializedConfig =
				        JsonConvert.DeserializeObject<JumpConfiguration>(lastCardJumpPlugin.Configurations[0].Value);

			        JumpType jumpType = deserializedConfig.JumpInfo.JumpType;
			        switch (jumpType)
			        {
				        // A normal jump on the last card has no next card to go to. The cell is
				        // made current, its JumpType is reset and the plugin is deleted and saved;
				        // a reverse jump is kept.
				        case Plugins.Jump.JumpType.ToNextCard:
					        lastCell.JumpType = JumpTypeEnum.None;
					        AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.Current = lastCell;
					        AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin
						        .Delete(lastCardJumpPlugin);
					        AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin
						        .Save();
					        break;
				        default:
					        AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin
						        .Save();
					        break;
			        }

			        return;
		        }
		        catch (Exception e)
		        {
			        // Any failure while loading, deserializing or saving is reported to the user
			        // as an alert carrying the exception message.
			        await ExtensionCommand.CallAsync<string>(Commands.DisplayAlert, "Some error occurred while recalculating jump! " + e.Message, null, null, new[] { "OK" });
		        }
        }
        


        /// <summary>
        /// The reverse flag sets both JumpInfo.JumpType and JumpInfo.Reverse, so the two fields
        /// always agree. Every other field is fixed for the JumpToNext action.
        /// </summary>
        private JumpConfiguration GenerateJumpToNextConf(bool reverse)
        {
	        return new JumpConfiguration
	        {
		        IsExecute = true,
		        JumpInfo = new JumpInfo
		        {
			        JumpType = reverse ? Plugins.Jump.JumpType.ToNextCardWithReverse : Plugins.Jump.JumpType.ToNextCard,
			        Reverse = reverse
		        },
		        PluginWorkItemData = new PluginWorkItem
		        {
					ActionType = "JumpToNext",
					ActionValue = null,
					Description = "JumpPlugin JumpToNext Description",
					Header = "Jumps",
					ImagePath = "Jumps.JumpToNextBig.png",
					ImagePath2 = "Jumps.JumpToNextBig.png",
					IsControl = false,
					ItemColor = "#16bf6c",
					Name = "JumpToNext",
					NavigationTarget ="Matrix.View.Plugins.Jump.JumpToNextEditorView",
					PluginConfigurationViewModel ="Matrix.Shared.Plugins.Jump.JumpPluginConfigurationViewModel",
					PluginNamespace = null,
					WorkItemType = PluginWorkItem.WorkItemTypeEnum.Config
		        }
	        };
        }

        public void RemovePluginTags( string pluginTags)
        {
            // if current is null exit;
            if (Current == null || string.IsNullOrWhiteSpace(Current?.PluginTags))
                return;
            // Assuming pluginTags is in the format xxx-yyy-aaa, I have string[] = {"xxx","yyy","aaa"}
            string[] arrPluginTags = pluginTags.Split('-');

            // Assuming item.PluginTags is in the format xxx-yyy-aaa-bbb, I have string[] = {"xxx","yyy","aaa","bbb"}
            string[] arrCellPluginTags = Current.PluginTags.Split('-');

            // Set Difference between the cell plugin tags and the removed plugins tags;
            IEnumerable<string> resultArray = arrCellPluginTags.Except(arrPluginTags);

            // loop to compose the new cell plugin tags substring '-' separated
            string result = "";
            // Because stored tags are wrapped as "-a-", splitting gives empty strings, which are
            // skipped here. For example, "-a--b--c-" minus "b" becomes "-a--c-". Except also
            // collapses a repeated tag into one.
            foreach (string arrCellPluginTag in resultArray)
            {
                if (!string.IsNullOrWhiteSpace(arrCellPluginTag))
                    result += "-" + arrCellPluginTag + "-";
            }

            // assign the value
            Current.PluginTags = result;
        }

        /// <summary>
        /// Removes every tag that contains the given substring anywhere. For example,
        /// "-jump1--jump2--text-" with "jump" becomes "-text-".
        /// </summary>
        public void RemoveCommonPluginTags(string tagsCommonSubstring)
        {
            if (string.IsNullOrWhiteSpace(tagsCommonSubstring))
                return;
            if (Current == null)
                return;
            if (string.IsNullOrWhiteSpace(Current.PluginTags))
                return;

            // Remove all the elements in the list that contain tagsCommonSubstring

            // Assuming item.PluginTags is in the format xxx-yyy-aaa-bbb, I have string[] = {"xxx","yyy","aaa","bbb"}
            string[] arrCellPluginTags = Current.PluginTags.Split('-');

            string resultPluginTags = "";
            // Each kept tag is written back wrapped in dashes, the same form AddPluginTag
            // produces.
            foreach (string arrCellPluginTag in arrCellPluginTags)
            {
                if (!string.IsNullOrWhiteSpace(arrCellPluginTag) && !arrCellPluginTag.Contains(tagsCommonSubstring))
                    resultPluginTags += "-" + arrCellPluginTag + "-";
            }

            // assign the value
            Current.PluginTags = resultPluginTags;
        }

        public void AddPluginTags(string pluginTags)
        {
            if (string.IsNullOrWhiteSpace(pluginTags))
                return;
            // string xxx-yyy-zzz => {xxxx, yyyy, zzzz}
            string[] plugins = pluginTags.Split('-');

            // examine the pluginTags for all the substrings same and different and
             // compose a result to add
            if (plugins != null && plugins.Count() > 0)
            {
                // New tags are appended to the existing string. Presence is tested on the
                // dash-wrapped form "-tag-", so "ab" is not taken as already present when only
                // "-abc-" is stored.
                var result = Current.PluginTags;
                foreach (string plugin in plugins)
                {
                    if (!string.IsNullOrWhiteSpace(plugin))
                    {
                        string tag = "-"+plugin+"-";
                        if (!(Current?.PluginTags?.Contains(tag) ?? false))
                            result += tag;
                    }
                }
                Current.PluginTags = result;
            }
        }

        public void AddPluginTag(string pluginTag)
        {
            if (string.IsNullOrWhiteSpace(pluginTag))
                return;
            string substr = pluginTag;
            // The tag is wrapped in dashes if it is not already, so "jump" becomes "-jump-". It is
            // appended only when that exact wrapped form is absent, and appending to null
            // PluginTags yields just the new tag.
            if (substr.FirstOrDefault()!='-')
                substr= "-" + substr;
            if (substr.LastOrDefault() != '-')
                substr = substr + "-";
            if (!(Current.PluginTags?.Contains(substr) ?? false))
                Current.PluginTags += substr;
        }
    }
}
