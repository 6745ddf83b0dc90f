using Brimerix;
using Brimerix.AppService;
using Brimerix.Collections;
using Brimerix.Factory;
using Brimerix.Ipc;
using Brimerix.UiCommon;
using System;
using System.Threading.Tasks;
using Windows.Foundation.Collections;

namespace Brimerix.WebPhoneClient
{
    // This class implements the app service message handler for the 'connectivity monitor' app service.
    // It handles the 'InternetConnectivity' event and passes the connection state to the gallery plugin.
    // type of event is defined by the message function

    public class ConnectivityProxy : BaseAppServiceMessageHandler
    {
        /// <summary>
        /// Resolved per message rather than held, so the gallery plugin is looked up each time
        /// connectivity changes.
        /// </summary>
        private readonly IClassFactory _factory;

        public ConnectivityProxy(IClassFactory factory,
                                IIpcConnectableDuplexPipe pipe)
            : base(pipe, "Connectivity")
        {
            _factory = factory;
        }

        protected override async Task HandleMessageImpl(ValueSet message,
                                            Func<ValueSet, Task> response)
        {
            // Messages without a string "function" are dropped without a response.
            if (!message.TryGetValueTyped("function", out string func))
            {
                return;
            }

            Logger.Log("func=" + func);

            if (func == "InternetConnectivity")
            {
                // A missing or non-boolean "Connected" leaves the gallery state unchanged and
                // sends no response.
                if (!message.TryGetValueTyped("Connected", out bool connected))
                {
                    Logger.Log("Cannot get connected value");
                    return;
                }

                // Only "InternetConnectivity" is acted on; any other function is logged and
                // ignored with no response.
                var galleryPlugin = _factory.Resolve<MagicMove.IGalleryPlugin>();
                galleryPlugin.SetInternetStatus(connected);
            }
        }
    }
}
