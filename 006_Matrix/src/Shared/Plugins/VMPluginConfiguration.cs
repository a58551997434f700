/*
 * A generic popup editor view model holds one plugin configuration as a typed object T and keeps
 * its JSON form in a Configuration entity. SetConfiguration prepares the Configuration, either as
 * a default from IConfigurationService or by deserializing an existing one. It stamps the calling
 * entity kind, the execute flag and the work item onto the typed value and serializes it back.
 * ShowPluginEditor runs that step, then Init, then opens the popup. SendConfiguration serializes
 * the edits into SelectedConfiguration, raises ConfigurationAdded with the old and new JSON, and
 * closes the popup. OnCurrentChange and CurrentValue_PropertyChanged keep Current.Value in step
 * with every property change, and the tag helpers maintain a cell's "-tag-" string.
 */
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using Matrix.Shared.Services;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Cell = Matrix.Shared.Models.Cell;
using Grid = Matrix.Shared.Models.Grid;
using Command = Xamarin.Forms.Command;

namespace Matrix.Shared.Plugins
{
    //you should call SendConfiguration method to save data and animate out sending view to semantic cell
    public class VMPluginConfiguration<T> : ConfigurationViewModel where T : ConfigBase, new()
    {
        private T _currentValue;

        //Data

        public object CallingEntity { get; set; }

        //Services

        public INavigationService NavigationService { get; }
        public IConfigurationService ConfigurationService { get; }

        //Commands

        public Command ClosePluginEditorViewCommand { get; set; }
        public Command SendConfigurationCommand { get; set; }

        /// <summary>
        /// Equality here is reference equality on the config object, so assigning the same instance
        /// again raises no change. The previous value is passed to OnPropertyChanged.
        /// </summary>
        public T CurrentValue
        {
            get => _currentValue;
            set
            {
                if(_currentValue != value)
                {
                    var oldValue = _currentValue;
                    _currentValue = value;
                    OnPropertyChanged(oldValue);
                }
            }
        }

        public VMPluginConfiguration(INavigationService navigationService, IConfigurationService configurationService)
        {
            NavigationService = navigationService;
            ConfigurationService = configurationService;
        }

        public override void Init()
        {
            base.Init();

            ClosePluginEditorViewCommand = new Command(ClosePluginEditorView);
            SendConfigurationCommand = new Command(SendConfiguration);
        }

        /// <summary>
        /// Returns the prepared Configuration, or null when either required argument is null or any
        /// step throws, for example JSON that does not deserialize to T. When conf is null, a
        /// default is generated for the plugin's ID and CurrentValue keeps whatever instance it
        /// already held. It is only replaced by new T() if it is null, so values left from an
        /// earlier call are carried into the new configuration.
        /// </summary>
        public virtual async Task<Configuration> SetConfiguration(ExecutionPlugin executionPluginEntity, PluginWorkItem workItemData, 
            object callingEntity, Func<Task> action = null, Configuration conf = null)
        {
            if (workItemData == null || executionPluginEntity == null)
                return null;

