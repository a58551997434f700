/*
 * Maps a cell's first content type, given as the full type name of a preview control, to a default
 * plugin that is not erasable and attaches it to the cell, and reports which of the cell's
 * execution plugins should be removed. GetPluginCategory and GetExecutionPlugin are parallel
 * lookups keyed on the same type names: one gives the plugin category entry, the other the
 * concrete action item. AddListItemIControlDefaultPlugin needs both to succeed and then drives
 * PluginManagementViewModel to attach the plugin. GetListItemIControlDefaultPluginToRemove later
 * finds those plugins again by scanning their stored JSON configuration for an Erasable flag set
 * to false. GetDeserializedConf reads a plugin's first configuration back as a typed object.
 */
using Autofac;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.Services;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls.IControls.Contacts.ContactPreview;
using Matrix.View.Controls.IControls.DDocs.TextDocumentPreview;
using Matrix.View.Controls.IControls.DEmail.EmailPreview;
using Matrix.View.Controls.IControls.DPdfReader.PdfPreview;
using Matrix.View.Controls.IControls.DPrediction.PhrasePreview;
using Matrix.View.Controls.IControls.Internet.FavoriteWebsitePreview;
using Matrix.View.Controls.IControls.Multimedia.Audios.AudioPreview;
using Matrix.View.Controls.IControls.Multimedia.Pictures.PicturePreview;
using Matrix.View.Controls.IControls.Multimedia.Videos.VideoPreview;
using Matrix.View.Controls.IControls.Phone.Calls.CallContactHint;
using Matrix.View.Controls.IControls.Phone.CallLogs.LoggedCallPreview;
using Matrix.View.Controls.IControls.Photos.Photo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Matrix.Shared.Plugins
{
    public class PluginsManager
    {
        public PluginsManager() { }

        /// <summary>
        /// Returns the category entry for a preview control type: Name is the category key,
        /// PluginNamespace is the plugin class name and PluginConfigurationViewModel is its
        /// configuration view model class name. Several types share an entry. PdfPreview and
        /// PhrasePreview reuse the Writing/TextPlugin entry of TextDocumentPreview, the audio,
        /// video and picture previews all map to PhotoAndMedia, and both phone previews map to
        /// Phone. Blank input or any other type, including Photo, yields null.
        /// </summary>
        private PluginWorkItem GetPluginCategory(string contentType = null)
        {
            if (String.IsNullOrWhiteSpace(contentType))
                return null;

            // Each check compares the whole full type name with ordinal equality, so a short name
            // or different casing matches nothing and falls through to null.
            if (contentType == typeof(ContactPreview).FullName)
            {
                return new PluginWorkItem()
                {
                    Name = "Contacts",
                    PluginNamespace = "Matrix.Shared.Plugins.Contacts.ContactsPlugin",
                    PluginConfigurationViewModel = "Matrix.Shared.Plugins.Contacts.ContactsViewModel"
                };
            }

            if (contentType == typeof(TextDocumentPreview).FullName)
            {
                return new PluginWorkItem()
                {
                    Name = "Writing",
                    PluginNamespace = "Matrix.Shared.Plugins.Text.TextPlugin",
                    PluginConfigurationViewModel = "Matrix.Shared.Plugins.Text.TextPluginConfigurationViewModel"
                };
            }

            if (contentType == typeof(EmailPreview).FullName)
            {
                return new PluginWorkItem()
                {
                    Name = "Email",
                    PluginNamespace = "Matrix.Shared.Plugins.Email.DEmailPlugin",
                    PluginConfigurationViewModel = "Matrix.Shared.Plugins.Email.DEmailViewModel"
                };
            }

            if (contentType == typeof(PdfPreview).FullName)
            {
                return new PluginWorkItem()
                {
                    Name = "Writing",
                    PluginNamespace = "Matrix.Shared.Plugins.Text.TextPlugin",
                    PluginConfigurationViewModel = "Matrix.Shared.Plugins.Text.TextPluginConfigurationViewModel"
                };
            }

            if (contentType == typeof(PhrasePreview).FullName)
            {
                return new PluginWorkItem()
                {
                    Name = "Writing",
                    PluginNamespace = "Matrix.Shared.Plugins.Text.TextPlugin",
                    PluginConfigurationViewModel = "Matrix.Shared.Plugins.Text.TextPluginConfigurationViewModel"
                };
            }

            if (contentType == typeof(FavoriteWebsitePreview).FullName)
            {
                return new PluginWorkItem()
                {
                    Name = "Navigation",
                    PluginNamespace = "Matrix.Shared.Plugins.Browser.BrowserPlugin",
                    PluginConfigurationViewModel = "Matrix.Shared.Plugins.Browser.BrowserViewModel"
                };
            }

            if (contentType == typeof(AudioPreview).FullName)
            {
                return new PluginWorkItem()
                {
                    Name = "PhotoAndMedia",
                    PluginNamespace = "Matrix.Shared.Plugins.Multimedia.MultimediaPlugin",
                    PluginConfigurationViewModel = "Matrix.Shared.Plugins.Multimedia.MultimediaViewModel"
                };
            }

            if (contentType == typeof(VideoPreview).FullName)
            {
                return new PluginWorkItem()
                {
                    Name = "PhotoAndMedia",
                    PluginNamespace = "Matrix.Shared.Plugins.Multimedia.MultimediaPlugin",
                    PluginConfigurationViewModel = "Matrix.Shared.Plugins.Multimedia.MultimediaViewModel"
                };
            }

            if (contentType == typeof(PicturePreview).FullName)
            {
                return new PluginWorkItem()
                {
                    Name = "PhotoAndMedia",
                    PluginNamespace = "Matrix.Shared.Plugins.Multimedia.MultimediaPlugin",
                    PluginConfigurationViewModel = "Matrix.Shared.Plugins.Multimedia.MultimediaViewModel"
                };
            }

            if (contentType == typeof(CallContactHint).FullName)
            {
                return new PluginWorkItem()
                {
                    Name = "Phone",
                    PluginNamespace = "Matrix.Shared.Plugins.Phone.PhonePlugin",
                    PluginConfigurationViewModel = "Matrix.Shared.Plugins.Phone.PhoneViewModel"
                };
            }


            if (contentType == typeof(LoggedCallPreview).FullName)
            {
                return new PluginWorkItem()
                {
                    Name = "Phone",
                    PluginNamespace = "Matrix.Shared.Plugins.Phone.PhonePlugin",
                    PluginConfigurationViewModel = "Matrix.Shared.Plugins.Phone.PhoneViewModel"
                };
            }

            return null;
        }

        /// <summary>
        /// Builds the action item that becomes the cell's default plugin for a preview type. Name
        /// and Description hold LabelName member names as strings, not translated text. ActionType
        /// and ActionValue carry the same action string. Erasable is false in every case, and that
        /// flag is what GetListItemIControlDefaultPluginToRemove later looks for in the serialized
        /// configuration. It covers the same types as GetPluginCategory, so for any type both
        /// lookups return a value or both return null.
        /// </summary>
        private PluginWorkItem GetExecutionPlugin(string contentType = null)
        {
            if (String.IsNullOrWhiteSpace(contentType))
                return null;

            if (contentType == typeof(ContactPreview).FullName)
            {
                return new PluginWorkItem()
                {
                    Name = nameof(LabelName.SelectContact),
                    Description = nameof(LabelName.SelectContactDescription),
                    ImagePath = "Browser.FavoriteBig.png",
                    ImagePath2 = "Browser.FavoriteBigN.png",
                    ItemColor = "#FF29BBC4",
                    ActionType = "SelectContact",
                    ActionValue = "SelectContact",
                    Erasable = false
                };
            }

            if (contentType == typeof(TextDocumentPreview).FullName)
            {
                return new PluginWorkItem()
                {
                    Name = nameof(LabelName.DisplayTextDocument),
                    Description = nameof(LabelName.DisplayTextDocumentDescription),
                    ImagePath = "Browser.FavoriteBig.png",
                    ImagePath2 = "Browser.FavoriteBigN.png",
                    ItemColor = "#FF29BBC4",
                    ActionType = "DisplayTextDocument",
                    ActionValue = "DisplayTextDocument",
                    Erasable = false
                };
            }

            // PhrasePreview uses the named colour DarkOrange, while the other entries use hex ARGB
            // strings, so whatever reads ItemColor must accept both forms.
            if (contentType == typeof(PhrasePreview).FullName)
            {
                return new PluginWorkItem()
                {
                    Name = nameof(LabelName.WritePhrase),
                    Description = nameof(LabelName.WritePhraseDescription),
                    ImagePath = "Browser.FavoriteBig.png",
                    ImagePath2 = "Browser.FavoriteBigN.png",
                    ItemColor = "DarkOrange",
                    ActionType = "WritePhrase",
                    ActionValue = "WritePhrase",
                    Erasable = false
                };
            }

            if (contentType == typeof(EmailPreview).FullName)
            {
                return new PluginWorkItem()
                {
                    Name = nameof(LabelName.OpenEmail),
                    Description = nameof(LabelName.OpenEmailDescription),
                    ImagePath = "Email.OpenEmailBig.png",
                    ImagePath2 = "Email.OpenEmailBigN.png",
                    ItemColor = "#FF29BBC4",
                    ActionType = "OpenEmail",
                    ActionValue = "OpenEmail",
                    Erasable = false
                };
            }

            if (contentType == typeof(PdfPreview).FullName)
            {
                return new PluginWorkItem()
                {
                    Name = nameof(LabelName.DisplayPdf),
                    Description = nameof(LabelName.DisplayPdfDescription),
                    ImagePath = "Browser.FavoriteBig.png",
                    ImagePath2 = "Browser.FavoriteBigN.png",
                    ItemColor = "#FF29BBC4",
                    ActionType = "DisplayPdf",
                    ActionValue = "DisplayPdf",
                    Erasable = false
                };
            }

            if (contentType == typeof(FavoriteWebsitePreview).FullName)
            {
                return new PluginWorkItem()
                {
                    Name = nameof(LabelName.DisplayFavorite),
                    Description = nameof(LabelName.DisplayFavoriteDescription),
                    ImagePath = "Browser.FavoriteBig.png",
                    ImagePath2 = "Browser.FavoriteBigN.png",
                    ItemColor = "#FF29BBC4",
                    ActionType = "DisplayFavorite",
                    ActionValue = "DisplayFavorite",
                    Erasable = false
                };
            }

            if (contentType == typeof(AudioPreview).FullName)
            {
                return new PluginWorkItem()
                {
                    Name = nameof(LabelName.SelectAudio),
                    Description = nameof(LabelName.SelectAudioDescription),
                    ImagePath = "Browser.FavoriteBig.png",
                    ImagePath2 = "Browser.FavoriteBigN.png",
                    ItemColor = "#FFF44611",
                    ActionType = "SelectAudio",
                    ActionValue = "SelectAudio",
                    Erasable = false
                };
            }

            if (contentType == typeof(VideoPreview).FullName)
            {
                return new PluginWorkItem()
                {
                    Name = nameof(LabelName.SelectVideo),
                    Description = nameof(LabelName.SelectVideoDescription),
                    ImagePath = "Browser.FavoriteBig.png",
                    ImagePath2 = "Browser.FavoriteBigN.png",
                    ItemColor = "#FFF44611",
                    ActionType = "SelectVideo",
                    ActionValue = "SelectVideo",
                    Erasable = false
                };
            }

            if (contentType == typeof(PicturePreview).FullName)
            {
                return new PluginWorkItem()
                {
                    Name = nameof(LabelName.SelectPicture),
                    Description = nameof(LabelName.SelectPictureDescription),
                    ImagePath = "Browser.FavoriteBig.png",
                    ImagePath2 = "Browser.FavoriteBigN.png",
                    ItemColor = "#FA6F05",
                    ActionType = "SelectPicture",
                    ActionValue = "SelectPicture",
                    Erasable = false
                };
            }

            if (contentType == typeof(CallContactHint).FullName)
            {
                return new PluginWorkItem()
                {
                    Name = nameof(LabelName.SelectCallContactHint),
                    Description = nameof(LabelName.SelectCallContactHintDescription),
                    ImagePath = "Browser.FavoriteBig.png",
                    ImagePath2 = "Browser.FavoriteBigN.png",
                    ItemColor = "#FFF44611",
                    ActionType = "SelectCallContactHint",
                    ActionValue = "SelectCallContactHint",
                    Erasable = false
                };
            }


            if (contentType == typeof(LoggedCallPreview).FullName)
            {
                return new PluginWorkItem()
                {
                    Name = nameof(LabelName.SelectLoggedCall),
                    Description = nameof(LabelName.SelectLoggedCallDescription),
                    ImagePath = "Browser.FavoriteBig.png",
                    ImagePath2 = "Browser.FavoriteBigN.png",
                    ItemColor = "#FFF44611",
                    ActionType = "SelectLoggedCall",
                    ActionValue = "SelectLoggedCall",
                    Erasable = false
                };
            }

            return null;
        }

        //We have to do this because from the common cell-content we can't create mor than one execution plugin
        //witch unables us to put all cell-content plugins in one cell, and all of them shouldn't be erasable
        //So we need to create one item-control-default plugin for each cell-content-type
        public List<ExecutionPlugin> ManageCellPluginsAndGetExecutionPluginsToRemove(Cell cell, bool add)
        {
            // Always returns a list, never null, so callers can iterate it without a check. A null
            // cell, a cell with no contents, or a first content whose ContentType is blank all
            // give an empty list.
            var executionPluinsToRemove = new List<ExecutionPlugin>();

            if(cell == null)
                return executionPluinsToRemove;

            // TextImage content is handled apart from the preview types: its undeletable plugins
            // are reported, but no default plugin is ever added for it, even when add is true.
            var imageTextItemManipulatorClass = typeof(Matrix.View.Controls.IControls.TextImage.TextImage).FullName;

            // Photo is in this list although neither lookup knows it, so for Photo content the
            // undeletable plugins are reported and the add step then returns early without
            // attaching anything.
            List<string> listItemIControlTypes = new List<string>()
            {
                typeof(FavoriteWebsitePreview).FullName,
                typeof(ContactPreview).FullName,
                typeof(Photo).FullName,
                typeof(EmailPreview).FullName,
                typeof(PdfPreview).FullName,
                typeof(TextDocumentPreview).FullName,
                typeof(AudioPreview).FullName,
                typeof(VideoPreview).FullName,
                typeof(PicturePreview).FullName,
                typeof(CallContactHint).FullName,
                typeof(LoggedCallPreview).FullName,
                typeof(PhrasePreview).FullName,
            };

            string contentType = null;
            // Only the first content decides the outcome; later contents in the cell are ignored.
            var content = cell.Contents?.FirstOrDefault();

            if (content != null)
            {
                contentType = content.ContentType;
            }

            if(!String.IsNullOrWhiteSpace(contentType))
            {
                if (contentType == imageTextItemManipulatorClass)
                {
                    executionPluinsToRemove = GetListItemIControlDefaultPluginToRemove(cell);
                }
                else
                {//if not image then we have to find the explict contenent tpye and generate for it the freamwork plugin
                    var isListItemIcontrol = listItemIControlTypes.Any(
                        element => element == contentType);

                    if (isListItemIcontrol)
                    {
                        // The list of undeletable plugins is taken before the new default is
                        // added, so it holds only the plugins that existed before this call. For
                        // example, a cell that already has one SelectContact default and is called
                        // again with add true returns that one plugin, and a second one is then
                        // attached.
                        executionPluinsToRemove = GetListItemIControlDefaultPluginToRemove(cell);

                        if (add)
                            AddListItemIControlDefaultPlugin(cell, contentType);
                    }
                    else
                    {
                        // For content types that are not list item previews, every execution
                        // plugin on the cell is returned for removal, erasable or not.
                        executionPluinsToRemove.AddRange(cell.ExecutionPlugins);
                    }
                }
            }

            return executionPluinsToRemove;
        }

        /// <summary>
        /// Attaches the default plugin for contentType by driving the plugin management view model
        /// the same way its own UI would. It does nothing when the cell is null, the type is blank,
        /// or either lookup returns null.
        /// </summary>
        public void AddListItemIControlDefaultPlugin(Cell cell, string contentType)
        {
            if (cell == null || String.IsNullOrWhiteSpace(contentType))
                return;

            var pluginCategory = GetPluginCategory(contentType);
            var pluginExecution = GetExecutionPlugin(contentType);

            if (pluginCategory == null || pluginExecution == null)
                return;

            // The view model is resolved from the application's Autofac container rather than
            // injected, so its lifetime depends on how PluginManagementViewModel is registered
            // there.
            var pluginVM = App.Container.Resolve<PluginManagementViewModel>();
            // Categories are loaded first, and the entity, category and plugin are assigned
            // afterwards. The command therefore runs with the cell and the two items built above
            // as its selection.
            pluginVM.SetPluginCategories();
            pluginVM.SelectedEntity = cell;
            pluginVM.SelectedCategory = pluginCategory;
            pluginVM.SelectedPlugin = pluginExecution; 
            pluginVM.SetExecutionPluginCommand.Execute(pluginVM);
        }

        public void RemoveListItemIControlDefaultPlugin(Cell cell)
        {
            if (cell == null)
                return;

            List<ExecutionPlugin> executionPluinsToRemove = null;

            if (cell.ExecutionPlugins != null)
            {
                foreach (var executionPlugin in cell.ExecutionPlugins)
                {
                    if (executionPlugin.Configurations != null)
                    {
                        bool isKeepIcontrlDefault = false;
                        foreach (var configuration in executionPlugin.Configurations)
                        {
                            if (configuration.Value.Contains("\"Erasable\":false") && !isKeepIcontrlDefault)
                            {
                                isKeepIcontrlDefault = true;
                            }
                        }

                        if (isKeepIcontrlDefault)
                        {
                            if (executionPluinsToRemove == null)
                                executionPluinsToRemove = new List<ExecutionPlugin>();

                            executionPluinsToRemove.Add(executionPlugin);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects the cell's execution plugins that carry the non-erasable default marker. A
        /// plugin qualifies when any one of its configurations has JSON text containing the exact
        /// substring "Erasable":false. That is the compact form JsonConvert.SerializeObject writes
        /// for the PluginWorkItemData stored by VMPluginConfiguration.SetConfiguration. Plugins
        /// with null Configurations are skipped, and the result is empty rather than null when
        /// nothing matches.
        /// </summary>
        public List<ExecutionPlugin> GetListItemIControlDefaultPluginToRemove(Cell cell)
        {
            var executionPluinsToRemove = new List<ExecutionPlugin>();

            if (cell == null)
                return executionPluinsToRemove;

            if (cell.ExecutionPlugins != null)
            {
                foreach (var executionPlugin in cell.ExecutionPlugins)
                {
                    if (executionPlugin.Configurations != null)
                    {
                        bool isKeepIcontrlDefault = false;
                        foreach (var configuration in executionPlugin.Configurations)
                        {
                            // This is a plain text test, not a JSON parse. Whitespace after the
                            // colon or a property with another name containing the same text would
                            // change the result.
                            if (configuration.Value.Contains("\"Erasable\":false") && !isKeepIcontrlDefault)
                            {
                                isKeepIcontrlDefault = true;
                            }
                        }

                        if (isKeepIcontrlDefault)
                        {
                            if (executionPluinsToRemove == null)
                                executionPluinsToRemove = new List<ExecutionPlugin>();

                            executionPluinsToRemove.Add(executionPlugin);
                        }
                    }
                }
            }

            return executionPluinsToRemove;
        }

        /// <summary>
        /// Reads only the first configuration of the plugin as JSON of type T. It returns
        /// default(T), which is null for these reference types, when the plugin is null, has no
        /// configurations, has a blank first value, fails JsonHelper.TryDeserialize, or throws
        /// anywhere along the way. Callers must therefore handle null.
        /// </summary>
        public T GetDeserializedConf<T>(ExecutionPlugin executionPlugin) where T : ConfigBase
        {
            var resultStyle = default(T);

            try
            {
                if (executionPlugin == null)
                    return resultStyle;

                // The second half adds nothing after the first; together they mean that an empty
                // Configurations list returns default before indexing at zero.
                if(executionPlugin.Configurations == null || (executionPlugin.Configurations?.Count < 1))
                    return resultStyle;

                var confValue = executionPlugin.Configurations[0]?.Value;

                if (String.IsNullOrWhiteSpace(confValue))
                    return resultStyle;

                if (!JsonHelper.TryDeserialize(confValue, out T resultStyle1))
                    return default;

                resultStyle = resultStyle1;

            }
            catch (Exception e)
            {
                resultStyle = default;
            }

            return resultStyle;
        }
    }
}
