/*
 * Restarts the UWP process on request over the app-service pipe. It waits for the process to exit
 * on its own, force-terminates it if it is still running, and then creates a new one. IsRestarting
 * is true while a restart is in progress.
 */
using System;
using Brimerix.AppService;
using Brimerix.Collections;
using Brimerix.DesktopServicesContract;
using Brimerix.Ipc;
using Brimerix.UiCommon;
using Windows.Foundation.Collections;

namespace Brimerix.WebPhoneClient
{
    internal class UwpProcessRestarter : BaseAppServiceMessageHandler
    {
        public bool IsRestarting { get; private set; }

        public UwpProcessRestarter(IIpcConnectableDuplexPipe pipe) : base(pipe, nameof(UwpProcessRestarter))
        {
        }

        /// <summary>
        /// Async void, so callers cannot await the restart; IsRestarting is their only way to see
        /// that it is still running.
        /// </summary>
        public async void RestartUwpProcess(TimeSpan relaunchTimeout)
        {
            Logger.LogFunction(nameof(RestartUwpProcess));

            IsRestarting = true;
            var timeout = (int)relaunchTimeout.TotalMilliseconds;
            var isProcessRunning = UwpProcessController.IsProcessRunning;
            // Polls every 100 ms for timeout / 100 rounds; a 1500 ms timeout gives 15 checks, and
            // TimeSpan.Zero gives none, leaving the value read just before the loop.
            for(var i = 0; i < timeout / 100; i++)
            {
                isProcessRunning = UwpProcessController.IsProcessRunning;
                if (!isProcessRunning)
                {
                    break;
                }

                await System.Threading.Tasks.Task.Delay(100);
            }

            Logger.Log($"finished waiting {nameof(isProcessRunning)}={isProcessRunning})");

            // A process that is still running gets /quit through TerminateProcess and then up to
            // 3000 ms to exit before a new one is started.
            if (isProcessRunning)
            {
                UwpProcessController.TerminateProcess(ProcessUtils.ARGUMENT_QUIT);
                Logger.Log("after brute-force terminated the uwp process");
                UwpProcessController.Process?.WaitForExit(3000);
            }

            // A new process is created whether or not the old one was confirmed to have exited.
            UwpProcessController.CreateProcess(null);
            Logger.Log("done relaunching a new uwp process");
            IsRestarting = false;
        }

        protected override async System.Threading.Tasks.Task HandleMessageImpl(ValueSet message, Func<ValueSet, System.Threading.Tasks.Task> response)
        {
            string func;
            if (!message.TryGetValueTyped("function", out func))
            {
                return;
            }

            Logger.Log("func=" + func);

            var responseSet = new ValueSet();

            // The reply is sent before the restart begins; RestartUwpProcess is not awaited, so
            // the handler returns while the restart continues.
            if (func == "RestartUwpProcess")
            {
                responseSet.Add("result", "RestartInvoked");
                await response(responseSet);
                RestartUwpProcess(TimeSpan.Zero);
                return;
            }

            // Any other function name gets an UnknownFunc result; a message without a "function"
            // key gets no reply.
            responseSet.Add("result", UwpProcessRestarterApi.Response.UnknownFunc);
            await response(responseSet);
        }
    }
}
