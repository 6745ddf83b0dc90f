using Brimerix.AppService;
using Brimerix.Patterns;
using Brimerix.Tasks;
using Brimerix.UiCommon;
using Brimerix.WebPhoneClient.SysEvents;
using System;
using System.Threading.Tasks;
using Windows.Foundation.Collections;
using Brimerix.Ipc;
using Brimerix.Errors;
using Windows.ApplicationModel;

namespace Brimerix.WebPhoneClient
{
    /// <summary>
    /// Stops the background task on suspend and restarts it on wakeup, but only when a suspend
    /// happened first.
    /// </summary>
    public class BackgroundTaskOrchestrator : IDisposable
    {
        private readonly BackgroundTaskLifecycleController _bgTaskController;
        private readonly SystemEventSender _eventSender;

        private bool _started;
        private bool _canWakeup;

        private readonly AsyncLock _handleLock = new AsyncLock();

        public BackgroundTaskOrchestrator(BackgroundTaskLifecycleController bgTaskController, SystemEventSender eventSender)
        {
            Logger.LogFunction();
            _bgTaskController = bgTaskController;
            _eventSender = eventSender;
        }

        public void Start()
        {
            Logger.LogFunction();
            
            if (_started)
            {
                Logger.Log("already started");
                return;
            }

            _eventSender.OnWakeupSent += HandleWakeup;
            // This is plain assignment, not +=, so it replaces any other suspend handler; Stop
            // clears it to null.
            _eventSender.OnSuspendSent = HandleSuspend;

            _started = true;
            // The flag is cleared under the lock so a wakeup that is already running does not see
            // a stale value.
            _handleLock.InvokeLocked(() =>
            {
                _canWakeup = false;
            });
        }

        public void Stop()
        {
            Logger.LogFunction();
            
            _eventSender.OnWakeupSent -= HandleWakeup;
            _eventSender.OnSuspendSent = null;
            // Any suspend or wakeup still waiting on the lock is cancelled.
            _handleLock.CancelAll();

            _started = false;
        }

        /// <summary>
        /// async void because it is an event handler: exceptions are not returned to the event
        /// sender.
        /// </summary>
        public async void HandleWakeup()
        {   
            if (!_started)
            {
                Logger.Log("not started");
                return;
            }

            await _handleLock.InvokeTaskLocked(async () =>
            {
                // A wakeup without an earlier suspend is ignored, so the task is not started
                // twice.
                if (!_canWakeup)
                {
                    Logger.Log("Although we got a wakeup event, we are not allowed to start the bg task. As we haven't stopped it in the firstplace.");
                    return;
                }
                
                Logger.Log("before starting bg task");
                await _bgTaskController.Start();
                Logger.Log("after starting bg task");
            });
        }

        public async Task HandleSuspend()
        {
            if (!_started)
            {
                Logger.Log("not started");
                return;
            }

            await _handleLock.InvokeTaskLocked(async () =>
            {
                // Set before stopping, so a wakeup that follows can restart the task even if Stop
                // fails.
                _canWakeup = true;
                
                Logger.Log("before stopping bg task");
                await _bgTaskController.Stop();
                Logger.Log("after stopping bg task");
            });
        }

        public void Dispose()
        {
            Logger.LogFunction();
            Stop();
        }
    }
}
