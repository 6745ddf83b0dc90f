/*
 * Answers pipe requests addressed to the "IpcUtils" class; the only function handled is
 * "KillProcess", which passes a process id to ProcessUtils.KillProcessInPackage and replies with
 * whether the kill succeeded.
 */
using Windows.Foundation.Collections;
using Brimerix.UiCommon;
using Brimerix.Ipc;
using System;
using Brimerix.WebPhoneClient;
using System.Threading.Tasks;
using Brimerix.Patterns;
using Brimerix.Errors;

namespace Brimerix.WebPhoneClient.Utils
{
    public class IpcUtilsHandler
    {

        /// <summary>
        /// The handler is attached in the constructor and never removed, so it lasts as long as the
        /// pipe raises the event.
        /// </summary>
        public IpcUtilsHandler(IIpcConnectableDuplexPipe pipe)
        {
            pipe.MessageReceived += HandleMessage;
        }

        /// <summary>
        /// Messages for other classes, or without a "function" key, are ignored with no reply;
        /// unknown function names also get no reply.
        /// </summary>
        public async void HandleMessage(ValueSet message, Func<ValueSet, Task> response)
        {
            if (!message.Keys.Contains("class") || message["class"] as string != "IpcUtils") return;
            if (!message.TryGetValue("function", out var function)) return;
            string func = function as string;
            Logger.Log("func=" + func);
            switch (func)
            {
                case "KillProcess":
                    // Expects "param1" to be a ValueSet whose "value" is an int; any other type
                    // returns without a response.
                    ValueSet pidParam = message["param1"] as ValueSet;
                    if (!(pidParam["value"] is int)) return;
                    int pid = (int)pidParam["value"];
                    Logger.Log("killing process id: " + pid.ToString());
                    bool killed = ProcessUtils.Instance.KillProcessInPackage(pid);
                    Logger.Log("Is process id: " + pid.ToString() + " killed? " + killed.ToString());
                    // The reply uses the key "Result" holding the boolean from the kill attempt.
                    ValueSet responseSet = new ValueSet() { { "Result", killed } };
                    try
                    {
                        await response(responseSet);
                    }
                    catch (Exception e)
                    {
                        // A failed reply is only logged, since this async void method has no
                        // caller to report it to.
                        Logger.Log(level_enum.Critical, "error sending response: " + ExceptionUtils.ToStringNoStack(e));
                    }

                    break;
            }
        }
    }
}
