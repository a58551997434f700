/*
 * Speaks text or forwards reading requests when a speak configuration runs. Execute uses
 * CanRunConfig to check that the parameters fit a SpeakConfiguration, then passes the stored
 * CurrentConfiguration to RunConfig. RunConfig picks its action by the name of the configuration's
 * work item. It reads the current cell's text itself, speaks the configured custom text or stops
 * speech, and for time, date and highlighted reading it sends a message with the same name. Both
 * methods catch and discard every exception, so a failing step ends the call silently.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Matrix.Shared.Plugins.Speak;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using System.Net.Http;
using Matrix.Shared;
using PCLStorage;
using Xamarin.Essentials;

using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Xamarin.Forms;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Newtonsoft.Json;
using Autofac;

namespace Matrix.Shared.Plugins.Speak
{
    /// <summary>
    /// Ties the plugin to its configuration type by full type name and marks it as allowing
    /// multiple instances.
    /// </summary>
    [IstanceType(PluginIstanceType.Multiple, "Matrix.Shared.Plugins.Speak.SpeakConfiguration")]
    public class SpeakPlugin : PluginBase
    {
        /// <summary>
        /// Resolves the platform text-to-speech service again on every access.
        /// </summary>
        ITextToSpeech CurrentTts
        {
            get
            {
                return DependencyService.Get<ITextToSpeech>();
            }
        }

        public override async Task Execute(object parameters)
        {
            try
            {
                // Nothing runs unless the parameters fit and CurrentConfiguration is non-null.
                bool hasConf = CanRunConfig(parameters, nameof(SpeakConfiguration));
                if (hasConf && CurrentConfiguration != null)
                {
                    await RunConfig(CurrentConfiguration);
                }
            }
            catch (Exception)
            {
            }
        }

        public override async Task RunConfig(object conf)
        {
            try
            {
                // Returns without effect when conf is null, is not a SpeakConfiguration, or has no
                // work item data to dispatch on.
                if (conf == null) return;
                var target = conf as SpeakConfiguration;
                if (target == null) return;

                if (target.PluginWorkItemData == null) return;

                var textToReadAndHighlight = target.DefaultTextToSpeech;


                // If the user has no voice chosen, the default voice is stored into the shared
                // user settings before any branch runs, so later calls find it already set.
                UserSettings userAcc = App.Container.Resolve<ICurrentStateService>().CurrentUserSettings;

                if (userAcc.CurrentUserTtsVoice == null)
                {
                    userAcc.CurrentUserTtsVoice = userAcc.DefaultVoice;
                }

                if (target.PluginWorkItemData.Name == "ReadCellText")
                {
                    // Only the first content of the current cell is read, and its ContentType
                    // string selects how the text is obtained.
                    var content = CurrentStateService.CurrentCell.Contents.FirstOrDefault();
                    if (content.ContentType == "Matrix.View.Controls.IControls.TextImage.TextImage")
                    {
                        TextImageConf textImageConf = JsonConvert.DeserializeObject<TextImageConf>(content.Value);
                        // When a content manager currently shows this cell, the text from the live
                        // view model is spoken instead of the stored JSON value.
                        var contentManager = AppViewModel.App.PlayerService.CurrentContentManagers.FirstOrDefault(contManager => contManager.DisplayedCellID == CurrentStateService.CurrentCell.ID);

                        if (contentManager != null)
                        {
                            textImageConf = (contentManager.CurrentControl.BindingContext as TextImageViewModel).CurrentValue;
                            var text = (contentManager.CurrentControl.BindingContext as TextImageViewModel).CurrentValue.ContentText;
                            DependencyService.Get<ITextToSpeech>().Speak(text);
                            return;
                        }
                        else
                        {
                            var text = textImageConf.ContentText;
                            DependencyService.Get<ITextToSpeech>().Speak(text);
                            return;
                        }

                    }
                    else if (content.ContentType == "Matrix.View.Controls.IControls.PredictionCell.PredictionCell")
                    {
                        // A prediction cell is spoken only if a content manager shows it;
                        // otherwise this branch ends without speaking.
                        var contentManager = AppViewModel.App.PlayerService.CurrentContentManagers.FirstOrDefault(contManager => contManager.DisplayedCellID == CurrentStateService.CurrentCell.ID);
                        if (contentManager != null)
                        {
                            var contentVM = contentManager.CurrentControl.BindingContext as Matrix.View.Controls.IControls.PredictionCell.PredictionCellViewModel;
                            DependencyService.Get<ITextToSpeech>().Speak(contentVM.WordToDisplay);
                            return;
                        }
                    }

                }
                else if (target.PluginWorkItemData.Name == "ReadTime")
                {
                    // Time, date and the Read variants are not spoken here; a message with the
                    // work item's name is sent through SendMessage.
                    await SendMessage("ReadTime");
                    return;
                }
                else if (target.PluginWorkItemData.Name == "ReadDate")
                {
                    await SendMessage("ReadDate");
                    return;
                }
                else if (target.PluginWorkItemData.Name == "ReadCustomText")
                {
                    // Speaks DefaultTextToSpeech as stored, and unlike the cell branches this one
                    // awaits the speech task.
                    await DependencyService.Get<ITextToSpeech>().Speak(textToReadAndHighlight);
                    return;
                }
                else if (target.PluginWorkItemData.Name == "Read")
                {
                    await SendMessage("Read");
                    return;
                }
                else if (target.PluginWorkItemData.Name == "ReadAndHighlightWord")
                {
                    await SendMessage("ReadAndHighlightWord");
                    return;
                }
                else if (target.PluginWorkItemData.Name == "ReadAndHighlightPhrase")
                {
                    await SendMessage("ReadAndHighlightPhrase");
                    return;
                }
                else if (target.PluginWorkItemData.Name == "StopReading")
                {
                    // StopReading halts speech; a work item name that matches none of these
                    // branches does nothing.
                    DependencyService.Get<ITextToSpeech>().StopSpeech();

                }

            }
            catch (Exception ex)
            {

            }
        }
    }

}
