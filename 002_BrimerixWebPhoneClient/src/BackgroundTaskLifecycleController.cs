using System;
using System.Threading;
using System.Threading.Tasks;
using Brimerix.AppService;
using Brimerix.Collections;
using Brimerix.Errors;
using Brimerix.Ipc;
using Brimerix.Patterns;
using Brimerix.Tasks;
using Brimerix.UiCommon;
using Windows.ApplicationModel;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;

namespace Brimerix.WebPhoneClient
{
    /// <summary>
    /// Starts the background app service, and stops it by asking it to exit, then killing the
    /// process id it reported.
    /// </summary>
    public class BackgroundTaskLifecycleController : IDisposable
    {
        /// <summary>
        /// Service name used to start the background task; it must match the name the background
        /// side registers.
        /// </summary>
        private const string BackgroundTaskStartTrigger = "brimerix.WebPhone.starttrigger";

        private readonly AppServiceCreator _appServiceCreator;

        private readonly IAppServicePipe _appServicePipe;
        private readonly IpcPipeProvider _pipeProvider;

        private bool _started;
        private CancellationTokenSource _startCancellationSource;

        private readonly AsyncLock _lock = new AsyncLock();
        private int? _bgPid;

        public BackgroundTaskLifecycleController(AppServiceCreator appserviceCreator, IAppServicePipe pipe, IpcPipeProvider provider)
        {
            Logger.LogFunction();

            _appServiceCreator = appserviceCreator;

            _pipeProvider = provider;
            _pipeProvider.MainCommPipe.MessageReceived += OnMessageReceived;

            _appServicePipe = pipe;
            _appServicePipe.ConnectionStateChanged += OnConnectionStateChanged;
        }

        private async void OnMessageReceived(ValueSet message, Func<ValueSet, Task> response)
        {
            Logger.LogFunction();
            
            // All handlers share the main pipe, so messages for other classes are ignored without
            // logging an error.
            if (!message.TryGetValueTyped("class", out string className) || className != "BackgroundLifeCycle")
            {
                // not our message
                return;
            }
            
            if (!message.TryGetValueTyped("function", out string function))
            {
                Logger.Log(level_enum.Error, "No function");
                return;
            }

            if (function == "setPid")
            {
                if (!message.TryGetValueTyped<ValueSet>("param1", out var pidParam))
                {
                    Logger.Log(level_enum.Error, "invalid pid param");
                    return;
                }
                if (!pidParam.TryGetValueTyped<int>("value", out var pid))
                {
                    Logger.Log(level_enum.Error, "No value value");
                    return;
                }
                
                Logger.Log($"bg pid={pid}");
                // Remembered so Stop can kill the process if it does not exit when asked.
                _bgPid = pid;
            }
        }

        public async Task Start()
        {
            Logger.LogFunction();
            
            await _lock.InvokeTaskLocked(async () =>
            {
                try
                {
                    
                    if (_started)
                    {
                        Logger.Log("already started");
                        return; // already started.
                    }

                    _startCancellationSource = new CancellationTokenSource();

                    Logger.Log("before wait for disconnection");
                    // Any old connection must close first, or the wait for the new one could be
                    // satisfied by the old one.
                    await _appServicePipe.WaitForDisconnection(_startCancellationSource.Token);
                    Logger.Log("after wait for disconnection");

                    AppServiceConnectionStatus status = await _appServiceCreator.CreateAppService(BackgroundTaskStartTrigger, Package.Current.Id.FamilyName);

                    Logger.Log($"start result = {status}");
                    // A failed status leaves the controller stopped, so the next Start tries
                    // again.
                    _started = status == AppServiceConnectionStatus.Success;
                    if (_started)
                    {
                        Logger.Log("before waiting for connection");
                        // Start does not finish until the service has connected back, unless the
                        // wait is cancelled.
                        await _appServicePipe.WaitForConnection(_startCancellationSource.Token);
                        Logger.Log("after waiting for connection");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(level_enum.Error, $"ex={ExceptionUtils.ToStringNoStack(ex)}");
                    _started = false;
                }
            });
        }

        public async Task Stop()
        {
            Logger.LogFunction();

            // Cancelled outside the lock, so a Start still waiting for a connection or
            // disconnection is released and the lock can be taken; then disposed.
            _startCancellationSource?.Cancel();
            _startCancellationSource?.Dispose();
            _startCancellationSource = null;

            await _lock.InvokeTaskLocked(async () =>
            {
                Logger.Log("disposing service");

                try
                {
                    Logger.Log("Before requesting to die.");
                    var message = MessageBuilder.Build("BackgroundLifeCycle", "die");
                    
                    // Give some time  for the answer to return.
                    await _pipeProvider.MainCommPipe.SendMessageWithResult(message).TimeoutAfter(TimeSpan.FromSeconds(3));
                    Logger.Log("After requesting to die");
                }
                catch (Exception ex)
                {
                    Logger.Log($"ex={ExceptionUtils.ToStringNoStack(ex)}");
                }
                
                
                _appServiceCreator.ReleaseAppService();
                _started = false;

                if (_bgPid != null)
                {
                    Logger.Log($"killing pid={_bgPid}");
                    var processKilled = Singleton<ProcessUtils>.Instance.KillProcessInPackage(_bgPid.Value);
                    Logger.Log($"pid={_bgPid}, killed={processKilled}");
                    // Cleared, so a later Stop does not kill the same pid again.
                    _bgPid = null;
                }
                
                Logger.Log("disposed service");
            });
        }

        public void OnConnectionStateChanged(bool connected)
        {
            Logger.Log($"ConnectionStateChanged connected={connected}");
        }

        /// <summary>
        /// async void: the caller cannot wait for Stop to finish, and its exceptions are not
        /// returned to the caller.
        /// </summary>
        public async void Dispose()
        {
            Logger.LogFunction();

            // Unsubscribe before stopping so that no new messages or state events arrive during
            // teardown.
            _appServicePipe.ConnectionStateChanged -= OnConnectionStateChanged;
            _pipeProvider.MainCommPipe.MessageReceived -= OnMessageReceived;
            await Stop();
        }
    }
}
