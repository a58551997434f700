/*
 * Answers whether a part of the UI applies to a plugin work item, by comparing its WorkItemType
 * with the parameter "Auto", "Config" or "SubList". A Hybrid item counts for both "Auto" and
 * "SubList". A null value, a value of another type, or a parameter that is not a string or not one
 * of these names gives false. ConvertBack is not implemented.
 */
using System;
using Matrix.Shared.Utility;
using System.Globalization;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    public class WorkItemTypeVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool result = default(bool);

            if (value != null)
            {
                if (value is PluginWorkItem && parameter is string)
                {
                    PluginWorkItem wkItem = (PluginWorkItem)value;

                    switch ((string)parameter)
                    {
                        // For example, a Hybrid item gives true here and for "SubList", but false
                        // for "Config".
                        case "Auto":
                            if (wkItem.WorkItemType == PluginWorkItem.WorkItemTypeEnum.Auto || wkItem.WorkItemType == PluginWorkItem.WorkItemTypeEnum.Hybrid)
                            {
                                result = true;
                            }

                            break;

                        case "Config":

                            if (wkItem.WorkItemType == PluginWorkItem.WorkItemTypeEnum.Config)
                            {
                                result = true;
                            }

                            break;

                        case "SubList":
                            if (wkItem.WorkItemType == PluginWorkItem.WorkItemTypeEnum.SubList || wkItem.WorkItemType == PluginWorkItem.WorkItemTypeEnum.Hybrid)
                            {
                                result = true;
                            }

                            break;
                    }

                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
