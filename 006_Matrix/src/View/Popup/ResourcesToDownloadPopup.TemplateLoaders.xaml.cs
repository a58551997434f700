/*
 * Builds in code the item templates for the popup's resource list: a group template produces an
 * accordion whose header checkbox sends the group's Name to group commands on the popup's binding
 * context, and whose body lists the group's resources using a per-resource checkbox template. Both
 * loaders hold the same parentValues and root, which the group loader copies into the resource
 * loader. This means every style lookup follows one chain: the parent values, then the popup's
 * resources, then the application's resources. Styles are resolved each time a template creates
 * content, so a missing key fails at that moment.
 */
using System;
using System.Collections.Generic;
using Matrix.View.Controls;
using Matrix.View.Controls.SourceableLayouts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.BehaviorsPack;

namespace Matrix.View.Popup;

public partial class ResourcesToDownloadPopup : PopupPage
{
    /// <summary>
    /// Builds one resource group: a header box whose ticking checks or unchecks the whole group, over the group's
    /// resources, shown once the header is tapped open. The group's binding context supplies Name and Assets.
    /// </summary>
    private sealed class AssetGroupTemplateLoader
    {
        internal object[] parentValues;
        internal ResourcesToDownloadPopup root;

        internal object LoadDataTemplate()
        {
            // The resource loader is created first for two jobs: its FindStaticResource styles the
            // header, and its LoadDataTemplate becomes the item template of the asset list.
            var assetTemplateLoader = new TemplateLoaders.ResourceCheckBoxTemplate { parentValues = parentValues, root = root };
            DCheckBox groupCheckBox = new DCheckBox
            {
                Style = (Style)assetTemplateLoader.FindStaticResource("CheckBoxStyle"),
                TextStyle = (Style)assetTemplateLoader.FindStaticResource("BoldText")
            };
            groupCheckBox.SetBinding(DCheckBox.TextProperty, "Name");
            // One behavior is added per event. Checked runs CheckAssetsByGroupCommand and
            // Unchecked runs UncheckAssetsByGroupCommand, and both pass the group Name.
            foreach (var (eventName, command) in new[] { ("Checked", "CheckAssetsByGroupCommand"), ("Unchecked", "UncheckAssetsByGroupCommand") })
            {
                EventToCommandBehavior behavior = new EventToCommandBehavior();
                // Giving the popup as the source resolves the command against the popup's
                // BindingContext instead of the group item. The parameter binding on the next line
                // has no explicit source.
                behavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("BindingContext." + command, source: root));
                behavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, "Name");
                behavior.SetValue(ReceiveNotificationBehavior<VisualElement, EventArgs>.EventNameProperty, eventName);
                groupCheckBox.Behaviors.Add(behavior);
            }

            // The left margin of 35 indents each resource under its group header.
            SourceableStackLayout assetsLayout = new SourceableStackLayout { Margin = new Thickness(35, 0, 0, 0) };
            assetsLayout.SetBinding(SourceableStackLayout.ItemsSourceProperty, "Assets");
            // The DataTemplate calls LoadDataTemplate once per asset, so every resource gets its
            // own checkbox, behaviors and trigger.
            assetsLayout.ItemTemplate = new DataTemplate(assetTemplateLoader.LoadDataTemplate);
            return new AccordionLayout { HeaderContent = groupCheckBox, Content = assetsLayout };
        }
    }

    private sealed partial class TemplateLoaders
    {
        /// <summary>
        /// Creates one resource's checkbox, bound to the item's IsChecked, IsEnabled and Name, with
        /// command behaviors that target the popup element named "Page".
        /// </summary>
        internal sealed class ResourceCheckBoxTemplate
        {
            internal object[] parentValues;
            internal ResourcesToDownloadPopup root;

            internal object LoadDataTemplate()
            {
                DCheckBox checkBox = new DCheckBox();
                checkBox.SetBinding(DCheckBox.IsCheckedProperty, "IsChecked");
                checkBox.SetBinding(VisualElement.IsEnabledProperty, "IsEnabled");
                checkBox.Style = (Style)FindStaticResource("CheckBoxStyle");
                checkBox.SetBinding(DCheckBox.TextProperty, "Name");
                checkBox.TextStyle = (Style)FindStaticResource("Text");

                // The element is looked up by name in the popup's name scope, and its
                // BindingContext supplies the command for both behaviors below.
                object page = root.FindByName<object>("Page");

                // EventNameProperty selects which checkbox event the behavior listens to. Here it
                // is Checked, and the resource Name is passed as the command parameter.
                EventToCommandBehavior checkedBehavior = new EventToCommandBehavior();
                checkedBehavior.SetBinding(
                    EventToCommandBehavior.CommandProperty,
                    new Binding("BindingContext.CheckSingleResourceCommand", source: page));
                checkedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, "Name");
                checkedBehavior.SetValue(
                    ReceiveNotificationBehavior<VisualElement, EventArgs>.EventNameProperty,
                    "Checked");
                checkBox.Behaviors.Add(checkedBehavior);

                EventToCommandBehavior uncheckedBehavior = new EventToCommandBehavior();
                uncheckedBehavior.SetBinding(
                    EventToCommandBehavior.CommandProperty,
                    new Binding("BindingContext.CheckSingleResourceCommand", source: page));
                uncheckedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, "Name");
                uncheckedBehavior.SetValue(
                    ReceiveNotificationBehavior<VisualElement, EventArgs>.EventNameProperty,
                    "Unchecked");
                checkBox.Behaviors.Add(uncheckedBehavior);

                // While IsEnabled is false, opacity is 0.7. When the checkbox is enabled again,
                // the trigger's setter is undone and the earlier opacity returns.
                Trigger disabledTrigger = new Trigger(typeof(DCheckBox))
                {
                    Property = VisualElement.IsEnabledProperty,
                    Value = false
                };
                disabledTrigger.Setters.Add(new Setter
                {
                    Property = VisualElement.OpacityProperty,
                    Value = 0.7
                });
                checkBox.Triggers.Add(disabledTrigger);

                return checkBox;
            }

            /// <summary>
            /// Returns the first match in this order: each parentValues entry (a VisualElement's
            /// Resources, or the entry itself when it is a ResourceDictionary), then the popup's
            /// Resources, then Application.Current's Resources. For example, if "CheckBoxStyle" is
            /// defined on both the popup and the application, the popup's value wins.
            /// </summary>
            internal object FindStaticResource(string key)
            {
                // A null parentValues skips straight to the popup's own resources.
                if (parentValues != null)
                {
                    foreach (object parent in parentValues)
                    {
                        if (parent is VisualElement element
                            && element.Resources != null
                            && element.Resources.TryGetValue(key, out object elementValue))
                        {
                            return elementValue;
                        }

                        if (parent is ResourceDictionary dictionary
                            && dictionary.TryGetValue(key, out object dictionaryValue))
                        {
                            return dictionaryValue;
                        }
                    }
                }

                if (root != null
                    && root.Resources != null
                    && root.Resources.TryGetValue(key, out object rootValue))
                {
                    return rootValue;
                }

                if (Application.Current?.Resources != null
                    && Application.Current.Resources.TryGetValue(key, out object applicationValue))
                {
                    return applicationValue;
                }

                // If no level holds the key, the template fails here instead of returning null, so
                // callers never cast a null to Style.
                throw new KeyNotFoundException("StaticResource not found for key " + key);
            }
        }
    }
}
