using Brimerix;
using Brimerix.AppService;
using Brimerix.Collections;
using Brimerix.Ipc;
using Brimerix.Tasks;
using Brimerix.Threading;
using Brimerix.UiCommon;
using Brimerix.Win32;
using System;
using System.Threading.Tasks;
using Windows.Foundation.Collections;

namespace Brimerix.WebPhoneClient
{
    /// <summary>
    /// This class implements the app service message handler for the 'SystemSleep' app service.
    /// Responsible for allowing and blocking system sleep on shout/split.
    /// 
    /// SystemSleepController (unison/shared/SystemSleepController.cpp) sends messages to this class 
    /// using the class 'MessagingInterfaces::CAppServiceClient'.
    /// Based on the requested action it will use SetThreadExecutionState to
    /// allow or block sleep.
    /// You can find more details about this functionality here: 
    /// https://docs.microsoft.com/en-us/windows/win32/api/winbase/nf-winbase-setthreadexecutionstate
    /// 
    /// Asssumptions:
    /// - Only WebPhoneClient can be on background (LiveTransportClient can only work when it is in foreground)
    /// - IpcPool guarantees there is only one instance of WebPhoneClient running
    ///   When LiveTransportClient is running in foreground WebPhoneClient will be closed thanks to the IpcPool guarantees.
    ///   When there is no Microsoft foreground process on both devices they will be running in the background
    /// 
    /// Message contract from CAppServiceClient process:
    /// 'AllowSleep' - Allow the system to sleep normally.
    /// 'PreventSleep' - Prevent the system from sleeping
    /// </summary>
    public class SystemSleepMessageHandler : BaseAppServiceMessageHandler
    {
        /// <summary>
        /// Serialises allow and prevent requests so execution state changes are applied in the
        /// order they arrive.
        /// </summary>
        private readonly AsyncLock _mutex = new AsyncLock();

        public SystemSleepMessageHandler(IIpcConnectableDuplexPipe pipe) 
            : base (pipe, "SystemSleepController")
        {
        }

        protected override async Task HandleMessageImpl(ValueSet message, Func<ValueSet, Task> response)
        {
            if (!message.TryGetValueTyped("function", out string func))
            {
                Logger.Log(level_enum.Error, "No function");
                return;
            }
            // Stays "UnknownFunction" for unrecognised functions, which still receive a response.
            string msg = "UnknownFunction";

            Logger.Log("func=" + func);

            switch (func)
            {
                case "AllowSleep":
                    msg = await HandleAllowSleep() ? "SleepAllowed" : "Failed";
                    break;
                case "PreventSleep":
                    msg = await HandleBlockSleep() ? "SleepBlocked" : "Failed";
                    break;
                default:
                    Logger.Log(level_enum.Error, "Error: Unrecoginzed function: " + func);
                    break;
            }

            await Respond(response, msg);
        }

        private async Task<bool> HandleAllowSleep()
        {
            return await _mutex.InvokeTaskWithResultLocked(async () => 
            { 
                // ES_CONTINUOUS on its own clears any earlier system-required request, letting the
                // system sleep again.
                return (await HandleRequestInternal(ThreadExecutionState.EXECUTION_STATE.ES_CONTINUOUS)).HasValue; 
            }, false);
        }

        private async Task<bool> HandleBlockSleep()
        {
            return await _mutex.InvokeTaskWithResultLocked(async () =>
            {
                // Continuous together with system-required keeps the request active until the next
                // call replaces it.
                return (await HandleRequestInternal(ThreadExecutionState.EXECUTION_STATE.ES_CONTINUOUS
                    | ThreadExecutionState.EXECUTION_STATE.ES_SYSTEM_REQUIRED)).HasValue; // Forces the system to ON
            }, false);
        }

        /// <summary>
        /// SetThreadExecutionState applies to the calling thread, so it runs on the main thread so
        /// both allow and prevent act on the same thread's state.
        /// </summary>
        private Task<ThreadExecutionState.EXECUTION_STATE?> HandleRequestInternal(ThreadExecutionState.EXECUTION_STATE flags)
        {
            var taskResult = new TaskCompletionSource<ThreadExecutionState.EXECUTION_STATE?>();

            MainThreadDispatcher.InvokeAsync(() =>
            {
                Logger.LogFunction();
                ThreadExecutionState.EXECUTION_STATE? prevState = ThreadExecutionState.SetThreadExecutionState(flags);
                Logger.Log($"prevState={prevState}");
                if (!prevState.HasValue)
                {
                    Logger.Log(level_enum.Error, "SetThreadExecutionState failed");
                }
                // Always completed, even on failure, so the awaiting lock is released; a null
                // result means the call failed.
                taskResult.SetResult(prevState);
            }, logDispatchLatency: true);

            return taskResult.Task;
        }

        private async Task Respond(Func<ValueSet, Task> response, string val)
        {
            var valueSet = new ValueSet
            {
                { "result", val }
            };
            await response(valueSet);
        }
    }
}