            try
            {

            if (conf == null)
            {
                conf = ConfigurationService.GenerateDefault(executionPluginEntity.ID);
            }
            else
            {
                    CurrentValue = JsonConvert.DeserializeObject<T>(conf.Value);
            }

            if (CurrentValue == null)
                CurrentValue = new T();

            // The optional action runs after CurrentValue exists and before the stamps and
            // serialization below, so anything it sets on CurrentValue ends up in conf.Value.
            if (action != null)
                await action();

            CallingEntity = callingEntity;

                // Any calling entity other than a Cell or Grid leaves CurrentValue.CallingEntity
                // at the value it already had.
                if (callingEntity is Cell)
                {
                    CurrentValue.CallingEntity = "Card";
                }
                else if (callingEntity is Grid)
                {
                    CurrentValue.CallingEntity = "Grid";
                }

                CurrentValue.IsExecute = true;
            CurrentValue.PluginWorkItemData = workItemData;

                // The serialized JSON now contains PluginWorkItemData, including its Erasable
                // flag, and PluginsManager later searches that text for the flag.
                conf.Value = JsonConvert.SerializeObject(CurrentValue);

            // SendConfiguration later writes into this same object, so SetConfiguration must have
            // succeeded before SendConfiguration is invoked.
            SelectedConfiguration = conf;

            return conf;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public virtual async Task ShowPluginEditor(ExecutionPlugin executionPlugin, PluginWorkItem pluginWorkItem, 
            object callingEntity, Func<Task> actionInSetConfiguration = null, Configuration configuration = null)
        {
            // The popup does not open when SetConfiguration returned null.
            if (await SetConfiguration(executionPlugin, pluginWorkItem, callingEntity, actionInSetConfiguration, configuration) == null)
                return;

            // The editor's commands (SendConfigurationCommand, ...) are made as it opens.
            Init();
                      await NavigationService.ShowRGPopupAsync(pluginWorkItem.NavigationTarget, this);
        }

        //Plugin EditorView

        public virtual void SendConfiguration()
        {
            // The previous JSON is captured before the overwrite so ConfigurationAdded can report
            // it alongside the new JSON.
            var oldValueConf = SelectedConfiguration.Value;

            SelectedConfiguration.Value = JsonConvert.SerializeObject(CurrentValue);

            ConfigurationAdded?.Invoke(this, (SelectedConfiguration, oldValueConf, SelectedConfiguration.Value));

            NavigationService.PopRGPopupAsync();
        }

        void ClosePluginEditorView(object parameter)
        {
            NavigationService.PopRGPopupAsync();
        }

        /// <summary>
        /// Appends each nonblank part of the dash-separated input as "-part-". For example,
        /// PluginTags "-a-" with input "b-c" becomes "-a--b--c-". Tags already present are appended
        /// again, and a null PluginTags is treated as empty by string concatenation.
        /// </summary>
        public void AddCellPluginTags(Cell cell, string pluginTags)
        {
            if (cell == null || String.IsNullOrWhiteSpace(pluginTags))
                return;

            //"-" is the separator; cell.PluginTags is a concatenation of "-tag-"
            var pluginTagsArray = pluginTags.Split('-');

            if (pluginTagsArray != null && (pluginTagsArray.Count() > 0))
            {
                var currentTags = cell.PluginTags;

                foreach (var pluginTag in pluginTagsArray)
                {
                    if (!String.IsNullOrWhiteSpace(pluginTag))
                    {
                        var pluginTagConcatenated = "-" + pluginTag + "-";

                        currentTags = currentTags + pluginTagConcatenated;
                    }
                }

                cell.PluginTags = currentTags;
            }
        }

        /// <summary>
        /// Splits both strings on '-' and keeps the set difference, rebuilding the string as
        /// "-tag-" pieces. Except also drops repeated tags. For example, "-a--b--a-" with input "b"
        /// gives "-a-".
        /// </summary>
        public void RemoveCellPluginTags(Cell cell, string pluginTags)
        {
            if (cell == null || String.IsNullOrWhiteSpace(cell?.PluginTags))
                return;

            //"-" is the separator; cell.PluginTags is a concatenation of "-tag-"
            var pluginTagsArray = pluginTags.Split('-');

            var tagsWeKeep = cell.PluginTags.Split('-').Except(pluginTagsArray);

            string newTags = "";

            foreach (var tag in tagsWeKeep)
            {
                if (!String.IsNullOrWhiteSpace(tag))
                {
                    newTags = newTags + "-" + tag + "-";
                }
            }

            cell.PluginTags = newTags;
        }

        /// <summary>
        /// Drops every tag that contains the given text anywhere, not only exact matches. For
        /// example, "-mail1--web--mail2-" with "mail" becomes "-web-". Unlike RemoveCellPluginTags,
        /// repeated surviving tags are kept.
        /// </summary>
        public void RemoveCommonCellPluginTags(Cell cell, string tagsCommonSubstring)
        {
            if (String.IsNullOrWhiteSpace(tagsCommonSubstring))
                return;

            if (cell == null)
                return;

            if (String.IsNullOrWhiteSpace(cell.PluginTags))
                return;

            var selectedTagsArray = cell.PluginTags.Split('-');

            string newTags = "";

            foreach (var tag in selectedTagsArray)
            {
                if (!String.IsNullOrWhiteSpace(tag) && !tag.Contains(tagsCommonSubstring))
                {
                    newTags = newTags + "-" + tag + "-";
                }
            }

            cell.PluginTags = newTags;
        }

        /// <summary>
        /// The handler is detached from the old typed value before the base switches Current, so
        /// edits to a previous configuration stop writing into the new one. Blank JSON is first
        /// replaced by serialized new T(). If deserialization throws, Current.Value is reset to
        /// that default JSON and read again. The handler is then attached to whatever CurrentValue
        /// results.
        /// </summary>
        public override void OnCurrentChange(Configuration oldValue, Configuration newValue)
        {
            if (oldValue != null && CurrentValue != null)
            {
                CurrentValue.PropertyChanged -= CurrentValue_PropertyChanged;
            }

            base.OnCurrentChange(oldValue, newValue);

            if (Current != null)
                if (String.IsNullOrWhiteSpace(Current.Value))
                    Current.Value = JsonConvert.SerializeObject(new T());

            try
            {
                CurrentValue = (Current == null || (String.IsNullOrWhiteSpace(Current.Value))) ? new T() : JsonConvert.DeserializeObject<T>(Current.Value);
            }
            catch
            {
                var defaultValue = JsonConvert.SerializeObject(new T());
                Current.Value = defaultValue;
                CurrentValue = (Current == null || (String.IsNullOrWhiteSpace(Current.Value))) ? new T() : JsonConvert.DeserializeObject<T>(Current.Value);
            }

            CurrentValue.PropertyChanged += CurrentValue_PropertyChanged;
        }

        /// <summary>
        /// Each property change reserializes the whole object, so Current.Value always holds the
        /// latest state of CurrentValue.
        /// </summary>
        protected virtual void CurrentValue_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (Current != null)
                Current.Value = JsonConvert.SerializeObject(CurrentValue);
        }
    }
}
