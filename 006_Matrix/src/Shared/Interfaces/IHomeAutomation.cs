/*
 * Home-automation device contract: connection settings (name, address, port, protocol), setup and
 * teardown for an EmittersEnum emitter, client initialization, sending an IR signal a given number
 * of times, and acquiring an IR code.
 */
using Matrix.Shared.Enums;

namespace Matrix.Shared.Interfaces
{
    public interface IHomeAutomation
    {
        string DeviceName { get; set; }

        string DeviceAddress { get; set; }

        int DevicePort { get; set; }

        string TransmissionProtocol { get; set; }

        void InitDevice(EmittersEnum deviceType);

        void DisposeDevice(EmittersEnum deviceType);

        bool InitializeClient();

        void SendIrSignal(string signal, int times, EmittersEnum outputDevice);

        void AcquireIrCode();
    }
}
