/*
 * Answers "VerifyDriver" requests sent to the "DriverVerifier" class by checking a driver through
 * the Bluetooth peer manager and replying with the numeric error code. The driver name comes from
 * the "value" string inside param1, and only "Hid" is checked, through verifyHidDriverVersion.
 * Requests with no function, no param1 or no value get no reply, and unknown functions are
 * ignored.
 */
namespace Brimerix.WebPhoneClient.Input
{
    using System;
    using System.Threading.Tasks;
    using Brimerix.AppService;
    using Brimerix.Collections;
    using Brimerix.Ipc;
    using Brimerix.Swig.bluetooth;
    using Brimerix.Swig.common;
    using Brimerix.UiCommon;
    using Windows.Foundation.Collections;

    /// <summary>
    /// Exposes specific driver functions as AppService commands
    /// </summary>
    public class DriverIpcHandler : BaseAppServiceMessageHandler
    {
        private const string HID_DRIVER_NAME = "Hid";
        private readonly BluetoothPeerManager _btPeerManager;

        public DriverIpcHandler(IIpcConnectableDuplexPipe pipe, BluetoothPeerManager btPeerManager)
            : base(pipe, "DriverVerifier")
        {
            _btPeerManager = btPeerManager;
        }

        protected override async Task HandleMessageImpl(ValueSet message, Func<ValueSet, Task> response)
        {
            // A missing function is logged as an error and the method returns without replying.
            if (!message.TryGetValueTyped("function", out string func))
            {
                Logger.Log(level_enum.Error, "No function");
                return;
            }

            Logger.Log("func=" + func);

            switch (func)
            {
                case "VerifyDriver":
                    if (!message.TryGetValueTyped("param1", out ValueSet parameters))
                    {
                        Logger.Log(level_enum.Error, "No param1");
                        return;
                    }

                    if (!parameters.TryGetValueTyped("value", out string driverName))
                    {
                        Logger.Log(level_enum.Error, "No address in value");
                        return;
                    }

                    // Stays null for any name other than "Hid", which makes the reply's result -1.
                    error_code ec = null;

                    if (driverName == HID_DRIVER_NAME)
                    {
                        ec = _btPeerManager.verifyHidDriverVersion();
                    }

                    Logger.Log($"verify {driverName} driver, result={ec?.value()}");

                    ValueSet result = new ValueSet()
                    {
                        { "result", ec != null ? ec.value() : -1 },
                    };

                    await response(result);

                    // Releases the error code once its value is in the reply; it is null when no
                    // driver was checked.
                    ec?.Dispose();
                    break;
                default:
                    break;
            }
        }
    }
}
