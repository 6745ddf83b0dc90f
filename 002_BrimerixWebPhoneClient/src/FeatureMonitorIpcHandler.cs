/*
 * Handles messages on the "FeatureMonitor" app service channel. Only the
 * "OnRegistryChangedInternal" function does anything: it raises OnWaitForUwpToCloseThenLaunch and
 * then replies with Result set to RET_OK. A missing or different function gets no reply at all.
 */
using System;
using System.Threading.Tasks;
using Windows.Foundation.Collections;
using Windows.ApplicationModel;
using Brimerix;
using Brimerix.AppService;
using Brimerix.Collections;
using Brimerix.Ipc;
using Brimerix.UiCommon;
namespace Brimerix.WebPhoneClient
{
    /// <summary>
    /// So far this class only implements the message that notifies the Mobile App, a restart is required.
    /// Can be extended if needed
    /// </summary>
    class FeatureMonitorIpcHandler : BaseAppServiceMessageHandler
    {
        /// <summary>
        /// Raised synchronously inside HandleMessageImpl, so every subscriber has finished before
        /// the reply is sent.
        /// </summary>
        public event Action OnWaitForUwpToCloseThenLaunch;

        public FeatureMonitorIpcHandler(IIpcConnectableDuplexPipe pipe)
            : base(pipe, "FeatureMonitor")
        {
        }

        protected override async Task HandleMessageImpl (ValueSet message, Func<ValueSet, Task> response)
        {
            Object val = "";
            if (!message.TryGetValue("function", out val))
            {
                return;
            }
            // If "function" holds a value that is not a string, `as` gives null, and the check
            // below then returns without replying.
            string func = val as string;

            Logger.Log("func=" + func);

            if (func != "OnRegistryChangedInternal")
            {
                return;
            }
                         
            // With no subscribers this does nothing, but the caller still gets RET_OK.
            OnWaitForUwpToCloseThenLaunch?.Invoke();                        

            ValueSet valueSet = new ValueSet();
            valueSet.Add("Result", (int)COMMON_RET.RET_OK);
            await response(valueSet);
        }
    }
}
