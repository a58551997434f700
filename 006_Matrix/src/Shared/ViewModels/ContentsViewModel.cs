/*
 * Manages Content records and keeps a cell's execution plugins in line with the control type of
 * that cell's first content. ManageCellPlugins reads the ContentType string and takes one of three
 * paths. For the text image type it only removes the non-erasable defaults. For a type in its
 * fixed list it removes those defaults and then adds a new default. For any other non-blank type
 * it deletes every plugin bound to the cell. A default is added by looking up two PluginWorkItem
 * descriptions, a category and an execution item, in parallel tables keyed on the same full type
 * names. These are handed to the PluginManagementViewModel from DependencyService, whose command
 * applies them to the shared cells view model. Every plugin list touched here is reached through
 * AppViewModel.App.StructureViewModel.
 */
using Matrix.Shared.Models;
using Matrix.Shared.Plugins.Contacts;
using Matrix.Shared.Plugins.Multimedia;
using Matrix.Shared.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Matrix.Shared.Plugins.Email;
using Matrix.Shared.Plugins.Text;
using Matrix.Shared.Plugins.Browser;
using Matrix.Shared.Plugins.Phone;
using Xamarin.Forms;
using Cell = Matrix.Shared.Models.Cell;

namespace Matrix.Shared.ViewModels
{
    public class ContentsViewModel : ViewModelBase<Content>
    {
        private object _currentControlType;
        /// <summary>
        /// The setter ignores null and the value already held; for object operands == compares
        /// references, so two boxed but equal values count as different. It passes the previous
        /// value, not a property name, to OnPropertyChanged.
        /// </summary>
        public object CurrentControlType
        {
            get
            {
                return _currentControlType;
            }
            set
            {
                var oldValue = _currentControlType;
                if (oldValue == value || value == null)
                {
                    return;
                }

                _currentControlType = value;
                OnPropertyChanged(oldValue);
            }
        }

        public void AddDefaultPluginFromEditor()
        {
        }

        public List<CellContainer> SpecialContainers { get; private set; }

        public ContentsViewModel()
        {
        }

        /// <summary>
        /// Unlike the configuration view model, NoSetCurrent defaults to true here, and the base
        /// receives the query and includes unchanged.
        /// </summary>
        public ContentsViewModel(System.Linq.Expressions.Expression<Func<Content, bool>> query = null,
            Includes<Content> Includes = null, bool NoSetCurrent = true)
            : base(query, Includes, NoSetCurrent)
        {
        }

        /// <summary>
        /// Copies the query, includes and NoSetCurrent of another view model, so both load the same
        /// set of contents.
        /// </summary>
        public ContentsViewModel(ViewModelBaseIplugin<Content> ViewModel)
            : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {
        
        }

        public override void Init()
        {
        }

        /// <summary>
        /// Calls base.Add directly and discards the returned entity, so a caller gets no handle to
        /// what was added.
        /// </summary>
        public void  defaultAdd(object item = null)
        {
            base.Add(item);
        }

        public override void OnItemPropertyChange(Content entity, string propertyName)
        {
            base.OnItemPropertyChange(entity, propertyName);
        }

