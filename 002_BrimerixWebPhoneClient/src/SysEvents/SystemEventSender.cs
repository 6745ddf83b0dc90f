using Microsoft.Win32;
using System;
using System.Threading.Tasks;
using Brimerix.UiCommon;
using Brimerix.Ipc;
using Windows.Foundation.Collections;
using static Brimerix.Ipc.IpcExtensions;
using static Brimerix.UiCommon.Logger;

namespace Brimerix.WebPhoneClient.SysEvents
{
    /// <summary>
    /// Forwards every desktop event from the message sink to all pipes, and replays the last Sleep
    /// or Wakeup to any single pipe that reconnects so a late peer still learns the power state.
    /// </summary>
    public class SystemEventSender
    {
        public Func<Task> OnSuspendSent;
        public Action OnWakeupSent;

        private readonly WinMessageSink _messageSink;
        private readonly IpcPipeProvider _provider;
        private string _sleepState;

        public SystemEventSender(IpcPipeProvider provider)
        {
            _messageSink = new WinMessageSink();
            _messageSink.OnSleep += () => OnSystemEvent("Sleep");
            _messageSink.OnWakeup += () => OnSystemEvent("Wakeup");
            _messageSink.OnSessionEnd += () => OnSystemEvent("SessionEnd");
            _messageSink.OnSessionLock += () => OnSystemEvent("SessionLock");
            _messageSink.OnSessionUnlock += () => OnSystemEvent("SessionUnlock");
            _messageSink.OnDisplaySettingsChanged += () => OnSystemEvent("DisplaySettingsChanged");
            _messageSink.OnUserPreferenceChanged += () => OnSystemEvent("UserPreferenceChanged");
            _provider = provider;

            foreach (var pipe in _provider.Pipes)
            {
                if (pipe is IIpcConnectableDuplexPipe p)
                {
                    // Only connectable pipes can report reconnects; the lambda captures the pipe
                    // so the replay goes to that pipe alone rather than to the composite target.
                    p.ConnectionStateChanged += state => HandleConnectionChanged(pipe, state);
                }
            }
        }

        public void Start()
        {
            LogFunction();
            _messageSink.Start();
        }

        public void Stop()
        {
            LogFunction();
            _messageSink.Stop();
            // Clearing the state stops a reconnect after Stop from replaying a power event from
            // before the stop.
            _sleepState = null;
        }

        private async void OnSystemEvent(string evt)
        {
            LogFunction();
            // Keep track of the most recent narural power event as a indication of current state and to generate according event if needed on pipe-connect
            if (evt == "Sleep" || evt == "Wakeup")
            {
                // Only Sleep and Wakeup are remembered; lock, unlock and other events are never
                // replayed on reconnect.
                _sleepState = evt;
            }

            await SendEvent(_provider.CompositeTarget, evt);
        }

        private async void HandleConnectionChanged(IIpcClientPipe pipe, bool connected)
        {
            LogFunction();
            Logger.Log(string.Format("connected={0}, sleepState={1}", connected, _sleepState));
            // Notify the state upon reconnect if needed
            if (connected && _sleepState != null)
            {
                // A null state means no power event has been seen since construction or Stop, so
                // nothing is replayed.
                await SendEvent(pipe, _sleepState);
            }
        }

        private async Task SendEvent(IIpcClientPipe pipe, string evt)
        {
            LogFunction();
            // Notify for the local WebPhone to disconnect now,
            // so by the time Windows SUSPEND starts if can know for sure we are disconnected.
            if (evt == "Sleep")
            {
                Logger.Log("before notifying sleep");
                // The suspend callback is awaited before the pipe message, so a Sleep is only sent
                // once the local disconnect work has finished; a null callback or null task skips
                // the wait.
                Task suspendTask = OnSuspendSent?.Invoke();
                if (suspendTask != null)
                {
                    await suspendTask;
                }

                Logger.Log("after notifying sleep");
            }

            await pipe.SendMessageSafe(new ValueSet()
            {
                { "class", "SystemEvent" },
                { "event", evt }
            });

            // Notify for the local WebPhone to reconnect now,
            // so by the time the peer has network it will try to reconnect right away
            if (evt == "Wakeup")
            {
                Logger.Log("before notifying wakeup");
                // Runs after the message is sent, and is not awaited, so a slow reconnect never
                // delays the Wakeup notification.
                OnWakeupSent?.Invoke();
                Logger.Log("after notifying wakeup");
            }
        }
    }
}
