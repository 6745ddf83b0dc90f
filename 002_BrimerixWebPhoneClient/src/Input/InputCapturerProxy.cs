namespace Brimerix.WebPhoneClient.Input
{
    using System.Threading.Tasks;
    using Brimerix.AppService;
    using Brimerix.Collections;
    using Brimerix.Ipc;
    using Brimerix.UiCommon;
    using Windows.Foundation.Collections;

    /// <summary>
    /// Exposes IInputCapturer as AppService commands
    /// </summary>
    internal class InputCapturerProxy : BaseAppServiceMessageHandler
    {
        /// <summary>
        /// Exposes Start and Stop to IPC callers, matched by the method name in the "function"
        /// field.
        /// </summary>
        private readonly IInputCapturer _capturer;

        public InputCapturerProxy(IIpcConnectableDuplexPipe pipe, IInputCapturer capturer)
            : base(pipe, "InputCapturer")
        {
            _capturer = capturer;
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
                case nameof(_capturer.Start):
                    // Expects param1 to be a ValueSet holding the device edge (DeviceLayout.Edge
                    // as an int) under "value".
                    if (!message.TryGetValueTyped("param1", out ValueSet parameters))
                    {
                        Logger.Log(level_enum.Error, "No param1");
                        return;
                    }

                    if (!parameters.TryGetValueTyped("value", out int edge))
                    {
                        Logger.Log(level_enum.Error, "No edge in value");
                        return;
                    }

                    succeess = _capturer.Start((DeviceLayout.Edge)edge);
                    break;
                case nameof(_capturer.Stop):
                    _capturer.Stop();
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