        /// <summary>
        /// procedence icontrol -> plugin
        /// </summary>
        /// <param name="contentType"></param>
        /// <returns></returns>
        protected PluginWorkItem GetPluginCategory(string contentType)
        {
            // Matching is an exact, case-sensitive comparison against full type names, and the
            // first match wins. A blank or unlisted type yields null, which makes
            // AddListItemIControlDefaultPlugin return without adding anything.
            if (string.IsNullOrWhiteSpace(contentType))
            {
                return null;
            }

            if (contentType == "Matrix.View.Controls.IControls.Contacts.ContactPreview.ContactPreview")
            {
                return new PluginWorkItem()
                {
                    Name = "Contacts",
                    PluginNamespace = typeof(ContactsPlugin).FullName,
                    PluginConfigurationViewModel = typeof(ContactsViewModel).FullName
                };
            }

            if (contentType == "Matrix.View.Controls.IControls.DDocs.TextDocumentPreview.TextDocumentPreview")
            {
                return new PluginWorkItem()
                {
                    Name = "Writing",
                    PluginNamespace = typeof(TextPlugin).FullName,
                    PluginConfigurationViewModel = typeof(TextPluginConfigurationViewModel).FullName
                };
            }

            if (contentType == "Matrix.View.Controls.IControls.DEmail.EmailPreview.EmailPreview")
            {
                return new PluginWorkItem()
                {
                    Name = "Email",
                    PluginNamespace = typeof(DEmailPlugin).FullName,
                    PluginConfigurationViewModel = typeof(DEmailViewModel).FullName
                };
            }

            // PDF previews share the Writing category, TextPlugin and its configuration view model
            // with text documents, so they reach the same plugin category.
            if (contentType == "Matrix.View.Controls.IControls.DPdfReader.PdfPreview.PdfPreview")
            {
                return new PluginWorkItem()
                {
                    Name = "Writing",
                    PluginNamespace = typeof(TextPlugin).FullName,
                    PluginConfigurationViewModel = typeof(TextPluginConfigurationViewModel).FullName
                };
            }

            // Phrase previews map to the same Writing category as text documents and PDFs; only
            // the execution item from GetExecutionPlugin tells these three apart.
            if (contentType== "Matrix.View.Controls.IControls.DPrediction.PhrasePreview.PhrasePreview")
            {
                return new PluginWorkItem()
                {
                    Name = "Writing",
                    PluginNamespace = typeof(TextPlugin).FullName,
                    PluginConfigurationViewModel = typeof(TextPluginConfigurationViewModel).FullName
                };
            }

            if ( contentType == "Matrix.View.Controls.IControls.Internet.FavoriteWebsitePreview.FavoriteWebsitePreview")
            {
                return new PluginWorkItem()
                {
                    Name = "Navigation",
                    PluginNamespace = typeof(BrowserPlugin).FullName,
                    PluginConfigurationViewModel = typeof(BrowserViewModel).FullName
                };
            }

            // Audio, video and picture previews all resolve to the PhotoAndMedia category backed
            // by MultimediaPlugin and MultimediaViewModel.
            if (contentType== "Matrix.View.Controls.IControls.Multimedia.Audios.AudioPreview.AudioPreview")
            {
                return new PluginWorkItem()
                {
                    Name = "PhotoAndMedia",
                    PluginNamespace = typeof(MultimediaPlugin).FullName,
                    PluginConfigurationViewModel = typeof(MultimediaViewModel).FullName
                };
            }

            if (contentType== "Matrix.View.Controls.IControls.Multimedia.Videos.VideoPreview.VideoPreview")
            {
                return new PluginWorkItem()
                {
                    Name = "PhotoAndMedia",
                    PluginNamespace = typeof(MultimediaPlugin).FullName,
                    PluginConfigurationViewModel = typeof(MultimediaViewModel).FullName
                };
            }

            if (contentType== "Matrix.View.Controls.IControls.Multimedia.Pictures.PicturePreview.PicturePreview")
            {
                return new PluginWorkItem()
                {
                    Name = "PhotoAndMedia",
                    PluginNamespace = typeof(MultimediaPlugin).FullName,
                    PluginConfigurationViewModel = typeof(MultimediaViewModel).FullName
                };
            }

            // Both phone control types, call contact hints and logged calls, resolve to the Phone
            // category with PhonePlugin and PhoneViewModel.
            if(contentType == "Matrix.View.Controls.IControls.Phone.Calls.CallContactHint.CallContactHint")
            {
              return new PluginWorkItem()
                {
                    Name = "Phone",
                    PluginNamespace = typeof(PhonePlugin).FullName,
                    PluginConfigurationViewModel = typeof(PhoneViewModel).FullName
                };
            }

            if(contentType == "Matrix.View.Controls.IControls.Phone.CallLogs.LoggedCallPreview.LoggedCallPreview")
            {
                return new PluginWorkItem()
                {
                    Name = "Phone",
                    PluginNamespace = typeof(PhonePlugin).FullName,
                    PluginConfigurationViewModel = typeof(PhoneViewModel).FullName
                };
            }

            // Any type not listed falls through here. That includes the photo type that
            // ManageCellPlugins treats as having a default plugin. For that type, existing
            // defaults are removed and the add step then returns on this null, so no default
            // replaces them.
            return null;
        }

