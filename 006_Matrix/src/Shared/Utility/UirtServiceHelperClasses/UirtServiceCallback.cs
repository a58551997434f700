/*
 * Turns the service's duplex callbacks into .NET events: each progress callback raises
 * SignalProgressChanged, and each completion raises CodeAcquired. Callbacks that arrive while no
 * handler is subscribed are dropped.
 */
namespace Matrix.Shared.Utility.UirtServiceHelperClasses
{
    using ServiceReference1;

    public class UirtServiceCallback : IUirtServiceCallback
    {

        public delegate void SignalProgressInfoDelegate(SignalInfoArgs args);
        public delegate void SignalStatusDelegate(CodeInfoArgs args);

        public event SignalProgressInfoDelegate SignalProgressChanged;
        public event SignalStatusDelegate CodeAcquired;

        #region Implementation of IUirtServiceCallback

        public void OnAcquiringCode(int cf, int pr, int ql)
        {
            SignalProgressChanged?.Invoke(new SignalInfoArgs { Frequency = cf, Progress = pr, Quality = ql });
        }

        public void OnAcquiringComplete(bool complete, string code)
        {
            // A null or empty code raises nothing, even when complete is true.
            if (string.IsNullOrEmpty(code)) return;
            CodeAcquired?.Invoke(new CodeInfoArgs { Code = code, Complete = complete });
        }

        #endregion
    }
}
