/*
 * Wraps a Crestron CCriticalSection; callers pair Lock with Unlock in try/finally.
 */
namespace Janus.Utils
{
    using SS = Crestron.SimplSharp;

    internal class Sync
    {
        private SS.CCriticalSection _lock = new SS.CCriticalSection();

        public void Lock()
        {
            this._lock.Enter();
        }

        public void Unlock()
        {
            this._lock.Leave();
        }
    }
}