        /// <summary>
        /// procedence default icontrol -> ListItem
        /// </summary>
        /// <param name="contentType"></param>
        /// <returns></returns>
        protected PluginWorkItem GetExecutionPlugin(string contentType)
        {
            // The table is keyed on exactly the same eleven type names as GetPluginCategory, so
            // for any input the two lookups both match or both return null. In every item,
            // ActionType and ActionValue equal Name. Every item sets Erasable to false.
            if (string.IsNullOrWhiteSpace(contentType))
            {
                return null;
            }

            if (contentType == "Matrix.View.Controls.IControls.Contacts.ContactPreview.ContactPreview")
            {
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
            }

            if (contentType == "Matrix.View.Controls.IControls.DDocs.TextDocumentPreview.TextDocumentPreview")
            {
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
            }

            // Phrase previews use the named colour "DarkOrange" instead of the hex strings used by
            // the other entries, so whatever parses ItemColor must accept both forms.
            if(contentType== "Matrix.View.Controls.IControls.DPrediction.PhrasePreview.PhrasePreview")
            {
                return new PluginWorkItem()
                {
                    Name = "WritePhrase",
                    Description = "WritePhraseDescription",
                    ImagePath = "Browser.FavoriteBig.png",
                    ImagePath2 = "Browser.FavoriteBigN.png",
                    ItemColor = "DarkOrange",
                    ActionType = "WritePhrase",
                    ActionValue = "WritePhrase",
                    Erasable = false
                };
            }

             // Email is the only entry with its own image pair; the other entries reuse the
             // browser favourite images.
             if (contentType == "Matrix.View.Controls.IControls.DEmail.EmailPreview.EmailPreview")
            {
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
            }

            if(contentType == "Matrix.View.Controls.IControls.DPdfReader.PdfPreview.PdfPreview")
            {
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
            }

            if(contentType == "Matrix.View.Controls.IControls.Internet.FavoriteWebsitePreview.FavoriteWebsitePreview")
            {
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
            }

            if(contentType== "Matrix.View.Controls.IControls.Multimedia.Audios.AudioPreview.AudioPreview")
            {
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
            }

            if(contentType== "Matrix.View.Controls.IControls.Multimedia.Videos.VideoPreview.VideoPreview")
            {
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
            }

            if(contentType== "Matrix.View.Controls.IControls.Multimedia.Pictures.PicturePreview.PicturePreview")
            {
                return new PluginWorkItem()
                {
                    Name = "SelectPicture",
                    Description = "SelectPictureDescription",
                    ImagePath = "Browser.FavoriteBig.png",
                    ImagePath2 = "Browser.FavoriteBigN.png",
                    ItemColor = "#FA6F05",
                    ActionType = "SelectPicture",
                    ActionValue = "SelectPicture",
                    Erasable = false
                };
            }

            if(contentType == "Matrix.View.Controls.IControls.Phone.Calls.CallContactHint.CallContactHint")
            {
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
            }

            if(contentType == "Matrix.View.Controls.IControls.Phone.CallLogs.LoggedCallPreview.LoggedCallPreview")
            {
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
            }

            // As in GetPluginCategory, any other type yields null and stops the default-plugin
            // add.
            return null;
        }

        /// <summary>
        /// manage cell plugins
        /// </summary>
        protected void ManageCellPlugins(Cell cell)
        {
            // A null cell leaves all plugins untouched.
            if (cell == null)
            {
                return;
            }

            string textImageType = "Matrix.View.Controls.IControls.TextImage.TextImage";
            // Comparison against these names is exact and case-sensitive, so a type string that
            // differs in case or spacing takes the clear-all path instead.
            List<string> typesWithDefaultPlugins = new List<string>()
            {
                "Matrix.View.Controls.IControls.Internet.FavoriteWebsitePreview.FavoriteWebsitePreview",
                "Matrix.View.Controls.IControls.Contacts.ContactPreview.ContactPreview",
                "Matrix.View.Controls.IControls.Photos.Photo.Photo",
                "Matrix.View.Controls.IControls.DEmail.EmailPreview.EmailPreview",
                "Matrix.View.Controls.IControls.DPdfReader.PdfPreview.PdfPreview",
                "Matrix.View.Controls.IControls.DDocs.TextDocumentPreview.TextDocumentPreview",
                "Matrix.View.Controls.IControls.Multimedia.Audios.AudioPreview.AudioPreview",
                "Matrix.View.Controls.IControls.Multimedia.Videos.VideoPreview.VideoPreview",
                "Matrix.View.Controls.IControls.Multimedia.Pictures.PicturePreview.PicturePreview",
                "Matrix.View.Controls.IControls.Phone.Calls.CallContactHint.CallContactHint",
                "Matrix.View.Controls.IControls.Phone.CallLogs.LoggedCallPreview.LoggedCallPreview",
                "Matrix.View.Controls.IControls.DPrediction.PhrasePreview.PhrasePreview",
            };

            string contentType = null;
            // Only the first content decides the path; a null or empty Contents collection leaves
            // contentType null and hits the early return below, so no plugin is removed or added.
            var firstContent = cell.Contents?.FirstOrDefault();
            if (firstContent != null)
            {
                contentType = firstContent.ContentType;
            }

            if (string.IsNullOrWhiteSpace(contentType))
            {
                return;
            }

            // A text image cell only loses the non-erasable defaults; every other plugin stays,
            // and no new default is added.
            if (contentType == textImageType)
            {
                RemoveListItemIControlDefaultPlugin(cell);
                return;
            }

            // Removal runs before the add so the old non-erasable default is replaced rather than
            // kept next to the new one; the new default cannot be deleted by this removal because
            // it does not exist yet.
            if (typesWithDefaultPlugins.Any(element => element == contentType))
            {
                RemoveListItemIControlDefaultPlugin(cell);
                AddListItemIControlDefaultPlugin(contentType);
                return;
            }

            // Any other non-blank content type deletes every execution plugin whose Entity_ID
            // equals this cell's ID.
            ClearPlugins(cell);
        }

