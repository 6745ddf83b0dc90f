/*
 * Brings the client's services up at startup and shuts them down again. Start resolves each
 * component through the class factory, so construction alone lets most of them hook into the IPC
 * pipe and other event sources, and a few get an extra call such as Init or SendUpdate. Two
 * handlers tie the pieces together later: a pipe connection starts the tray mediator and the audio
 * and system event senders, and leaving foreground mode stops the magic move UI. Stop halts the
 * senders and UI managers and then awaits the Bluetooth dispatcher that Start allocated.
 */
using Brimerix.Bluetooth.Threading;
using Brimerix.Factory;
using Brimerix.Input;
using Brimerix.InputWrapper;
using Brimerix.Ipc;
using Brimerix.Swig.bluetooth;
using Brimerix.UiCommon;
using Brimerix.WebPhoneClient.Handsfree;
using Brimerix.WebPhoneClient.Input;
using Brimerix.WebPhoneClient.Log;
using Brimerix.WebPhoneClient.Plugins;
using Brimerix.WebPhoneClient.RegistryUtils;
using Brimerix.WebPhoneClient.SysEvents;
using Brimerix.WebPhoneClient.TrayIcon;
using Brimerix.WebPhoneClient.UI;
using Brimerix.WebPhoneClient.Utils;
using Brimerix.WebPhoneClient.Win32SystemInformation;
using Brimerix.WebPhoneClient.WindowToForeground;
using System;
using System.Threading.Tasks;

namespace Brimerix.WebPhoneClient
{
    public class ServiceController
    {
        private readonly IClassFactory _factory;

        public ServiceController(IClassFactory factory)
        {
            _factory = factory;
        }

        public void Start()
        {
            Logger.LogFunction();

            BluetoothPeerManager manager = _factory.Resolve<BluetoothPeerManager>();
            manager.start(false);
            manager.enablePeerScans(false);
            _factory.Resolve<HidIpcHandlerBindings>().Init();
            // The tray mediator subscribes to the pipe in its constructor, so it is created first and
            // sees the first connection too.
            _factory.Resolve<ITrayIconMediator>();
            // The subscription starts the tray, audio and system event senders on each later
            // connection; a connection that comes up before this line does not reach this handler.
            _factory.Resolve<IIpcConnectableDuplexPipe>().ConnectionStateChanged += Pipe_ConnectionStateChanged;
            _factory.Resolve<DriverIpcHandler>();
            _factory.Resolve<FeatureMonitorIpcHandler>();
            _factory.Resolve<FocusAssist>();
            _factory.Resolve<WindowToForegroundHandler>();
            _factory.Resolve<MagicTapProxy>();
            _factory.Resolve<MagicTapHandler>();
            _factory.Resolve<MagicMoveLogic.MagicMoveUiManager>();
            // The caching task is not awaited, so it runs on while Start goes on resolving the
            // remaining components.
            _factory.Resolve<Win32SystemInformationIpcHandler>().CacheInfoAsync().ConfigureAwait(false);
            _factory.Resolve<IddServiceState>();
            _factory.Resolve<SystemEventSender>();
            // Pushes the current audio state once at startup; the sender's own Start comes later,
            // from the pipe connection handler.
            _factory.Resolve<AudioStateSender>().SendUpdate();
            _factory.Resolve<CallInfoProxy>();
            _factory.Resolve<IpcUtilsHandler>();
            _factory.Resolve<LogLevelUpdater>();
            _factory.Resolve<ClipboardController>();
            _factory.Resolve<ICapturingWindow>().WindowTitle = Properties.Resources.CapturingWindowTitle;
            _factory.Resolve<InputCapturerProxy>();
            _factory.Resolve<InputSenderProxy>();
            _factory.Resolve<InputFocusAnalyzer>();
            _factory.Resolve<CursorAnalyzerProxy>();
            _factory.Resolve<ConnectivityProxy>();
            _factory.Resolve<HotspotICPSProxy>();
            _factory.Resolve<WlanProfilesProxy>();
            _factory.Resolve<UwpProcessRestarter>();
            _factory.Resolve<SystemSleepMessageHandler>();
            // Stop awaits QuitSafely on this dispatcher only when it is a DedicatedDispatcher.
            BtThreading.AllocateDedicatedDispatcher();
            _factory.Resolve<RegistryReaderProxy>();
            _factory.Resolve<AppThemeController>();
            // Subscribed last, so mode changes only reach the handler after every component above
            // has been created.
            _factory.Resolve<FgBgModeProvider>().OnModeChanged += OnUiModeChanged;
        }
        public async Task Stop()
        {
            _factory.Resolve<AudioStateSender>().Stop();
            _factory.Resolve<SystemEventSender>().Stop();
            _factory.Resolve<ITrayIconMediator>().Stop();
            _factory.Resolve<CallUiManager>().Stop();
            _factory.Resolve<MagicMoveLogic.MagicMoveUiManager>().Stop();

            // The type test is false for a null dispatcher as well as for other dispatcher types,
            // so QuitSafely runs only on a dedicated one.
            if (BtThreading.Dispatcher is Threading.DedicatedDispatcher)
            {
                await (BtThreading.Dispatcher as Threading.DedicatedDispatcher).QuitSafely();
            }
        }

        private void OnUiModeChanged(FgBgModeProvider.UiMode mode)
        {
            Logger.Log($"mode={mode}");
            // Any mode other than Foreground stops the magic move UI; entering foreground does
            // nothing here.
            if (mode != FgBgModeProvider.UiMode.Foreground)
            {
                _factory.Resolve<MagicMoveLogic.MagicMoveUiManager>().Stop();
            }
        }
        private void Pipe_ConnectionStateChanged(bool connected)
        {
            Logger.Log($"connected={connected}");
            // A disconnect is only logged, so the tray and senders keep running until Stop or the
            // next connection.
            if (connected)
            {
                _factory.Resolve<ITrayIconMediator>().Start();
                _factory.Resolve<AudioStateSender>().Start();
                _factory.Resolve<SystemEventSender>().Start();
            }
        }
    }
}
