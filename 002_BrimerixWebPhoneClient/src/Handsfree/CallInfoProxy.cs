/*
 * Connects a duplex IPC pipe to the call window manager. Incoming messages carry a function name,
 * JSON args and an instance id. HandleMessageImpl checks those fields, passes the args to the
 * matching CallUiManager method and replies with a result flag. In the other direction, button
 * actions raised by the manager become "HandsfreeUi" event messages written to the same pipe. When
 * the pipe reports a disconnect, the manager is stopped so no window from the old connection stays
 * open.
 */
using Newtonsoft.Json;
using Brimerix.AppService;
using Brimerix.Collections;
using Brimerix.Ipc;
using Brimerix.UiCommon;
using System;
using System.Threading.Tasks;
using Windows.Foundation.Collections;

namespace Brimerix.WebPhoneClient.Handsfree
{
    /// <summary>
    /// All handlers are attached once in the constructor and nothing here detaches them, so the
    /// proxy stays wired to the manager and pipe it was built with.
    /// </summary>
    class CallInfoProxy : BaseAppServiceMessageHandler
    {
        private readonly CallUiManager _uiManager;
        private readonly IIpcConnectableDuplexPipe _pipe;

        /// <summary>
        /// The base gets the same pipe and the class name "HandsfreeUi", which SendEvent also puts
        /// on every outgoing message.
        /// </summary>
        public CallInfoProxy(IIpcConnectableDuplexPipe pipe, CallUiManager uiManager) : base(pipe, "HandsfreeUi")
        {
            _uiManager = uiManager;
            _uiManager.Hangup += UiManager_Hangup;
            _uiManager.Hold += UiManager_Hold;
            _uiManager.Audio += UiManager_Audio;
            _uiManager.Mute += UiManager_Mute;
            _uiManager.Keypad += UiManager_Keypad;
            _uiManager.Cancel += UiManager_Cancel;
            _uiManager.Retry += UiManager_Retry;

            _pipe = pipe;
            _pipe.ConnectionStateChanged += OnConnectionStateChanged;
        }

        private void OnConnectionStateChanged(bool connected)
        {
            Logger.Log($"connected={connected}");

            // Only a disconnect acts. Stop closes the window without hanging up and drops every
            // tracked call.
            if (!connected)
            {
                _uiManager.Stop();
            }
        }

        /// <summary>
        /// Every message with a function, args and instanceId gets a reply; "result" is true unless
        /// the function name is unknown or a step throws.
        /// </summary>
        protected override async Task HandleMessageImpl(
        ValueSet message,
        Func<ValueSet, Task> response)
        {
            // This starts as false so that every early return below, and any exception, still
            // replies with false through the finally block.
            var result = new ValueSet { { "result", false } };
            try
            {
                if (!message.TryGetValueTyped("function", out string func))
                {
                    Logger.Log(level_enum.Error, $"Missing function");
                    return;
                }
                Logger.Log($"func={func}");

                if (!message.TryGetValueTyped("args", out string args))
                {
                    Logger.Log(level_enum.Error, $"Missing arguments");
                    return;
                }
                Logger.Log($"Args={Logger.PII(args)}");

                if (!message.TryGetValueTyped("instanceId", out string instanceIdStr))
                {
                    Logger.Log(level_enum.Error, $"Missing instance ID");
                    return;
                }
                Logger.Log($"InstanceId={instanceIdStr}");
                // Guid.Parse throws on a malformed id. The finally block still replies with false,
                // and the exception then leaves this method.
                var instanceId = Guid.Parse(instanceIdStr);

                // Set only after the dispatch finished, so a handler that throws leaves false in the
                // reply.
                switch (func)
                {
                    case "NewCall":
                        await _uiManager.ProcessNewCallInfo(instanceId, args);
                        break;

                    case "UpdateCall":
                        await _uiManager.ProcessCallInfoUpdate(instanceId, args);
                        break;

                    case "ShowConnection":
                        _uiManager.ProcessShowConnection(instanceId, args);
                        break;

                    case "ShowError":
                        _uiManager.ProcessShowError(instanceId, args);
                        break;

                    case "PopCallWindow":
                        _uiManager.ProcessPopCallWindow();
                        break;

                    case "CloseWindow":
                        _uiManager.ProcessCloseWindow();
                        break;

                    // An unknown name returns before result is set, so the reply carries false.
                    default:
                        Logger.Log(level_enum.Error, $"Unsupported function: {func}");
                        return;
                }
                result["result"] = true;
            }
            finally
            {
                await response(result);
            }
        }

        #region Fire events
        /// <summary>
        /// These handlers are async void, so the manager's delegate call returns before the pipe
        /// write completes.
        /// </summary>
        private async void UiManager_Hangup(Guid instanceId, string callId)
        {
            await SendEvent<object>("Hangup", instanceId, callId, null);
        }

        private async void UiManager_Hold(Guid instanceId, string callId, bool hold)
        {
            await SendEvent("Hold", instanceId, callId, hold);
        }

        private async void UiManager_Audio(Guid instanceId, string callId, bool audio)
        {
            await SendEvent("Audio", instanceId, callId, audio);
        }

        private async void UiManager_Mute(Guid instanceId, string callId, bool mute)
        {
            await SendEvent("Mute", instanceId, callId, mute);
        }

        private async void UiManager_Keypad(Guid instanceId, string callId, string key)
        {
            await SendEvent("Keypad", instanceId, callId, key);
        }

        /// <summary>
        /// Cancel and Retry carry no call id, so their messages get no callId key. They are sent as
        /// "Disconnect" and "Connect".
        /// </summary>
        private async void UiManager_Cancel(Guid instanceId)
        {
            await SendEvent<object>("Disconnect", instanceId, null);
        }

        private async void UiManager_Retry(Guid instanceId)
        {
            await SendEvent<object>("Connect", instanceId, null);
        }

        /// <summary>
        /// Keys are added only for non-null values. With T = bool the check never fails, so a false
        /// hold or mute is still sent as arg = false. With T = object and null, as for Hangup, the
        /// arg key is left out.
        /// </summary>
        private async Task SendEvent<T>(string evt, Guid? instanceId, string callId, T arg = default)
        {
            var message = new ValueSet {
                { "class", "HandsfreeUi" },
                { "event", evt }
            };

            if (instanceId != null)
            {
                message["instanceId"] = instanceId.Value.ToString();
            }
            if (callId != null)
            {
                message["callId"] = callId;
            }
            if (arg != null)
            {
                message["arg"] = arg;
            }

            await _pipe.SendMessageSafe(message);
        }
        #endregion
    }
}
