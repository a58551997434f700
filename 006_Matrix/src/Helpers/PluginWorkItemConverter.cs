/*
 * Reads one field of a plugin's work-item description for a binding, chosen by the string
 * parameter. The data comes from deserializing the JSON in the plugin's first configuration entry
 * into ConfigBase. Text keys such as Name or Image return strings, and the Match keys return
 * bools. A value that is not an ExecutionPlugin, or a plugin with no configurations, passes
 * through unchanged.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Matrix.Shared.Models;
using System.Linq;

namespace Matrix.Helpers
{
    public class PluginWorkItemConverter : IValueConverter
    {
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

            // Only the Value of the first configuration is read, and it is parsed again on every
            // call.
            Shared.Plugins.ConfigBase pluginData = JsonConvert.DeserializeObject<Shared.Plugins.ConfigBase>(executionPlugin.Configurations[0].Value);

            if (pluginData.PluginWorkItemData != null)
            {
                // A null or unknown parameter matches no case and gives an empty string.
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
                    // MatchActionTypeConfig compares the ActionType text with "Config"; the other
                    // Match keys compare Name.
                    case "MatchActionTypeConfig":
                        return (pluginData.PluginWorkItemData.ActionType == "Config") ? true : false;
                    case "MatchWrite":
                        return (pluginData.PluginWorkItemData.Name == "Write") ? true : false;
                    case "MatchJumpToNext":
                        return (pluginData.PluginWorkItemData.Name == "JumpToNext") ? true : false;
                    case "MatchSay":
                        return (pluginData.PluginWorkItemData.Name == "Say") ? true : false;
                }
            }
            else
            {
                retValue = string.Empty;
            }

            return retValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
