/*
 * Duplex WCF client whose operations forward directly to the channel. The InstanceContext given to
 * the constructor wraps the callback object, such as UirtServiceCallback, that receives
 * OnAcquiringCode and OnAcquiringComplete while a code is being acquired.
 */
using System.ServiceModel;
using System.Threading.Tasks;
using ServiceReference1;

namespace Matrix.Shared.Utility.UirtServiceHelperClasses
{
    public class UirtServiceClient : DuplexClientBase<IUirtService>, ServiceReference1.IUirtService
    {
        public Task AcquireIrCodeAsync() => this.Channel.AcquireIrCodeAsync();

        public Task TransmitIrCodeAsync(string code) => this.Channel.TransmitIrCodeAsync(code);

        public Task<string> GetAcquiredCodeAsync() => this.Channel.GetAcquiredCodeAsync();

        public Task<bool> CheckUirtPresenceAsync() => this.Channel.CheckUirtPresenceAsync();

        public Task<string> GetMachineHardwareInfoAsync() => this.Channel.GetMachineHardwareInfoAsync();

        public UirtServiceClient(InstanceContext callbackInstance)
            : base(callbackInstance)
        {
        }
    }
}
