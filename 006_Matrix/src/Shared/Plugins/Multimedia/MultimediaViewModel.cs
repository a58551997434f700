/*
 * Configuration view model for the multimedia plugin. Init creates a command that opens the
 * platform folder picker and stores the picked path as RootFolder. SendConfiguration sends nothing
 * until a root folder is set.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Plugins.MatrixSettings;
using Newtonsoft.Json;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Matrix.Shared.Plugins.Multimedia
{
    public class MultimediaViewModel : VMPluginConfiguration<MultimediaConfiguration>
    {
        public MultimediaViewModel(
            INavigationService navigationService,
            IConfigurationService configurationService) : base(navigationService, configurationService)
        {
        }

        public Command ChooseFolderPickerCommand { get; set; }

        public override void Init()
        {
            base.Init();

            // The command stays null until Init runs, so it must run before any binding uses the
            // command.
            ChooseFolderPickerCommand = new Command((o) => ChooseRootFolderPicker());

        }

        public override void SendConfiguration()
        {
            if (CurrentValue.RootFolder == null) return;
            base.SendConfiguration();
        }



        /// <summary>
        /// Because the method is async void, the command returns before the picker finishes, and
        /// RootFolder changes later.
        /// </summary>
        private async void ChooseRootFolderPicker()
        {
            string result;
            result = await DependencyService.Get<IFolderPicker>().PickSingleFolder();

            // A null or empty result clears the folder, so a later SendConfiguration sends
            // nothing.
            if (!string.IsNullOrEmpty(result))
            {
                CurrentValue.RootFolder = result;
            }
            else
            {
                CurrentValue.RootFolder = null;
            }
        }


    }
}
