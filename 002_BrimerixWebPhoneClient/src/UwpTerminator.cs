/*
 * Shuts down the UWP app in up to three stages. It first sends a LifeCycle quit message over the
 * duplex pipe and waits up to five seconds for a disconnect. If that fails, it waits up to ten
 * seconds for the pipe to reconnect and tries the same message once more. If that also fails, it
 * falls back to UwpProcessController.TerminateProcess with a quit argument, which activates the
 * app with that argument when its process is running.
 */
using Brimerix.Errors;
using Brimerix.Input;
using Brimerix.Ipc;
using Brimerix.Tasks;
using Brimerix.UiCommon;
using System;
using System.Threading.Tasks;
using Windows.Foundation.Collections;

namespace Brimerix.WebPhoneClient
{
    internal class UwpTerminator
    {
        readonly IIpcConnectableDuplexPipe _pipe;

        public UwpTerminator(IIpcConnectableDuplexPipe pipe)
        {
            _pipe = pipe;
        }

        public async Task TerminateUwp()
        {
            Logger.LogFunction();

            if (await SendQuitAndWaitForClose())
            {
                return;
            }

            Logger.Log("Failed sending quit event through app service. App service should reconnect, so try again then");

            try
            {
                // SendQuitAndWaitForClose catches its own exceptions, so only this reconnect wait
                // can reach the empty catch, which sends control on to the forced quit.
                await _pipe.WaitForConnection().TimeoutAfter(TimeSpan.FromSeconds(10));
                if (await SendQuitAndWaitForClose())
                {
                    Logger.Log("Successfully sent quit event through reconnected app service");
                    return;
                }
            }
            catch (TimeoutException)
            {
            }

            Logger.Log("Could not quit through app service. Quit with brute force");
            ForceQuitUwp();
        }
        private async Task<bool> SendQuitAndWaitForClose()
        {
            Logger.Log("Trying to send quit event through app service");
            ValueSet message = new ValueSet();
            message.Add("class", "LifeCycle");
            message.Add("command", "quit");
            try
            {
                await _pipe.SendMessage(message);
                Logger.Log("Sent quit event through app service and waiting for it to close");
                // A disconnect within five seconds counts as success; a failed send or a timeout
                // lands in the catch and yields false.
                await _pipe.WaitForDisconnection().TimeoutAfter(TimeSpan.FromSeconds(5));
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e.ToStringNoStack());
            }
            return false;
        }
        private void ForceQuitUwp()
        {
            Logger.LogFunction();
            UwpProcessController.TerminateProcess("/quit");
        }
    }
}
