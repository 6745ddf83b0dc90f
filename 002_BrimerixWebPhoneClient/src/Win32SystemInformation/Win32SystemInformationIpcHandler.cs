/*
 * Serves hardware and system information over the app-service pipe. "GetSystemInformation"
 * requests get Win32HwInfoProvider's result, serialized to JSON under the "result" key.
 * CacheInfoAsync calls the same provider without a request.
 */
using Brimerix.AppService;
using Brimerix.Collections;
using Brimerix.Ipc;
using Brimerix.SystemInformation;
using Brimerix.UiCommon;
using Windows.Foundation.Collections;
using Newtonsoft.Json;
using Brimerix.Patterns;

namespace Brimerix.WebPhoneClient.Win32SystemInformation
{
    public class Win32SystemInformationIpcHandler : BaseAppServiceMessageHandler
    {
        /// <summary>
        /// The handler is registered under the provider's type name, not under this class's name.
        /// </summary>
        public Win32SystemInformationIpcHandler(IIpcConnectableDuplexPipe pipe) : base(pipe, nameof(Win32HwInfoProvider))
        {
        }

        /// <summary>
        /// Calls the provider ahead of any request and discards the result.
        /// </summary>
        public async System.Threading.Tasks.Task CacheInfoAsync()
        {
            Logger.LogFunction(nameof(CacheInfoAsync));

            await Win32HwInfoProvider.GetSystemInformationAsync();
        }

        protected override async System.Threading.Tasks.Task HandleMessageImpl(ValueSet message, System.Func<ValueSet, System.Threading.Tasks.Task> response)
        {
            string func;
            if (!message.TryGetValueTyped("function", out func))
            {
                return;
            }

            Logger.Log("func=" + func);

            // Only this function gets a reply; any other name returns without a response.
            if (func == "GetSystemInformation")
            {
                var info = await Win32HwInfoProvider.GetSystemInformationAsync();
                // A null result from the provider is sent as a null "result" instead of the JSON
                // text "null".
                var serializedInfo = info == null ? null : JsonConvert.SerializeObject(info);

                var responseSet = new ValueSet
                {
                    { "result", serializedInfo }
                };

                await response(responseSet);
            }
        }
    }
}
