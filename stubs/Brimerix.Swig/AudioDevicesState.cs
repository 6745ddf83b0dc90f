// Stand-in for the native core's audio state machine (Brimerix.Swig.audio, SWIG bindings of the
// C++ core), which replicates the driver's audio devices: whether a Bluetooth headset is plugged
// in and the state of the call audio. There is no driver here: the state is changed through
// setBtHeadsetPluggedIn and setAudioState, and while started each change fires the signals.
using System;
using Brimerix.Swig.common;

namespace Brimerix.Swig.audio
{
    /// <summary>The state of the call audio devices; its number is what the front end gets.</summary>
    public enum AudioState
    {
        Disconnected = 0,
        Connected = 1,
        Streaming = 2
    }

    /// <summary>A handle on a signal that carries an AudioState.</summary>
    public class SignalAudioStateCallback : SignalCallback<AudioState>
    {
        internal SignalAudioStateCallback(Signal<AudioState> signal) : base(signal)
        {
        }
    }

    public class AudioDevicesState : IDisposable
    {
        private readonly object _lock = new object();
        private readonly Signal<bool> _btHeadsetPluggedIn = new Signal<bool>();
        private readonly Signal<AudioState> _stateChanged = new Signal<AudioState>();
        private bool _started;
        private bool _plugged;
        private AudioState _state = AudioState.Disconnected;

        /// <summary>A new handle on every get, as the bindings give.</summary>
        public SignalBoolCallback onBtHeadsetPluggedIn => new SignalBoolCallback(_btHeadsetPluggedIn);

        public SignalAudioStateCallback onStateChanged => new SignalAudioStateCallback(_stateChanged);

        /// <summary>Starts following the devices; onDone gets the result (0: success).</summary>
        public void start(Action<error_code> onDone)
        {
            lock (_lock)
            {
                _started = true;
            }
            onDone(new error_code(0));
        }

        public void stop()
        {
            lock (_lock)
            {
                _started = false;
            }
        }

        public bool isBtHeadsetPluggedIn()
        {
            lock (_lock)
            {
                return _plugged;
            }
        }

        public AudioState getAudioState()
        {
            lock (_lock)
            {
                return _state;
            }
        }

        /// <summary>The driver's side: a headset is plugged in or out.</summary>
        public void setBtHeadsetPluggedIn(bool plugged)
        {
            bool fire;
            lock (_lock)
            {
                fire = _started && _plugged != plugged;
                _plugged = plugged;
            }
            if (fire)
            {
                _btHeadsetPluggedIn.Emit(plugged);
            }
        }

        /// <summary>The driver's side: the call audio changes state.</summary>
        public void setAudioState(AudioState state)
        {
            bool fire;
            lock (_lock)
            {
                fire = _started && _state != state;
                _state = state;
            }
            if (fire)
            {
                _stateChanged.Emit(state);
            }
        }

        public void Dispose()
        {
            stop();
        }
    }
}
