/*
 * A generic base view model for list-item controls, each of which shows one Content whose
 * configuration T records the bound item and whether it was set automatically or by the user. The
 * bound item comes either from the user-settings list, by the content's position among list-item
 * contents, or from a message dictionary keyed by content ID. Concrete preview view models are
 * mapped to plugin category and execution-plugin work items. AddDefaultPlugin then installs those
 * on the current cell through the helper's plugin management view model. Init subscribes to
 * messaging after base initialisation, and Dispose unsubscribes before base disposal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using Xamarin.Forms;


using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Matrix.Shared.Plugins;
using Cell = Matrix.Shared.Models.Cell;

namespace Matrix.View.Controls.IControls
{
    public class ListItemIControlViewModelBase<T> : VMPluginContent<T> where T : ListItemIControlConfiguration, new()
    {

        /// <summary>
        /// Shared helper that supplies the ordered list-item contents, the settings list, the
        /// current cell and plugin management. Init and AddDefaultPlugin check it for null.
        /// SetStartingAutoConfiguration and OnCurrentChange dereference it directly, so it must be
        /// assigned before those run.
        /// </summary>
        public IControlHelperBase IControlHelperBase { get; set; }

        /// <summary>
        /// The content selected app-wide, read through the chain of structure view models; it is
        /// null as soon as any link in the chain is null. AddDefaultPlugin compares Current with it
        /// by reference, while AddDefaultPluginFromEditor compares them by ID.
        /// </summary>
        public Content CurrentContent => AppViewModel.App?.StructureViewModel?.VMGrids?.VMCellContainers?.VMCells?.VMContents?.Current;
        public Cell Cell => Current?.Cell;
        public CellContainer CellContainer => Current?.Cell?.CellContainer;

        /// <summary>
        /// Passed by AddDefaultPluginFromEditor into AddDefaultPlugin, which returns at once unless
        /// both are non-null.
        /// </summary>
        public PluginWorkItem CurrentPluginWorkItem { get; set; }
        public PluginWorkItem CurrentExecutionPluginWorkItem { get; set; }

        /// <summary>
        /// The query returns false for every content and NoSetCurrent is true, so this instance
        /// starts with no matched content.
        /// </summary>
        public ListItemIControlViewModelBase() : base(x => false, null, true)
        {
        }

        public ListItemIControlViewModelBase(Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false)
            : base(query, Includes, NoSetCurrent)
        {

        }

        /// <summary>
        /// Reuses the query, includes and NoSetCurrent setting of an existing view model.
        /// </summary>
        public ListItemIControlViewModelBase(ViewModelBase<Content> ViewModel)
            : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {
        }

        public override void Init()
        {
            base.Init();

            // A new GUID on every call, so running Init twice gives the instance a different ID.
            ID = Guid.NewGuid().ToString();

            // Only ever turns auto-configuration on, never off.
            if (IControlHelperBase != null)
            {
                if (IControlHelperBase?.CanSetAutoConfiguration == false)
                    IControlHelperBase.CanSetAutoConfiguration = true;
            }

            // Runs last, after base initialisation and the new ID are in place.
            SubscribeToMessaging();
        }

        /// <summary>
        /// Empty hooks for subclasses. Dispose calls the unsubscribe hook before base disposal.
        /// </summary>
        public virtual void SubscribeToMessaging()
        {
        }

        public virtual void UnsubscribeFromMessaging()
        {
        }


        /// <summary>
        /// Picks the bound item by position. For example, if Current is the second content of the
        /// list-item type across the ordered cell containers, index is 1 and settingsItems[1]
        /// becomes the item. Current must be non-null, since its ID is read.
        /// </summary>
        public void SetStartingAutoConfiguration()
        {

            List<Content> listItemContents = IControlHelperBase.IControlsHelper.GetContents(IControlHelperBase.IControlsHelper.GetOrderedCellContainers(IControlHelperBase.ListItemContentType));
            // A content that is not among the list-item contents leaves the configuration
            // unchanged.
            if (!listItemContents.Any(element => element.ID == Current.ID))
                return;

            int index = listItemContents.IndexOf(Current);

            // Returns without change when the settings list has fewer items than there are list-item
            // contents; for example, the 4th content (index 3) with 3 settings items.
            var settingsItems = IControlHelperBase.ListFromUserSettings.ToList();
            if (index >= settingsItems.Count)
                return;
            object associatedItem = settingsItems[index];

            // A null settings entry keeps whatever item was already bound.
            if (associatedItem == null)
                return;

            // Only the item is set. IsAutoConfigurated and IsCustomConfigurated are left as they
            // are, unlike in AutoSetCurrentValue.
            CurrentValue.AssociatedItem = associatedItem;
        }

        /// <summary>
        /// Expects a Dictionary&lt;object, object&gt; whose first key is a content ID and whose
        /// first value is the item for that content. Any other argument type and an empty
        /// dictionary are both ignored. Entries after the first are never read.
        /// </summary>
        public virtual void AutoSetCurrentValue(object args)
        {
            Dictionary<object, object> dictionaryObjectObject = args as Dictionary<object, object>;

            if (dictionaryObjectObject == null)
                return;

            if (!dictionaryObjectObject.Any())
                return;

            // Compared as objects, so a key of another type than the ID does not match, and the
            // comparison runs only when the key is the ID.
            if (object.Equals(dictionaryObjectObject.Keys.FirstOrDefault(), Current?.ID))
            {
                // The update is queued on the main thread rather than done inline. The item is set
                // before the flag, so anything reacting to IsAutoConfigurated already sees the new
                // item. Setting the flag also clears IsCustomConfigurated.
                Device.BeginInvokeOnMainThread(() =>
                {
                    CurrentValue.AssociatedItem = dictionaryObjectObject.Values.First();
                    CurrentValue.IsAutoConfigurated = true;
                });
            }
        }

        /// <summary>
        /// Maps the concrete view model type to a plugin category work item. Some types share a
        /// category: PDF with text documents, audio with video, and logged calls with call-contact
        /// hints. Photo view models and any type not listed give null.
        /// </summary>
        protected PluginWorkItem GetPluginCategory(ListItemIControlViewModelBase<T> listItemIControlViewModel)
        {
            if (listItemIControlViewModel == null)
                return null;

            if (listItemIControlViewModel is Matrix.View.Controls.IControls.Contacts.ContactPreview.ContactPreviewViewModel)
                return new PluginWorkItem
                {
                    Name = "Contacts",
                    PluginNamespace = "Matrix.Shared.Plugins.Contacts.ContactsPlugin",
                    PluginConfigurationViewModel = "Matrix.Shared.Plugins.Contacts.ContactsViewModel"
                };

            if (listItemIControlViewModel is Matrix.View.Controls.IControls.DDocs.TextDocumentPreview.TextDocumentPreviewViewModel)
                return new PluginWorkItem
                {
                    Name = "Writing",
                    PluginNamespace = "Matrix.Shared.Plugins.Text.TextPlugin",
                    PluginConfigurationViewModel = "Matrix.Shared.Plugins.Text.TextPluginConfigurationViewModel"
                };

            if (listItemIControlViewModel is Matrix.View.Controls.IControls.DEmail.EmailPreview.EmailPreviewViewModel)
                return new PluginWorkItem
                {
                    Name = "Email",
                    PluginNamespace = "Matrix.Shared.Plugins.Email.DEmailPlugin",
                    PluginConfigurationViewModel = "Matrix.Shared.Plugins.Email.DEmailViewModel"
                };

            if (listItemIControlViewModel is Matrix.View.Controls.IControls.DPdfReader.PdfPreview.PdfPreviewViewModel)
                return new PluginWorkItem
                {
                    Name = "Writing",
                    PluginNamespace = "Matrix.Shared.Plugins.Text.TextPlugin",
                    PluginConfigurationViewModel = "Matrix.Shared.Plugins.Text.TextPluginConfigurationViewModel"
                };

            if (listItemIControlViewModel is Matrix.View.Controls.IControls.Internet.FavoriteWebsitePreview.FavoriteWebsitePreviewViewModel)
                return new PluginWorkItem
                {
                    Name = "Navigation",
                    PluginNamespace = "Matrix.Shared.Plugins.Browser.BrowserPlugin",
                    PluginConfigurationViewModel = "Matrix.Shared.Plugins.Browser.BrowserViewModel"
                };

            if (listItemIControlViewModel is Matrix.View.Controls.IControls.Multimedia.Audios.AudioPreview.AudioPreviewViewModel)
                return new PluginWorkItem
                {
                    Name = "PhotoAndMedia",
                    PluginNamespace = "Matrix.Shared.Plugins.Multimedia.MultimediaPlugin",
                    PluginConfigurationViewModel = "Matrix.Shared.Plugins.Multimedia.MultimediaViewModel"
                };

            if (listItemIControlViewModel is Matrix.View.Controls.IControls.Multimedia.Videos.VideoPreview.VideoPreviewViewModel)
                return new PluginWorkItem
                {
                    Name = "PhotoAndMedia",
                    PluginNamespace = "Matrix.Shared.Plugins.Multimedia.MultimediaPlugin",
                    PluginConfigurationViewModel = "Matrix.Shared.Plugins.Multimedia.MultimediaViewModel"
                };

            // Photo is handled the same way as an unlisted type, so a null result does not tell
            // the two cases apart.
            if (listItemIControlViewModel is Matrix.View.Controls.IControls.Photos.Photo.PhotoViewModel)
                return null;

            if (listItemIControlViewModel is Matrix.View.Controls.IControls.Phone.CallLogs.LoggedCallPreview.LoggedCallPreviewViewModel)
                return new PluginWorkItem
                {
                    Name = "Phone",
                    PluginNamespace = "Matrix.Shared.Plugins.Phone.PhonePlugin",
                    PluginConfigurationViewModel = "Matrix.Shared.Plugins.Phone.PhoneViewModel"
                };

            if (listItemIControlViewModel is Matrix.View.Controls.IControls.Phone.Calls.CallContactHint.CallContactHintViewModel)
                return new PluginWorkItem
                {
                    Name = "Phone",
                    PluginNamespace = "Matrix.Shared.Plugins.Phone.PhonePlugin",
                    PluginConfigurationViewModel = "Matrix.Shared.Plugins.Phone.PhoneViewModel"
                };

            return null;
        }

        /// <summary>
        /// Maps the concrete view model type to its execution-plugin work item. In each item,
        /// ActionType, ActionValue and Name hold the same text, Description is Name followed by
        /// "Description", and Erasable is false. The first five types share one ItemColor and the
        /// last four share another. Photo view models and unlisted types give null.
        /// </summary>
        protected PluginWorkItem GetExecutionPlugin(ListItemIControlViewModelBase<T> listItemIControlViewModel)
        {
            if (listItemIControlViewModel == null) return null;

            if (listItemIControlViewModel is Matrix.View.Controls.IControls.Contacts.ContactPreview.ContactPreviewViewModel)
                return new PluginWorkItem()
                {
                    Name = "SelectContact",
                    Description = "SelectContactDescription",
                    ImagePath = "Browser.FavoriteBig.png",
                    ImagePath2 = "Browser.FavoriteBigN.png",
                    ItemColor = "#FF29BBC4",
                    ActionType = "SelectContact",
                    ActionValue = "SelectContact",
                    Erasable = false
                };

            if (listItemIControlViewModel is Matrix.View.Controls.IControls.DDocs.TextDocumentPreview.TextDocumentPreviewViewModel)
                return new PluginWorkItem()
                {
                    Name = "DisplayTextDocument",
                    Description = "DisplayTextDocumentDescription",
                    ImagePath = "Browser.FavoriteBig.png",
                    ImagePath2 = "Browser.FavoriteBigN.png",
                    ItemColor = "#FF29BBC4",
                    ActionType = "DisplayTextDocument",
                    ActionValue = "DisplayTextDocument",
                    Erasable = false
                };

            if (listItemIControlViewModel is Matrix.View.Controls.IControls.DEmail.EmailPreview.EmailPreviewViewModel)
                return new PluginWorkItem()
                {
                    Name = "OpenEmail",
                    Description = "OpenEmailDescription",
                    ImagePath = "Email.OpenEmailBig.png",
                    ImagePath2 = "Email.OpenEmailBigN.png",
                    ItemColor = "#FF29BBC4",
                    ActionType = "OpenEmail",
                    ActionValue = "OpenEmail",
                    Erasable = false
                };

            if (listItemIControlViewModel is Matrix.View.Controls.IControls.DPdfReader.PdfPreview.PdfPreviewViewModel)
                return new PluginWorkItem()
                {
                    Name = "DisplayPdf",
                    Description = "DisplayPdfDescription",
                    ImagePath = "Browser.FavoriteBig.png",
                    ImagePath2 = "Browser.FavoriteBigN.png",
                    ItemColor = "#FF29BBC4",
                    ActionType = "DisplayPdf",
                    ActionValue = "DisplayPdf",
                    Erasable = false
                };

            if (listItemIControlViewModel is Matrix.View.Controls.IControls.Internet.FavoriteWebsitePreview.FavoriteWebsitePreviewViewModel)
                return new PluginWorkItem()
                {
                    Name = "DisplayFavorite",
                    Description = "DisplayFavoriteDescription",
                    ImagePath = "Browser.FavoriteBig.png",
                    ImagePath2 = "Browser.FavoriteBigN.png",
                    ItemColor = "#FF29BBC4",
                    ActionType = "DisplayFavorite",
                    ActionValue = "DisplayFavorite",
                    Erasable = false
                };

            if (listItemIControlViewModel is Matrix.View.Controls.IControls.Multimedia.Audios.AudioPreview.AudioPreviewViewModel)
                return new PluginWorkItem()
                {
                    Name = "SelectAudio",
                    Description = "SelectAudioDescription",
                    ImagePath = "Browser.FavoriteBig.png",
                    ImagePath2 = "Browser.FavoriteBigN.png",
                    ItemColor = "#FFF44611",
                    ActionType = "SelectAudio",
                    ActionValue = "SelectAudio",
                    Erasable = false
                };

            if (listItemIControlViewModel is Matrix.View.Controls.IControls.Multimedia.Videos.VideoPreview.VideoPreviewViewModel)
                return new PluginWorkItem()
                {
                    Name = "SelectVideo",
                    Description = "SelectVideoDescription",
                    ImagePath = "Browser.FavoriteBig.png",
                    ImagePath2 = "Browser.FavoriteBigN.png",
                    ItemColor = "#FFF44611",
                    ActionType = "SelectVideo",
                    ActionValue = "SelectVideo",
                    Erasable = false
                };

            if (listItemIControlViewModel is Matrix.View.Controls.IControls.Photos.Photo.PhotoViewModel)
                return null;

            if (listItemIControlViewModel is Matrix.View.Controls.IControls.Phone.CallLogs.LoggedCallPreview.LoggedCallPreviewViewModel)
                return new PluginWorkItem()
                {
                    Name = "SelectLoggedCall",
                    Description = "SelectLoggedCallDescription",
                    ImagePath = "Browser.FavoriteBig.png",
                    ImagePath2 = "Browser.FavoriteBigN.png",
                    ItemColor = "#FFF44611",
                    ActionType = "SelectLoggedCall",
                    ActionValue = "SelectLoggedCall",
                    Erasable = false
                };

            if (listItemIControlViewModel is Matrix.View.Controls.IControls.Phone.Calls.CallContactHint.CallContactHintViewModel)
                return new PluginWorkItem()
                {
                    Name = "SelectCallContactHint",
                    Description = "SelectCallContactHintDescription",
                    ImagePath = "Browser.FavoriteBig.png",
                    ImagePath2 = "Browser.FavoriteBigN.png",
                    ItemColor = "#FFF44611",
                    ActionType = "SelectCallContactHint",
                    ActionValue = "SelectCallContactHint",
                    Erasable = false
                };

            return null;
        }

        public virtual void RemoveDefaultPlugins()
        {
        }

        /// <summary>
        /// Installs the default execution plugin only in editing mode. Current must be the same
        /// instance as the app-wide current content, with the same content type, and the helper
        /// must be present; any failed condition returns silently.
        /// </summary>
        public virtual void AddDefaultPlugin(PluginWorkItem currentPluginWorkItem = null, PluginWorkItem currentExecutionPluginWorkItem = null)
        {
            if (currentPluginWorkItem == null ||
                currentExecutionPluginWorkItem == null ||
                AppViewModel.App.IsPlayer ||
                Current == null ||
                Current != CurrentContent ||
                Current.ContentType != CurrentContent.ContentType ||
                IControlHelperBase == null)
                return;

            // Existing plugins on the helper's current cell whose first configuration text
            // contains the action Name are candidates for an already-installed copy.
            TableSource<ExecutionPlugin> executionPlugins = IControlHelperBase?.CurrentStateService.CurrentCell?.ExecutionPlugins;
            if (executionPlugins != null && executionPlugins.Count > 0)
            {
                IEnumerable<ExecutionPlugin> filtered = executionPlugins.Where(element => element.Configurations.Count > 0 && element.Configurations[0].Value.Contains(currentExecutionPluginWorkItem.Name));
                if (filtered != null && filtered != null && filtered.ToList().Count > 0)
                {
                    List<ExecutionPlugin> toRemove = null;
                    foreach (ExecutionPlugin ExecutionPlugin in filtered)
                    {
                        string JsonValue = ExecutionPlugin.Configurations[0].Value;
                        // A candidate is marked for removal if its configuration text lacks any of
                        // the six values. For example, a candidate containing "SelectContact" but
                        // with a different ItemColor is removed, and the plugin is then set again
                        // below.
                        if (!JsonValue.Contains(currentExecutionPluginWorkItem.ActionType) || !JsonValue.Contains(currentExecutionPluginWorkItem.ActionValue) || !JsonValue.Contains(currentExecutionPluginWorkItem.Description) || !JsonValue.Contains(currentExecutionPluginWorkItem.ImagePath) || !JsonValue.Contains(currentExecutionPluginWorkItem.ImagePath2) || !JsonValue.Contains(currentExecutionPluginWorkItem.ItemColor))
                        {
                            toRemove = toRemove ?? new List<ExecutionPlugin>();
                            toRemove.Add(ExecutionPlugin);
                        }
                    }

                    // If every candidate contains all six values, the plugin is taken as already
                    // present and nothing is added. With no candidates at all, execution skips
                    // this block and the plugin is added.
                    if (toRemove == null || toRemove?.Count < 1) return;

                    IControlHelperBase.IControlsHelper.RemoveDefaultPlugins(toRemove);
                }
            }

            // Category and plugin are selected on the plugin management view model before
            // execution editing is turned off and SetExecutionPluginCommand runs with the cell
            // view model. The cell view model is refreshed last.
            IControlHelperBase.PluginManagementViewModel.SelectedCategory = currentPluginWorkItem;
            IControlHelperBase.PluginManagementViewModel.SelectedPlugin = currentExecutionPluginWorkItem;

            CellViewModel cellVM = AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells;

            cellVM.VMExecutionPlugin.ChangeExecutionEditingStatusCommand.Execute(false);

            IControlHelperBase.PluginManagementViewModel.SetExecutionPluginCommand.Execute(cellVM);

            cellVM.Refresh();
        }

        /// <summary>
        /// Uses the stored work items, so CurrentPluginWorkItem and CurrentExecutionPluginWorkItem
        /// must be set beforehand, or AddDefaultPlugin returns at its null check.
        /// </summary>
        public void AddDefaultPluginFromEditor()
        {
            if (!AppViewModel.App.IsPlayer && Current != null)
                if (Current?.ID == CurrentContent?.ID)
                    AddDefaultPlugin(CurrentPluginWorkItem, CurrentExecutionPluginWorkItem);
        }

        /// <summary>
        /// Collects the plugins of Current.Cell whose first configuration text contains the
        /// non-erasable marker. The helper's current-cell plugin list only decides whether the
        /// method goes on.
        /// </summary>
        public void RemoveDefaultPlugin()
        {
            TableSource<ExecutionPlugin> executionPlugins = IControlHelperBase?.CurrentStateService.CurrentCell.ExecutionPlugins;

            if (executionPlugins == null || executionPlugins?.Count < 1) return;

            // Matches the text with no space after the colon. A configuration containing
            // "Erasable": false with a space would not be collected.
            string EraseJsonValue = "Erasable\":false";

            List<ExecutionPlugin> toRemoveList = new List<ExecutionPlugin>();

            // Looks only at the first configuration of each plugin; an empty Configurations list
            // is skipped.
            if (Current?.Cell == null) return;
            // Iterates Current.Cell.ExecutionPlugins, which may be a different cell from the
            // helper's CurrentCell checked above.
            foreach (ExecutionPlugin vrxPlugin in Current.Cell.ExecutionPlugins)
            {
                if (vrxPlugin.Configurations.Count > 0 && vrxPlugin.Configurations[0] != null)
                {
                    string vrxPluginJsonValue = vrxPlugin.Configurations[0].Value;
                    if (vrxPluginJsonValue.Contains(EraseJsonValue))
                    {
                        toRemoveList.Add(vrxPlugin);
                    }
                }
            }
        }

        /// <summary>
        /// The base handler runs first, so Current already holds the new value when it is
        /// registered. Clearing to null registers nothing.
        /// </summary>
        public override void OnCurrentChange(Content oldValue, Content newValue)
        {
            base.OnCurrentChange(oldValue, newValue);

            if (newValue == null)
                return;

            // While the helper is removing, a content change does not become the helper's current
            // list item or get queued for configuration.
            if (IControlHelperBase.IsRemoving)
                return;

            IControlHelperBase.CurrentListItemVM = this;

            IControlHelperBase.AddContentToConfigure(Current);
        }

        /// <summary>
        /// Unsubscribes before base disposal, the reverse of Init's order.
        /// </summary>
        public override void Dispose()
        {
            UnsubscribeFromMessaging();

            base.Dispose();
        }
    }
}
