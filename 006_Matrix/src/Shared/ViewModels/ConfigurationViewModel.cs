/*
 * Manages Configuration records on top of ViewModelBase and attaches each added one to the
 * execution plugin currently selected in the app-wide structure chain. When Add gets no item, it
 * creates one and names it after the current cell container. After the base add, it registers this
 * view model on the plugin view model, sets the plugin on Current and appends the result to the
 * plugin's Configurations. Any change to a configuration's Value property makes the execution
 * plugin view model refresh before the base handling runs.
 */
using FFImageLoading.Forms;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins.Contacts;
using Matrix.Shared.Plugins.Email;
using Matrix.Shared.Plugins.Multimedia;
using Matrix.Shared.Utility;
using Xamarin.Forms;
using Newtonsoft.Json;
using PCLStorage;
using System;
using System.Linq;
using Matrix.Shared.Plugins.Text;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Matrix.Shared.Plugins.Phone;

namespace Matrix.Shared.ViewModels
{
    public class ConfigurationViewModel : ViewModelBase<Configuration>
    {
        public EventHandler<(Configuration, string, string)> ConfigurationAdded;

        public EventHandler<(object, Configuration)> CreateNewExecutionWithConfiguration;

        public Configuration SelectedConfiguration;

        public ConfigurationViewModel()
        {
        }

         /// <summary>
         /// Passes the query, includes and NoSetCurrent straight to the base; NoSetCurrent defaults
         /// to false here, where the contents and controls view models default it to true.
         /// </summary>
         public ConfigurationViewModel(System.Linq.Expressions.Expression<Func<Configuration, bool>> query = null, Includes<Configuration> Includes = null, bool NoSetCurrent = false)
            : base(query, Includes, NoSetCurrent)
        {
        }

        public override void Load(object item = null, Action<object> OnCompleted = null)
        {
            base.Load(item, OnCompleted);
        }

        public override  Configuration Add(object item=null)
        {
            if (item == null)
            {
                // The naming step reads the chain down to the current cell container without null
                // checks, so it needs a current container to be set; a container named "Home"
                // yields "Configuration_Home".
                item = Create();
                (item as Configuration).Name = "Configuration_" + AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.Current.Name;
            }
            

            var result = base.Add(item);
            // The null-conditional chain skips all linking when any link is missing, so the
            // configuration is still added but stays attached to no plugin.
            if (AppViewModel.App.StructureViewModel?.VMGrids?.VMCellContainers?.VMCells?.VMExecutionPlugin?.Current != null)
            {
                // This view model becomes the plugin view model's configuration list before
                // Current.Plugin is set, so both point at the same plugin.
                AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.VMConfigurations = this;
                Current.Plugin = AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.Current;
                var configurations = AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.Current.Configurations;
                // The Contains check keeps a repeated Add of the same item from listing it twice;
                // a null Configurations list is left as it is rather than created.
                if (configurations != null && !configurations.Contains(result))
                {
                    configurations.Add(result);
                }
            }

            return result;
        }

        public override void OnItemPropertyChange(Configuration entity, string propertyName)
        {
            // Only the "Value" property triggers the refresh; the chain is dereferenced without
            // null checks, so a cells view model with an execution plugin view model must exist
            // when a Value changes.
            if (propertyName == "Value")
            {
               AppViewModel .App .StructureViewModel .VMGrids .VMCellContainers .VMCells .VMExecutionPlugin .Refresh();
            }
            base.OnItemPropertyChange(entity, propertyName);
        }
    }
}
