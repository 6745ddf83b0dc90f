/*
 * Passes hotspot requests that arrive over the IPC pipe to HotspotMgr, and sends no-internet
 * notifications back over the same pipe. The constructor subscribes to the NoInternet pubsub
 * topic, so each publication sends a "Hotspot"/"NoInternet" event. Incoming messages are
 * dispatched on their "function" string: the four query functions reply through ReturnGlobal, and
 * the two notification functions send nothing back.
 */
using Brimerix.AppService;
using Brimerix.Collections;
using Brimerix.Ipc;
using Brimerix.UiCommon;
using Intel.PubSub.concrete;
using System;
using System.Threading.Tasks;
using Windows.Foundation.Collections;
using static Brimerix.WebPhoneClient.Plugins.Hotspot.HotspotMgr;

namespace Brimerix.WebPhoneClient.Plugins
{
    public sealed class HotspotICPSProxy : BaseAppServiceMessageHandler
    {
        private readonly IIpcDuplexPipe _pipe;
        private readonly Hotspot.HotspotMgr _hotspotMgr;

        public HotspotICPSProxy(IIpcConnectableDuplexPipe pipe,
                                Hotspot.HotspotMgr hotspotMgr,
                                NotificationPubsub notificationPubsub) : base(pipe, "Hotspot")
        {
            Logger.LogFunction();

            notificationPubsub.Subscribe(Topic.NoInternet, (topic, data) => Dispatch_NoInternetEvent());
           
            _pipe = pipe;
            _hotspotMgr = hotspotMgr;
        }

        public void Dispatch_NoInternetEvent()
        {
            _pipe.SendEvent("Hotspot", "NoInternet");
        }

        protected override async Task HandleMessageImpl(ValueSet message, Func<ValueSet, Task> response)
        {
            Logger.LogFunction();
            // A message without a string "function" entry is logged and dropped, and no reply is
            // sent.
            if (!message.TryGetValueTyped("function", out string function))
            {
                Logger.Error("Error: missing function definition");
                return;
            }

            Logger.Log($"function={function}");

            switch (function)
            {
                case "StartMonitor":
                    await response.ReturnGlobal(await _hotspotMgr.StartMonitor());
                    break;
                case "StopMonitor":
                    await response.ReturnGlobal(await _hotspotMgr.StopMonitor());
                    break;
                case "GetVersion":
                    // The version is sent as its ToString text, not as the version object.
                    await response.ReturnGlobal(_hotspotMgr.GetVersion().ToString());
                    break;
                case "IsIcpsRunning":
                    await response.ReturnGlobal(_hotspotMgr.IsICPSRunning());
                    break;
                // ReplayNotification and NotifyManualConnect only trigger the manager and send no
                // response, and an unknown function gets no response either.
                case "ReplayNotification":
                    _hotspotMgr.ReplayNotification();
                    break;
                case "NotifyManualConnect":
                    _hotspotMgr.NotifyManualConnect();
                    break;
                default:
                    Logger.Error($"Error: Unknown function: {function}");
                    break;
            }
        }
    }
}
