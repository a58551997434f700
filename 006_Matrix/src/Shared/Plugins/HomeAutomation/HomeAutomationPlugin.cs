/*
 * Plugin that sends an infrared code taken from its configuration. Execute runs only when
 * CanRunConfig accepts the parameter for HomeAutomationConfiguration and a current configuration
 * exists, then hands that configuration to RunConfig. RunConfig accepts only a
 * HomeAutomationConfiguration that has PluginWorkItemData and a selected remote button, and passes
 * that button's Code to ConsoleLinker for transmission.
 */
namespace Matrix.Shared.Plugins.HomeAutomation
{
    using System;
    using System.Threading.Tasks;

    using Matrix.Shared.Models;

    /// <summary/>
    [IstanceType(PluginIstanceType.Multiple, "Matrix.Shared.Plugins.HomeAutomation.HomeAutomationConfiguration")]
    public class HomeAutomationPlugin : PluginBase
    {
        #region Init

        public override void Init()
        {
            base.Init();
        }

        #endregion

        #region Execute

        public override async Task Execute(object parameter)
        {
            if (!CanRunConfig(parameter, nameof(HomeAutomationConfiguration)) || CurrentConfiguration == null)
                return;

            await RunConfig(CurrentConfiguration);
        }
        /// <summary/>
        public override void Selected(params object[] parameters) {}
        #endregion

        /// <summary/>
        public override async Task RunConfig(object conf)
        {
            if (conf == null)
                return;

            // The as cast gives null for any other type, so a wrong configuration object ends the
            // run with no exception.
            var configFile = conf as HomeAutomationConfiguration;

            if (configFile == null)
                return;

            if (configFile.PluginWorkItemData == null)
                return;

            // SelectedRemoteButton is null-checked here; a configuration saved without a
            // chosen button ends the run quietly.
            if (configFile.SelectedRemoteButton == null)
                return;

            // Only the button's own Code is sent; the configuration's IrCode is not read here, and
            // an empty Code is not filtered out before sending.
            var irCode = configFile.SelectedRemoteButton.Code;
            await Utility.ConsoleLinker.Instance.TransmitIrCodeAsync(irCode);
        }
    }
}
