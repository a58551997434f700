using System.Threading.Tasks;

namespace ServiceReference1
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ServiceModel.ServiceContract(ConfigurationName = "ServiceReference1.IUirtService", CallbackContract = typeof(ServiceReference1.IUirtServiceCallback))]
    public interface IUirtService
    {
        [System.ServiceModel.OperationContract(Action = "http://tempuri.org/IUirtService/AcquireIrCode", ReplyAction = "http://tempuri.org/IUirtService/AcquireIrCodeResponse")]
        Task AcquireIrCodeAsync();

        [System.ServiceModel.OperationContract(Action = "http://tempuri.org/IUirtService/TransmitIrCode", ReplyAction = "http://tempuri.org/IUirtService/TransmitIrCodeResponse")]
        Task TransmitIrCodeAsync(string code);

        [System.ServiceModel.OperationContract(Action = "http://tempuri.org/IUirtService/GetAcquiredCode", ReplyAction = "http://tempuri.org/IUirtService/GetAcquiredCodeResponse")]
        Task<string> GetAcquiredCodeAsync();

        [System.ServiceModel.OperationContract(Action = "http://tempuri.org/IUirtService/CheckUirtPresence", ReplyAction = "http://tempuri.org/IUirtService/CheckUirtPresenceResponse")]
        Task<bool> CheckUirtPresenceAsync();

        [System.ServiceModel.OperationContract(Action = "http://tempuri.org/IUirtService/GetMachineHardwareInfo", ReplyAction = "http://tempuri.org/IUirtService/GetMachineHardwareInfoResponse")]
        Task<string> GetMachineHardwareInfoAsync();
    }

    [System.CodeDom.Compiler.GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    public interface IUirtServiceCallback
    {
        [System.ServiceModel.OperationContract(IsOneWay = true, Action = "http://tempuri.org/IUirtService/OnAcquiringCode")]
        void OnAcquiringCode(int cf, int pr, int ql);

        [System.ServiceModel.OperationContract(IsOneWay = true, Action = "http://tempuri.org/IUirtService/OnAcquiringComplete")]
        void OnAcquiringComplete(bool complete, string code);
    }
}
