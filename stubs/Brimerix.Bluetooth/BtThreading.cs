// Stand-in for the maker's Brimerix.Bluetooth library: the dispatcher that its Bluetooth work
// runs on, a thread of its own.
using Brimerix.Threading;

namespace Brimerix.Bluetooth.Threading
{
    public static class BtThreading
    {
        private static readonly object _lock = new object();

        /// <summary>Null until AllocateDedicatedDispatcher is called.</summary>
        public static IThreadDispatcher Dispatcher { get; private set; }

        /// <summary>Starts the Bluetooth thread; once allocated, the same dispatcher is kept.</summary>
        public static void AllocateDedicatedDispatcher()
        {
            lock (_lock)
            {
                if (Dispatcher == null)
                {
                    Dispatcher = new DedicatedDispatcher("BtThreading");
                }
            }
        }
    }
}
