/*
 * Carries out multimedia actions chosen by the work item's action value. Execute checks that the
 * parameter targets this configuration type and that a current configuration exists, then calls
 * RunConfig. RunConfig acts only in player mode with a player service. It either broadcasts a
 * root-folder change through MessagingCenter or forwards switch, on/off and shoot commands to the
 * platform renderer of the first camera among the player's content managers. Other keys go to the
 * base implementation.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Matrix.View.Controls.IControls.DCamera;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Matrix.Shared.Plugins.Multimedia
{
    /// <summary>
    /// The attribute pairs this plugin with its configuration type by full name.
    /// </summary>
    [IstanceType(PluginIstanceType.Multiple, "Matrix.Shared.Plugins.Multimedia.MultimediaConfiguration")]
    public class MultimediaPlugin : PluginBase
    {
        public async override Task Execute(object parameter)
        {
            // Any exception from checking or running the configuration is caught and dropped, so
            // Execute always completes normally.
            try
            {
                if (!CanRunConfig(parameter, nameof(MultimediaConfiguration)) || CurrentConfiguration == null)
                    return;

                await RunConfig(CurrentConfiguration);
            }
            catch (Exception)
            {
            }
        }

        public override async Task RunConfig(object conf)
        {
            // A configuration of another type, or one without work item data, is ignored.
            var configuration = conf as MultimediaConfiguration;
            if (configuration == null)
                return;

            if (configuration.PluginWorkItemData == null)
                return;

            var eventKey = configuration.PluginWorkItemData.ActionValue;

            var playerservice = AppViewModel.App.PlayerService;

            // Outside player mode nothing runs, not even the base handler for unknown keys.
            if (playerservice == null || !AppViewModel.App.IsPlayer) return;
                
            if (eventKey == "ChangeMultimediaRootFolder")
            {
                // Subscribers receive the configured RootFolder with this plugin as the sender.
                MessagingCenter.Send(this, "ChangeMultimediaRootFolder",configuration.RootFolder);
            }
            else
            if (eventKey == "CA_Switch")
            {
                // Each camera key looks up the camera again, and the command is skipped when there
                // is none.
                var dcamera = getDCamera(playerservice.CurrentContentManagers);
                if(dcamera!=null)
                    await ((dcamera.LastPlatformRendererInstance as IControlCameraPreviewPlatformRenderer).ReverseCamera());
            }
            else
            if (eventKey == "CA_OnOff")
            {
                var dcamera = getDCamera(playerservice.CurrentContentManagers);
                if (dcamera != null)
                    await ((dcamera.LastPlatformRendererInstance as IControlCameraPreviewPlatformRenderer).TurnOnOffCameraAsync());
            }
            else
            if (eventKey == "CA_Shoot")
            {
                var dcamera = getDCamera(playerservice.CurrentContentManagers);
                if (dcamera != null)
                    await ((dcamera.LastPlatformRendererInstance as IControlCameraPreviewPlatformRenderer).TakePictureAsync());
            }
            else
               await base.RunConfig(conf);
        }

        private Matrix.View.Controls.IControls.DCamera.DCamera getDCamera(System.Collections.ObjectModel.ObservableCollection<Matrix.View.Controls.ContentManager> contentManagers)
        {
            // Returns the first manager whose content type string exactly names the camera control
            // and whose current control is that type. A type match with a different control is
            // skipped and the search goes on, and the result is null when nothing matches.
            foreach (var cm in contentManagers)
            {
                if (cm.CurrentContent.ContentType == "Matrix.View.Controls.IControls.DCamera.DCamera")
                {

                    var dc = cm.CurrentControl as Matrix.View.Controls.IControls.DCamera.DCamera;
                    if (dc != null)
                        return dc;
                }

            }
            return null;
        }


    }
}
