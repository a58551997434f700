/*
 * Deserializes the JSON in an ExecutionPlugin's first configuration into ConfigBase and returns
 * the work-item field or bool test that the string parameter names. Besides the text fields, it
 * returns Erasable directly and offers Match keys for reading, writing and jumping items. A value
 * that is not a plugin, or a plugin without configurations, passes through unchanged. ConvertBack
 * also returns its input unchanged.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Xamarin.Forms;
using Matrix.Shared.Models;
using System.Linq;
using Matrix.Shared.Plugins;

namespace Matrix.Helpers
{
    public class PluginWorkItemDataRetrieverConverter : IValueConverter
    {
        public ConfigBase previousWorkitemData { get; private set; }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string retValue = string.Empty;

            if(!(value is ExecutionPlugin executionPlugin))
            {
                return value;
            }

            if (!executionPlugin.Configurations.Any())
            {
                return value;
            }

            ConfigBase pluginData = JsonConvert.DeserializeObject<Shared.Plugins.ConfigBase>(executionPlugin.Configurations[0].Value);

            if (pluginData.PluginWorkItemData != null)
            {
                switch (parameter as string)
                {
                    case "Name":
                        retValue = pluginData.PluginWorkItemData.Name;
                        break;
                    case "Description":
                        retValue = pluginData.PluginWorkItemData.Description;
                        break;
                    case "Image":
                        retValue = pluginData.PluginWorkItemData.ImagePath;
                        break;
                    case "Color":
                        retValue = pluginData.PluginWorkItemData.ItemColor;
                        break;
                    // Erasable is returned with the type that PluginWorkItemData declares for it,
                    // not as a string.
                    case "Erasable":
                        return pluginData.PluginWorkItemData.Erasable;
                    case "MatchActionTypeConfig":
                        // This is true for Config-type items, except JumpToNext, which has its own
                        // MatchJumpToNext key.
                        return (pluginData.PluginWorkItemData.WorkItemType == Shared.Utility.PluginWorkItem.WorkItemTypeEnum.Config && pluginData.PluginWorkItemData.Name != "JumpToNext") ? true : false;
                    case "MatchWrite":
                        return (pluginData.PluginWorkItemData.Name == "Write" ) ? true : false;
                    case "MatchJumpToNext":
                        return (pluginData.PluginWorkItemData.Name == "JumpToNext") ? true : false;
                    case "MatchReadSpecificText":
                        return (pluginData.PluginWorkItemData.Name == "ReadSpecificText") ? true : false;
                    // This is true for the five reading names. An item named ReadSpecificText
                    // gives true here and also for MatchReadSpecificText.
                    case "MatchRead":
                        return (
                            pluginData.PluginWorkItemData.Name == "Read" ||
                            pluginData.PluginWorkItemData.Name == "ReadAndHighlightWord" ||
                            pluginData.PluginWorkItemData.Name == "ReadAndHighlightPhrase" ||
                            pluginData.PluginWorkItemData.Name == "ReadCellText" ||
                            pluginData.PluginWorkItemData.Name == "ReadSpecificText"
                            ) ? true : false;
                }
            }
            else
            {
                retValue = string.Empty;
            }

            // The text cases end here, and so do an unknown parameter and missing
            // PluginWorkItemData; the last two give an empty string.
            return retValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
