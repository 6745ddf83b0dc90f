/*
 * Bridges the gallery plugin UI and a peer process over an IPC duplex pipe. Incoming messages
 * carry a "function" name that HandleMessageImpl routes to a handler. Each handler checks its
 * fields, updates the cached working folder, transfer, connection or extension state, and raises
 * the matching event; the Get methods return that cached state. Outgoing calls go through
 * SendEvent, which tags each message with the class name and sends it on the main thread.
 * Analytics raised while the pipe is down are queued and flushed when the pipe reports a
 * connection.
 */
namespace Brimerix.WebPhoneClient.Plugins
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using Factory;
    using Brimerix.AppService;
    using Brimerix.Collections;
    using Brimerix.Ipc;
    using Brimerix.LocalSettings;
    using Brimerix.Os;
    using Brimerix.Patterns;
    using Brimerix.Strings;
    using Brimerix.Threading;
    using Brimerix.UiCommon;
    using Brimerix.WebPhoneClient.UI;
    using MagicMove;
    using MagicMove.Services;
    using MagicMoveLogic;
    using Windows.Foundation.Collections;

    /// <summary>
    /// The public methods form the plugin-facing side, while incoming pipe traffic enters through
    /// the HandleMessageImpl override.
    /// </summary>
    public class GalleryHandler : BaseAppServiceMessageHandler, IGalleryPlugin
    {
        private readonly IClassFactory _factory;

        private readonly IIpcConnectableDuplexPipe _pipe;

        /// <summary>
        /// GetFilePrefix returns this unchanged, and nothing in this class reassigns it.
        /// </summary>
        private string _filePrefix = "MM_";

        private string _workingFolder = string.Empty;

        /// <summary>
        /// The Set* handlers and SetInternetStatus update these fields one at a time, so each
        /// update keeps the other fields' last values. Every such update raises
        /// ConnectionStatusChanged.
        /// </summary>
        private ConnectionStatus _connectionStatus = new ConnectionStatus()
        {
            IsBluetoothConnected = false,
            IsInternetConnected = false,
            PeerStatus = PeerConnectionStatus.WAITING_FOR_USER_INPUT,
            IsIos = false,
        };

        /// <summary>
        /// HandleSetTransferStatus replaces this as a whole, and only when all three counts arrive.
        /// </summary>
        private TransferStatus _transferStatus = new TransferStatus()
        {
            TotalFiles = 0,
            FinishedFiles = 0,
            FailedFiles = 0,
        };

        /// <summary>
        /// GetSupportedExtensions serves these defaults until a SetSupportedExtensions message
        /// replaces both lists.
        /// </summary>
        private SupportedExtensions _supportedExtensions = new SupportedExtensions()
        {
            FeatureExtensions = new string[] { ".jpeg", ".jpg", ".png", ".heic" },
            AppExtensions = new string[]
            {
                ".ade", ".adp", ".apk", ".appx", ".appxbundle", ".bat", ".cab", ".chm", ".cmd", ".com", ".cpl", ".diagcab", ".diagcfg", ".diagpack", ".dll", ".dmg", ".ex", ".ex_", ".exe", ".hta", ".img", ".ins", ".iso", ".isp", ".jar", ".jnlp", ".js", ".jse", ".lib", ".lnk", ".mde", ".msc", ".msi", ".msix", ".msixbundle", ".msp", ".mst", ".nsh", ".pif", ".ps1", ".scr", ".sct", ".shb", ".sys", ".vb", ".vbe", ".vbs", ".vhd", ".vxd", ".wsc", ".wsf", ".wsh", ".xll",
            },
        };

        /// <summary>
        /// Holds analytics events queued while the pipe is disconnected, in call order.
        /// Pipe_ConnectionStateChanged empties it.
        /// </summary>
        private readonly List<KeyValuePair<string, ValueSet>> _eventsToSend = new List<KeyValuePair<string, ValueSet>>();

        /// <summary>
        /// nameof(MagicMove) passes the string "MagicMove" to the base, the same value SendEvent
        /// puts under "class". IsDarkMode is seeded from the current theme so it is correct before
        /// any theme change fires.
        /// </summary>
        public GalleryHandler(IClassFactory factory, IIpcConnectableDuplexPipe pipe)
            : base(pipe, nameof(MagicMove))
        {
            this._factory = factory;
            this._pipe = pipe;
            pipe.ConnectionStateChanged += this.Pipe_ConnectionStateChanged;
            this.IsDarkMode = ThemeChanger.IsDarkMode;
            ThemeChanger.ThemeChanged += this.ThemeChanger_ThemeChanged;
        }

        public event EventHandler<ConnectionArgs> ConnectionStatusChanged;

        public event EventHandler<TransferArgs> TransferStatusChanged;

        public event EventHandler<bool> DarkModeStateChanged;

        public event EventHandler<string> WorkingFolderChanged;

        public event EventHandler<int> NotifyFilesUpdated;

        public event EventHandler StopWatchingFolder;

        public event EventHandler<string> OpenPreviewImage;

        public event EventHandler ClosePreviewImage;

        public event EventHandler<string> UploadImage;

        public event EventHandler EOLStatusChanged;

        public bool IsDarkMode { get; private set; }

        private ILocalSettings Settings => Singleton<LocalSettings>.Instance;

        private void Pipe_ConnectionStateChanged(bool connected)
        {
            Logger.Log($"{nameof(connected)}={connected}");

            // A disconnect does nothing, and queued analytics wait for the next connect.
            if (!connected)
            {
                return;
            }

            // Queued events are flushed in the order they were queued. Each ValueSet is captured
            // by its scheduled send, so clearing the list afterwards does not drop it.
            foreach (var e in this._eventsToSend)
            {
                this.SendEvent("SendAnalytics", e.Key, e.Value);
            }

            this._eventsToSend.Clear();
        }

        private void ThemeChanger_ThemeChanged()
        {
            this.IsDarkMode = ThemeChanger.IsDarkMode;
            // IsDarkMode is refreshed before the event, so handlers that read the property see the
            // new value.
            this.DarkModeStateChanged?.Invoke(this, this.IsDarkMode);
        }

        /// <summary>
        /// Only IsMagicMoveUiOpen replies through response. Every other function, a missing
        /// "function" key and an unknown name all return without replying. Example: {function:
        /// "SetPeerOs", IsIos: true} sets IsIos and raises ConnectionStatusChanged.
        /// </summary>
        protected override async Task HandleMessageImpl(ValueSet message, Func<ValueSet, Task> response)
        {
            Logger.LogFunction();
            if (!message.TryGetValueTyped("function", out string func))
            {
                Logger.Log(level_enum.Error, "Error: missing function definition");
                return;
            }

            Logger.Log("function=" + func);
            switch (func)
            {
                case "SetWorkingFolder":
                    this.HandleSetWorkingFolder(message);
                    break;
                case "StopWatchingFolder":
                    this.StopWatchingFolder?.Invoke(this, null);
                    break;
                case "SetTransferStatus":
                    this.HandleSetTransferStatus(message);
                    break;
                case "SetBluetoothConnectionStatus":
                    this.HandleSetBluetoothConnectionStatus(message);
                    break;
                case "SetPeerStatus":
                    this.HandleSetPeerStatus(message);
                    break;
                case "SetPeerOs":
                    this.HandleSetPeerOs(message);
                    break;
                case "OpenWindow":
                    this.HandleOpenWindow(message);
                    break;
                case "IsMagicMoveUiOpen":
                    await this.SendIsMagicMoveUiOpen(response);
                    break;
                case "SetSupportedExtensions":
                    this.HandleSetSupportedExtensions(message);
                    break;
                case "NotifyFilesUpdated":
                    this.HandleNotifyFilesUpdated(message);
                    break;
                case "SetKeyAllowed":
                    this.HandleSetKeyAllowed(message);
                    break;
                case "SetTapAllowed":
                    this.HandleSetTapAllowed(message);
                    break;
                case "OpenPreviewImage":
                    this.HandleOpenPreviewImage(message);
                    break;
                case "ClosePreviewImage":
                    this.ClosePreviewImage?.Invoke(this, null);
                    break;
                case "UploadImage":
                    this.HandleUploadImage(message);
                    break;
                case "SetEOLStatus":
                    this.HandleSetEOLStatus(message);
                    break;
                default:
                    Logger.Log(level_enum.Error, "Error: Unknown function: " + func);
                    break;
            }
        }

        /// <summary>
        /// Replies with a bool under "result", resolving MagicMoveUiManager from the factory on
        /// each call.
        /// </summary>
        private async Task SendIsMagicMoveUiOpen(Func<ValueSet, Task> response)
        {
            var message = new ValueSet();
            message.Add("result", this._factory.Resolve<MagicMoveUiManager>().IsMagicMoveUiOpen());
            await response(message);
        }

        private void HandleSetWorkingFolder(ValueSet message)
        {
            if (!message.TryGetValueTyped("WorkingFolder", out string folder))
            {
                Logger.Log(level_enum.Error, "No working folder");
                return;
            }

            // The folder is cached so that GetWorkingFolder gives the latest value to callers that
            // subscribe after the event.
            this._workingFolder = folder;
            this.WorkingFolderChanged?.Invoke(this, folder);
        }

        private void HandleNotifyFilesUpdated(ValueSet message)
        {
            if (!message.TryGetValueTyped("NumOfFiles", out int numOfFiles))
            {
                Logger.Log(level_enum.Error, "No number of files");
                return;
            }

            // The count is only raised, not cached.
            this.NotifyFilesUpdated?.Invoke(this, numOfFiles);
        }

        private void HandleSetTransferStatus(ValueSet message)
        {
            // All three ints are required. The short-circuit stops at the first missing one and
            // leaves the previous status in place. Example: TotalFiles=5, FinishedFiles=3,
            // FailedFiles=1 becomes the new status and is raised in TransferArgs.
            if (!message.TryGetValueTyped("TotalFiles", out int totalFiles) || !message.TryGetValueTyped("FinishedFiles", out int finishedFiles) || !message.TryGetValueTyped("FailedFiles", out int failedFiles))
            {
                Logger.Log(level_enum.Error, "Missing parameters");
                return;
            }

            this._transferStatus = new TransferStatus()
            {
                TotalFiles = totalFiles,
                FinishedFiles = finishedFiles,
                FailedFiles = failedFiles,
            };

            this.TransferStatusChanged?.Invoke(this, new TransferArgs
            {
                Status = this._transferStatus,
            });
        }

        private void HandleSetBluetoothConnectionStatus(ValueSet message)
        {
            if (!message.TryGetValueTyped("IsBluetoothConnected", out bool isBluetoothConnected))
            {
                Logger.Log(level_enum.Error, "No BT connection status");
                return;
            }

            this._connectionStatus.IsBluetoothConnected = isBluetoothConnected;
            // This is logged as a KPI, as the internet status is in SetInternetStatus.
            Logger.LogKpi($"Bluetooth connected={isBluetoothConnected}");
            this.ConnectionStatusChanged?.Invoke(this, new ConnectionArgs
            {
                Status = this._connectionStatus,
            });
        }

        private void HandleSetPeerStatus(ValueSet message)
        {
            if (!message.TryGetValueTyped("PeerStatus", out int peerStatus))
            {
                Logger.Log(level_enum.Error, "No peer status");
                return;
            }

            // The integer is cast directly, so the sender must use the same numeric values as
            // PeerConnectionStatus.
            this._connectionStatus.PeerStatus = (PeerConnectionStatus)peerStatus;
            this.ConnectionStatusChanged?.Invoke(this, new ConnectionArgs
            {
                Status = this._connectionStatus,
            });
        }

        private void HandleSetPeerOs(ValueSet message)
        {
            if (!message.TryGetValueTyped("IsIos", out bool isIos))
            {
                Logger.Log(level_enum.Error, "No iOS param");
                return;
            }

            this._connectionStatus.IsIos = isIos;
            this.ConnectionStatusChanged?.Invoke(this, new ConnectionArgs
            {
                Status = this._connectionStatus,
            });
        }

        private void HandleOpenWindow(ValueSet message)
        {
            if (!message.TryGetValueTyped("Origin", out string origin))
            {
                Logger.Log(level_enum.Error, "No origin param");
                return;
            }

            // Both parameters are required; if either is missing, the UI is not shown.
            if (!message.TryGetValueTyped("MinimizeMainWindow", out bool minimizeMainWindow))
            {
                Logger.Log(level_enum.Error, "No minimizeMainWindow param");
                return;
            }

            // The plugin UI is shown first; minimizing the main window is then queued on the main
            // thread.
            this._factory.Resolve<MagicMoveUiManager>().ShowUI(origin);
            if (minimizeMainWindow)
            {
                MainThreadDispatcher.InvokeAsync(
                    () =>
                    {
                        // The window title is passed through Sanitize before the lookup.
                        // MinimizeWindow's bool result only decides whether the success line is
                        // logged.
                        var mainWindowName = "Intel® Unison™".Sanitize();
                        if (this._factory.Resolve<WindowController>().MinimizeWindow(UwpProcessController.UWP_PROCESS_NAME, WindowController.MAIN_WINDOW_CLASSNAME, mainWindowName))
                        {
                            Logger.Log("Minimized main window");
                        }
                    },
                    true);
            }
        }

        private void HandleSetSupportedExtensions(ValueSet message)
        {
            // Both arrays are required; if either is missing, neither list changes.
            if (!message.TryGetValueTyped("AppExtensions", out string[] appExtensions) || !message.TryGetValueTyped("FeatureExtensions", out string[] featureExtensions))
            {
                Logger.Log(level_enum.Error, "Missing extensions");
                return;
            }

            this._supportedExtensions.AppExtensions = appExtensions;
            this._supportedExtensions.FeatureExtensions = featureExtensions;
        }

        private void HandleOpenPreviewImage(ValueSet message)
        {
            if (!message.TryGetValueTyped("ImageId", out string imageId))
            {
                Logger.Log(level_enum.Error, "No imageId param");
                return;
            }

            // Only the ImageId is forwarded, and opening the preview is left to the subscriber.
            this.OpenPreviewImage?.Invoke(this, imageId);
        }

        private void HandleUploadImage(ValueSet message)
        {
            if (!message.TryGetValueTyped("ImagePath", out string imagePath))
            {
                Logger.Log(level_enum.Error, "No imagePath param");
                return;
            }

            this.UploadImage?.Invoke(this, imagePath);
        }

        private void HandleSetKeyAllowed(ValueSet message)
        {
            if (!message.TryGetValueTyped("IsAllowed", out bool isAllowed))
            {
                Logger.Log(level_enum.Error, "No isAllowed param");
                return;
            }

            // The flag is stored in the static SettingsService rather than on this handler, so any
            // reader of SettingsService sees it.
            SettingsService.IsKeyAllowed = isAllowed;
        }

        private void HandleSetTapAllowed(ValueSet message)
        {
            if (!message.TryGetValueTyped("IsAllowed", out bool isAllowed))
            {
                Logger.Log(level_enum.Error, "No isAllowed param");
                return;
            }

            SettingsService.IsTapAllowed = isAllowed;
        }

        private void HandleSetEOLStatus(ValueSet message)
        {
            if (!message.TryGetValueTyped("EOLStatus", out int eolStatus))
            {
                Logger.Log(level_enum.Error, "No EOL status");
                return;
            }

            // The value is cast directly, as PeerStatus is. The event carries no data, so
            // subscribers must read SettingsService.EOLStatus.
            SettingsService.EOLStatus = (EOLStatus)eolStatus;
            this.EOLStatusChanged?.Invoke(this, null);
        }

        /// <summary>
        /// CallerMemberName and CallerFilePath are filled in at the caller's site, so log entries
        /// name the plugin code that called rather than this wrapper.
        /// </summary>
        public void LogFunction([CallerMemberName] string mtd = "", [CallerFilePath] string file = "") => Logger.LogFunction(mtd, file);

        public void Log(LogLevel level, string message, [CallerMemberName] string mtd = "", [CallerFilePath] string file = "") => Logger.Log(level, message, mtd, file);

        public string GetWorkingFolder()
        {
            return this._workingFolder;
        }

        /// <summary>
        /// Returns the last complete status, or all zeros before any SetTransferStatus message.
        /// </summary>
        public TransferStatus GetTransferStatus()
        {
            return this._transferStatus;
        }

        /// <summary>
        /// Returns the cached connection status that the Set* handlers and SetInternetStatus
        /// update.
        /// </summary>
        public ConnectionStatus GetConnectionStatus()
        {
            return this._connectionStatus;
        }

        public SupportedExtensions GetSupportedExtensions()
        {
            return this._supportedExtensions;
        }

        /// <summary>
        /// The whole array is sent as param1.
        /// </summary>
        public void TransferFiles(string[] files)
        {
            this.SendEvent("TransferFiles", files, null);
        }

        /// <summary>
        /// Starts the UWP process first, then sends the tab as its integer value in param1.
        /// </summary>
        public void OpenUnison(UnisonTabs tab)
        {
            UwpProcessController.CreateProcess(null);
            this.SendEvent("OpenUnison", (int)tab, null);
        }

        public void CancelAllTransfers()
        {
            // Sends only the class and event, with no parameters.
            this.SendEvent("CancelAllTransfers");
        }

        public void RefreshWebRTC()
        {
            this.SendEvent("RefreshWebRTC");
        }

        /// <summary>
        /// A null parameters dictionary yields an empty ValueSet. The event is sent at once when
        /// the pipe is connected; otherwise it is queued until Pipe_ConnectionStateChanged reports
        /// a connection.
        /// </summary>
        public void SendAnalytics(string eventName, Dictionary<string, string> parameters)
        {
            var valueSet = new ValueSet();
            if (parameters != null)
            {
                foreach (var p in parameters)
                {
                    valueSet.Add(p.Key, p.Value);
                }
            }

            // The WebPhone format: "event_type", {parms}
            if (this._pipe.IsConnected)
            {
                this.SendEvent("SendAnalytics", eventName, valueSet);
            }
            else
            {
                Logger.Log("Pipe not connected. Accumulating analytics to be sent when connected");
                this._eventsToSend.Add(new KeyValuePair<string, ValueSet>(eventName, valueSet));
            }
        }

        public void NotifyUIOpened()
        {
            this.SendEvent("MagicMoveUIOpen");
        }

        /// <summary>
        /// Called from the plugin side rather than from a pipe message; only IsInternetConnected
        /// changes before the event.
        /// </summary>
        public void SetInternetStatus(bool connected)
        {
            this._connectionStatus.IsInternetConnected = connected;
            Logger.LogKpi($"Internet connected={connected}");
            this.ConnectionStatusChanged?.Invoke(this, new ConnectionArgs
            {
                Status = this._connectionStatus,
            });
        }

        /// <summary>
        /// Builds {class: "MagicMove", event: evt} and adds param1 and param2 only when they are
        /// non-null. Example: SendEvent("OpenUnison", 2) sends class, event and param1=2 with no
        /// param2. The send runs on the main thread through MainThreadDispatcher and is not
        /// awaited, so callers return before delivery.
        /// </summary>
        private void SendEvent(string evt, object param = null, object param2 = null)
        {
            Logger.Log("event=" + evt);
            var valueSet = new ValueSet
            {
                { "class", nameof(MagicMove) },
                { "event", evt },
            };

            if (param != null)
            {
                valueSet.Add("param1", param);
            }

            if (param2 != null)
            {
                valueSet.Add("param2", param2);
            }

            MainThreadDispatcher.InvokeAsync(
                async () =>
                {
                    await this._pipe.SendMessageSafe(valueSet);
                },
                true);
        }

        public string GetFilePrefix()
        {
            return this._filePrefix;
        }

        /// <summary>
        /// Reads from the LocalSettings singleton, passing defaultValue through to its Get.
        /// </summary>
        public T GetSetting<T>(string key, T defaultValue)
        {
            return this.Settings.Get(key, defaultValue);
        }

        /// <summary>
        /// Writes through the same LocalSettings singleton that GetSetting reads.
        /// </summary>
        public void SetSetting<T>(string key, T value)
        {
            this.Settings.Set(key, value);
        }
    }
}
