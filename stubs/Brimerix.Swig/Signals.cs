// Stand-in for the native core's signals (Brimerix.Swig.common, SWIG bindings of the C++ core's
// boost::signals2): a signal calls each slot connected to it, in the order they were connected,
// until the slot's connection is disconnected.
using System;
using System.Collections.Generic;

namespace Brimerix.Swig.common
{
    /// <summary>The link between a signal and one slot.</summary>
    public class connection : IDisposable
    {
        private Action _disconnect;

        internal connection(Action disconnect)
        {
            _disconnect = disconnect;
        }

        /// <summary>The slot is no longer called; a second disconnect does nothing.</summary>
        public void disconnect()
        {
            var disconnect = _disconnect;
            _disconnect = null;
            disconnect?.Invoke();
        }

        /// <summary>Releases the handle only: as in the core, the slot stays connected.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>The slots of one signal; each emit calls those connected at that moment.</summary>
    internal class Signal<T>
    {
        private readonly List<Action<T>> _slots = new List<Action<T>>();

        public connection Connect(Action<T> slot)
        {
            lock (_slots)
            {
                _slots.Add(slot);
            }
            return new connection(() =>
            {
                lock (_slots)
                {
                    _slots.Remove(slot);
                }
            });
        }

        public void Emit(T value)
        {
            Action<T>[] slots;
            lock (_slots)
            {
                slots = _slots.ToArray();
            }
            foreach (var slot in slots)
            {
                slot(value);
            }
        }
    }

    /// <summary>A handle on a signal; each handle is disposed on its own.</summary>
    public abstract class SignalCallback<T> : IDisposable
    {
        private readonly Signal<T> _signal;
        private bool _disposed;

        internal SignalCallback(Signal<T> signal)
        {
            _signal = signal;
        }

        public connection connect(Action<T> slot)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            return _signal.Connect(slot);
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }

    /// <summary>A handle on a signal that carries a bool.</summary>
    public class SignalBoolCallback : SignalCallback<bool>
    {
        internal SignalBoolCallback(Signal<bool> signal) : base(signal)
        {
        }
    }
}