        /// <summary>
        /// add to image item of list
        /// </summary>
        /// <param name="contentType"></param>
        public void AddListItemIControlDefaultPlugin(string contentType)
        {
            // A blank type is a no-op, matching the guards in both lookup methods.
            if (string.IsNullOrWhiteSpace(contentType))
            {
                return;
            }

            var category = GetPluginCategory(contentType);

            var executionPluginItem = GetExecutionPlugin(contentType);

            // The two tables share their keys, so this check passes or fails for the same types in
            // both lookups; nothing on the shared plugin manager changes when it fails.
            if (category == null || executionPluginItem == null)
            {
                return;
            }

            // The category and execution item are stored on the PluginManagementViewModel from
            // DependencyService before SetExecutionPluginCommand runs, with the cells view model
            // passed as its parameter.
            var pluginManagementViewModel = DependencyService.Get<PluginManagementViewModel>();
            pluginManagementViewModel.SelectedCategory = category;
            pluginManagementViewModel.SelectedPlugin = executionPluginItem;

            var vmCells = AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells;

            // The editing-status command receives false before the plugin is set, and the cells
            // view model is refreshed last so it reflects the result of the set command.
            vmCells.VMExecutionPlugin.ChangeExecutionEditingStatusCommand.Execute(false);

            pluginManagementViewModel.SetExecutionPluginCommand.Execute(vmCells);

            vmCells.Refresh();
        }

        /// <summary>
        /// remove from the first pos List item plugin erasable='false'
        /// </summary>
        /// <param name="cell"></param>
        public void RemoveListItemIControlDefaultPlugin(Cell cell)
        {
            // Apart from this null guard, the cell is not used: the scan below covers every item
            // in the shared execution plugin view model, not only the plugins of this cell.
            if(cell == null)
            {
                    return;
            }

            //list item image
            List <ExecutionPlugin> toRemove = null;
            // A null Items collection means nothing is collected and nothing is deleted.
            var items = AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.Items;
            if (items != null)
            {
                foreach (var plugin in items)
                {
                    if (plugin.Configurations == null)
                    {
                        continue;
                    }

                    // A plugin qualifies when any of its configuration values contains the exact
                    // text "Erasable":false. For example, {"Erasable":false} matches, while
                    // {"Erasable": false} with a space does not.
                    var isDefass = false;
                    foreach (var configuration in plugin.Configurations)
                    {
                        if (configuration.Value.Contains("\"Erasable\":false") && !isDefass)
                        {
                            isDefass = true;
                        }
                    }

                    if (!isDefass)
                    {
                        continue;
                    }

                    // The list is created only when a first match is found, and plugins are
                    // collected rather than deleted in this loop, because Delete can change Items
                    // while the foreach is still enumerating it.
                    if(toRemove == null)
                    {
                        toRemove = new List<ExecutionPlugin>();
                    }

                    toRemove.Add(plugin);
                }
            }

            if(toRemove != null)
            {
                foreach(var plugin in toRemove)
                {
                    AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.Delete(plugin);
                }
            }
        }

        private void ClearPlugins(Cell cell)
        {
            // Walking backwards keeps the indices of unvisited items stable while items are
            // deleted. With a count of 3, the post-decrement visits 2, 1 and then 0, and stops
            // when count is 0.
            var count = AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.Items.Count;
            while (count-- > 0)
            {
                var plugin = AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.Items[count];
                // Only plugins bound to this cell's ID are deleted; plugins of other cells in the
                // shared collection stay.
                if (plugin.Entity_ID == cell.ID)
                {
                    AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.Delete(plugin);
                }
            }
        }

        public override Content CloneEntity(Content defaultValue)
        {
            // Whatever Value the source content had is overwritten, so every cloned content starts
            // with a serialized default TextImageConf.
            var entity = base.CloneEntity(defaultValue);
            entity.Value = JsonConvert.SerializeObject(new TextImageConf());
            return entity;
        }

        public override Content Add(object item = null)
        {
            return base.Add(item);
        }

        public override void OnCurrentChange(Content oldValue, Content newValue)
        {
            base.OnCurrentChange(oldValue, newValue);
        }
    }
}
