/*
 * Forwards audio device changes from an AudioDevicesState to the other end of an IPC pipe, and
 * answers refresh requests that arrive on that pipe. Start connects handlers to the
 * Bluetooth-headset and audio-state signals and then starts the state object. Each change goes out
 * as a ValueSet holding class "AudioState", an event name and a value. Stop detaches and disposes
 * the handlers and stops the state object. A "refresh" command makes SendUpdate push the current
 * values in the same two message shapes, but only between Start and Stop.
 */
using Brimerix.Ipc;
using Brimerix.Swig.audio;
using Brimerix.Swig.common;
using Brimerix.UiCommon;
using System;
using System.Threading.Tasks;
using ValueSet = Windows.Foundation.Collections.ValueSet;

namespace Brimerix.WebPhoneClient.SysEvents
{
    public class AudioStateSender
    {
        private readonly AudioDevicesState _audioDevicesState;
        private readonly IIpcDuplexPipe _pipe;
        private bool _started = false;
        /// <summary>
        /// Stop needs these callback objects and their connections to detach and dispose them; all
        /// four are null before Start and after Stop.
        /// </summary>
        private SignalBoolCallback _onBtHeadsetPluggedInCallback = null;
        private connection _onBtHeadsetPluggedInConnection = null;
        private SignalAudioStateCallback _onAudioStateChangedCallback = null;
        private connection _onAudioStateChangedConnection = null;

        public AudioStateSender(IIpcDuplexPipe pipe, AudioDevicesState audioDevicesState)
        {
            _audioDevicesState = audioDevicesState;
            _pipe = pipe;
            // The subscription is made in the constructor, so refresh commands arrive even before
            // Start; SendUpdate drops them while not started.
            _pipe.MessageReceived += OnMessageReceived;
        }

        public void Start()
        {
            Logger.LogFunction();

            // Repeat calls return here, so the handlers are not connected twice.
            if (_started)
            {
                Logger.Log("Already started");
                return;
            }

            _onBtHeadsetPluggedInCallback = _audioDevicesState.onBtHeadsetPluggedIn;
            _onBtHeadsetPluggedInConnection = _onBtHeadsetPluggedInCallback.connect(async (bool plugged) =>
            {
                Logger.Log($"onBtHeadsetPluggedIn: plugged={plugged}");

                ValueSet message = new ValueSet
                {
                        { "class", "AudioState" },
                        { "event", "BtHeadsetPlugged" },
                        { "value", plugged }
                };
                // The headset value goes as a bool, while the audio-state handler below sends its
                // enum cast to int.
                await _pipe.SendMessageSafe(message);
            });

            _onAudioStateChangedCallback = _audioDevicesState.onStateChanged;
            _onAudioStateChangedConnection = _onAudioStateChangedCallback.connect(async (AudioState state) =>
            {
                Logger.Log($"onStateChanged: state={(int)state}");

                ValueSet message = new ValueSet
                {
                        { "class", "AudioState" },
                        { "event", "AudioDevices" },
                        { "value", (int)state }
                };
                await _pipe.SendMessageSafe(message);
            });

            // The completion callback only logs the error code, and _started is set whether or not
            // start succeeded.
            _audioDevicesState.start((error_code ec) =>
            {
                Logger.Log($"AudioDevicesState.start returned {ec.value()}");
            });

            _started = true;
        }

        public void Stop()
        {
            Logger.LogFunction();

            if (!_started)
            {
                Logger.Log("Already stopped");
                return;
            }

            // Each connection is disconnected and disposed before its callback object, and every
            // field is nulled so a later Start connects fresh ones.
            if (null != _onBtHeadsetPluggedInConnection)
            {
                _onBtHeadsetPluggedInConnection.disconnect();
                _onBtHeadsetPluggedInConnection.Dispose();
                _onBtHeadsetPluggedInConnection = null;
            }

            if (null != _onBtHeadsetPluggedInCallback)
            {
                _onBtHeadsetPluggedInCallback.Dispose();
                _onBtHeadsetPluggedInCallback = null;
            }

            if (null != _onAudioStateChangedConnection)
            {
                _onAudioStateChangedConnection.disconnect();
                _onAudioStateChangedConnection.Dispose();
                _onAudioStateChangedConnection = null;
            }

            if (null != _onAudioStateChangedCallback)
            {
                _onAudioStateChangedCallback.Dispose();
                _onAudioStateChangedCallback = null;
            }

            // The state object is stopped only after both handlers are detached, so a change
            // raised while stopping is not sent.
            _audioDevicesState.stop();

            _started = false;
        }

        /// <summary>
        /// Sends the current headset state and then the audio state, using the same event names as
        /// the live handlers, so the receiver cannot tell a refresh from a change. Because the
        /// method is async void, callers cannot await it, and exceptions from the sends are not
        /// returned to them.
        /// </summary>
        public async void SendUpdate()
        {
            if (!_started)
            {
                Logger.Log("Not started");
                return;
            }

            bool plugged = _audioDevicesState.isBtHeadsetPluggedIn();
            Logger.Log($"onBtHeadsetPluggedIn: plugged={plugged}");

            ValueSet message1 = new ValueSet
            {
                { "class", "AudioState" },
                { "event", "BtHeadsetPlugged" },
                { "value", plugged }
            };
            // The query and send below wait for this send to finish, which keeps the two messages
            // in order.
            await _pipe.SendMessageSafe(message1);

            AudioState state = _audioDevicesState.getAudioState();
            Logger.Log($"onStateChanged: state={(int)state}");

            ValueSet message2 = new ValueSet
            {
                { "class", "AudioState" },
                { "event", "AudioDevices" },
                { "value", (int)state }
            };
            await _pipe.SendMessageSafe(message2);
        }

        private void OnMessageReceived(ValueSet message, Func<ValueSet, Task> response)
        {
            // A message is ignored if it has no class key, names another class, or has a class
            // value that is not a string.
            if (!message.Keys.Contains("class") || message["class"] as string != "AudioState")
            {
                return;
            }

            if (message.Keys.Contains("command"))
            {
                string command = (string)message["command"];
                Logger.Log($"command={command}");

                // Only "refresh" is acted on; any other command is logged as an error, and a
                // message without a command key does nothing.
                if (command == "refresh")
                {
                    SendUpdate();
                }
                else
                {
                    Logger.Log(level_enum.Error, "unknown command");
                    // Ignore
                }
            }
        }
    }
}
