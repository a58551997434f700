/*
 * Provides a generic base for discovery classes that announce found devices of type T through the
 * DeviceDiscovered event. Subclasses implement StartDiscovery and StopDiscovery and call
 * RaiseDiscovery for each device they find. Subscribers are added and removed under a Sync lock.
 * Each instance gets its own debug printer, named from its runtime type.
 */
using Crestron.SimplSharp;

namespace Janus.Discovery
{
    using Crestron.SimplSharp;
    using Janus.Debug;
    using Janus.MessageHandler;
    using Janus.Utils;
    using SS = Crestron.SimplSharp;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Base Class for Discoverers
    /// 
    /// Simply means that you can rock up and hook into an event to discover new instances we discover
    /// </summary>
    internal abstract class Discoverer<T>
    {
        public delegate void DiscoveredEventHandler(Discoverer<T> discoverer, T theDevice);

        private event Discoverer<T>.DiscoveredEventHandler _DeviceDiscovered;

        protected Janus.Debug.Printer myDebugger;

        private Janus.Utils.Sync DiscoveredEventHandlerLock = new Janus.Utils.Sync();

        public Discoverer()
        {
            myDebugger = Manager.CreatePrinter(this);
        }

        /// <summary>
        /// Explicit add and remove accessors route every subscription change through
        /// DiscoveredEventHandlerLock.
        /// </summary>
        public event Discoverer<T>.DiscoveredEventHandler DeviceDiscovered
        {
            add
            {
                try
                {
                    this.DiscoveredEventHandlerLock.Lock();
                    _DeviceDiscovered += value;
                }
                finally
                {
                    this.DiscoveredEventHandlerLock.Unlock();
                }
            }
            remove
            {
                try
                {
                    this.DiscoveredEventHandlerLock.Lock();
                    _DeviceDiscovered -= value;
                }
                finally
                {
                    this.DiscoveredEventHandlerLock.Unlock();
                }
            }
        }

        /// <summary>
        /// Handlers run synchronously on the thread that calls RaiseDiscovery, in subscription
        /// order. An exception from one handler stops the rest and propagates to the caller. With
        /// no subscribers, only the first log line is written.
        /// </summary>
        protected void RaiseDiscovery(T found)
        {
            this.myDebugger.PrintLine("RaiseDiscovery");
            if (null != _DeviceDiscovered)
            {
                this.myDebugger.PrintLine("RaiseDiscovery1");
                _DeviceDiscovered(this, found);
            }
        }

        /// <summary>
        /// Start performing discovery
        /// </summary>
        public abstract void StartDiscovery();

        /// <summary>
        /// Stop Discovery and clean up
        /// </summary>
        public abstract void StopDiscovery();
    }
}
