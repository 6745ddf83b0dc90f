namespace Brimerix.WebPhoneClient.Input
{
    using System.Threading.Tasks;
    using Brimerix.AppService;
    using Brimerix.Collections;
    using Brimerix.Ipc;
    using Brimerix.UiCommon;
    using Windows.Foundation.Collections;

    /// <summary>
    /// Exposes IInputSender as AppService commands
    /// </summary>
    internal class InputSenderProxy : BaseAppServiceMessageHandler
    {
        /// <summary>
        /// Exposes Start, Stop and StopSendingMouse to IPC callers, matched by the method name in
        /// the "function" field.
        /// </summary>
        private readonly IInputSender _sender;

        public InputSenderProxy(IIpcConnectableDuplexPipe pipe, IInputSender sender)
            : base(pipe, "InputSender")
        {
            _sender = sender;
        }

        /// <summary>
        /// A missing function, an unknown function or a missing parameter returns with no response.
        /// A dispatch replies result 0, or -1 when Start fails.
        /// </summary>
        protected override async Task HandleMessageImpl(ValueSet message, System.Func<ValueSet, Task> response)
        {
            if (!message.TryGetValueTyped("function", out string func))
            {
                return;
            }

            Logger.Log("func=" + func);

            bool succeess = true;

            switch (func)
            {
                case nameof(_sender.Start):
                    // Expects param1 to be a ValueSet holding "isIos" (bool) and "wakeupTimeout"
                    // (int, milliseconds between keep-alive moves; 0 for none).
                    if (!message.TryGetValueTyped("param1", out ValueSet startParameters))
                    {
                        Logger.Log(level_enum.Error, "No param1");
                        return;
                    }

                    if (!startParameters.TryGetValueTyped("isIos", out bool isIos) ||
                        !startParameters.TryGetValueTyped("wakeupTimeout", out int wakeupTimeout))
                    {
                        Logger.Log(level_enum.Error, "No isIos or wakeupTimeout");
                        return;
                    }

                    succeess = _sender.Start(isIos, wakeupTimeout);
                    break;
                case nameof(_sender.Stop):
                    _sender.Stop();
                    break;
                case nameof(_sender.StopSendingMouse):
                    // Expects param1 to be a ValueSet holding an int under "value", which is the
                    // release coordinate along the edge.
                    if (!message.TryGetValueTyped("param1", out ValueSet parameters))
                    {
                        Logger.Log(level_enum.Error, "No param1");
                        return;
                    }

                    if (!parameters.TryGetValueTyped("value", out int coordinate))
                    {
                        Logger.Log(level_enum.Error, "No coordinate in value");
                        return;
                    }

                    _sender.StopSendingMouse(coordinate);
                    break;
                default:
                    return;
            }

            await response(new ValueSet()
            {
                { "result", succeess ? 0 : -1 },
            });
        }
    }
}
