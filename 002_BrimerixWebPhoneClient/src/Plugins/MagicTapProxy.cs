/*
 * Connects the tap trigger to an IPC duplex pipe in both directions. Trigger events go out over
 * the pipe as ValueSet messages with class "MagicMoveTap", sent through the main-thread
 * dispatcher. Incoming messages reach HandleMessageImpl, where a "function" string selects a call
 * on the trigger; only some calls send back a "result" boolean. When the pipe reports a
 * disconnect, tap listening is stopped, so listening follows the pipe connection.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using MagicMoveLogic.Triggers;
using Brimerix.AppService;
using Brimerix.Collections;
using Brimerix.Factory;
using Brimerix.Ipc;
using Brimerix.Threading;
using Brimerix.UiCommon;
using Windows.Foundation.Collections;

namespace Brimerix.WebPhoneClient.Plugins
{


    /// <summary>
    /// Thing to add to the IPC object
    /// </summary>
    public sealed class MagicTapProxy : BaseAppServiceMessageHandler
    {
        private readonly IClassFactory _factory;
        private readonly IIpcConnectableDuplexPipe _pipe;
        private readonly IMagicMoveTrigger _magicMoveTriggers;

        /// <summary>
        /// The base class gets the same "MagicMoveTap" name that outgoing messages use as their
        /// "class" value.
        /// </summary>
        public MagicTapProxy(IClassFactory factory, IIpcConnectableDuplexPipe pipe) : base(pipe, "MagicMoveTap")
        {
            Logger.LogFunction();
            _factory = factory;
            _pipe = pipe;
            _pipe.ConnectionStateChanged += Pipe_ConnectionStateChanged;

            // The trigger comes from the factory rather than the constructor arguments. Both
            // handlers stay attached for this object's lifetime.
            _magicMoveTriggers = _factory.Resolve<IMagicMoveTrigger>();
            _magicMoveTriggers.TapTriggered += MagicMoveTriggers_TapTriggered;
            _magicMoveTriggers.TapStatusChanged += MagicMoveTriggers_TapStatusChanged;
        }

        /// <summary>
        /// Only a disconnect acts here: listening stops because no peer remains to receive tap
        /// events. A reconnect does not restart it; the peer must send "StartListening" again.
        /// </summary>
        private async void Pipe_ConnectionStateChanged(bool connected)
        {
            Logger.Log($"Connected = {connected}");
            if (!connected)
            {
                await StopTapListening();
            }
        }

        #region Event's

        private void MagicMoveTriggers_TapTriggered()
        {
            Logger.LogFunction();
            // The send is handed to the main-thread dispatcher and not awaited, so the trigger's
            // event returns without waiting on the pipe.
            MainThreadDispatcher.InvokeAsync(async () =>
            {
                await _pipe.SendMessageSafe(new ValueSet
                {
                    { "class", "MagicMoveTap" },
                    { "event", "TapTriggered" }
                });
            }, true);
        }

        private void MagicMoveTriggers_TapStatusChanged(bool ok)
        {
            Logger.Log($"Status changed to: '{ok}'");
            // Same message shape as TapTriggered, plus "value" carrying the new status boolean.
            MainThreadDispatcher.InvokeAsync(async () =>
            {
                await _pipe.SendMessageSafe(new ValueSet
                {
                    { "class", "MagicMoveTap" },
                    { "event", "StatusChanged" },
                    { "value", ok }
                });
            }, true);
        }

        #endregion

        #region  Funcs

        /// <summary>
        /// [ReadOnlyArray] marks the array as input-only for Windows Runtime marshaling. The
        /// trigger's boolean is returned unchanged.
        /// </summary>
        private async Task<bool> SendTapData([ReadOnlyArray] byte[] tapData)
        {
            Logger.LogKpi($"tapData: {tapData.Length} bytes");
            return await _magicMoveTriggers.SendData(tapData);
        }

        private async Task<bool> SetDebugMode(bool on)
        {
            Logger.Log($"DebugMode:'{on}'");
            return await _magicMoveTriggers.SetTapSimulationMode(on);
        }

        private async Task<bool> StartTapListening()
        {
            Logger.LogFunction();
            return await _magicMoveTriggers.StartTap();
        }

        private async Task StopTapListening()
        {
            Logger.LogFunction();
            await _magicMoveTriggers.StopTap();
        }

        #endregion


        /// <summary>
        /// A missing or non-string "function" is logged and dropped with no reply. Only
        /// "SendTapData" and "StartListening" call response, so a caller must expect replies for
        /// those two alone.
        /// </summary>
        protected override async Task HandleMessageImpl(ValueSet message, Func<ValueSet, Task> response)
        {
            Logger.LogFunction();
            if (!message.TryGetValueTyped<string>("function", out var function))
            {
                Logger.Log(level_enum.Error, "Error: missing function definition");
                return;
            }
            Logger.Log("function=" + function);
            var result = new ValueSet();

            switch (function)
            {
                case "SendTapData":
                    // If "TapData" is missing or not a byte array, the error is logged and the
                    // caller receives no reply at all.
                    if (message.TryGetValueTyped<byte[]>("TapData", out var tapData))
                    {
                        result.Add("result", await SendTapData(tapData));
                        await response(result);
                    }
                    else
                    {
                        Logger.Log(level_enum.Error, $"Function " + function + " failed to get parameter TapData");
                    }
                    break;

                case "SetDebugMode":
                    if (message.TryGetValueTyped<bool>("On", out var on))
                    {
                        // The boolean from SetTapSimulationMode is discarded, and no reply is
                        // sent.
                        await SetDebugMode(on);
                    }
                    else
                    {
                        Logger.Log(level_enum.Error, $"Function " + function + " failed to get parameter On");
                    }
                    break;

                case "StartListening":
                    // For example, StartTap returning true yields the reply {"result": true}.
                    result.Add("result", await StartTapListening());
                    await response(result);
                    break;

                case "StopListening":
                    await StopTapListening();
                    break;

                // Unknown function names are logged and get no reply.
                default:
                    Logger.Log(level_enum.Error, $"Error: Unknown function: " + function);
                    break;
            }
        }
    }
}
