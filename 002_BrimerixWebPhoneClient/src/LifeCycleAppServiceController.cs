/*
 * Manages the connection to this package's lifecycle app service. CreateAppService opens it under
 * an async lock and skips the work when the pipe is already connected. The pipe's
 * ConnectionStateChanged event switches the UI mode to FromForeground when the connection drops
 * while the app is in the foreground. WaitForClose waits for that disconnection but gives up after
 * a timeout.
 */
using Brimerix.AppService;
using Brimerix.Ipc;
using Brimerix.Tasks;
using Brimerix.Threading;
using Brimerix.UiCommon;
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.AppService;

namespace Brimerix.WebPhoneClient
{
    public class LifeCycleAppServiceController
    {
        private const string AppServiceName = "brimerix.WebPhone.lcappservice";

        private readonly IAppServicePipe _appServicePipe;
        private readonly AppServiceCreator _appServiceCreator;
        private readonly UI.FgBgModeProvider _modeProvider;
        /// <summary>
        /// Serializes CreateAppService calls, so a second caller checks IsConnected only after the
        /// first caller's creation attempt has finished.
        /// </summary>
        private readonly AsyncLock _lock = new AsyncLock();

        public LifeCycleAppServiceController(
            IAppServicePipe appServicePipe, 
            AppServiceCreator appServiceCreator,
            UI.FgBgModeProvider modeProvider)
        {
            Logger.LogFunction();
            _appServicePipe = appServicePipe;
            _appServiceCreator = appServiceCreator;
            _modeProvider = modeProvider;
            _appServicePipe.ConnectionStateChanged += Pipe_ConnectionStateChanged;
        }

        private void Pipe_ConnectionStateChanged(bool connected)
        {
            Logger.Log($"{nameof(connected)}={connected}");

            // A disconnect while in the background leaves the mode unchanged.
            if (!connected && _modeProvider.IsForeground)
            {
                _modeProvider.Mode = UI.FgBgModeProvider.UiMode.FromForeground;
            }
        }

        public Task CreateAppService()
        {
            Logger.LogFunction();
            return _lock.InvokeTaskLocked(async () =>
            {                
                if (_appServicePipe.IsConnected)
                {
                    Logger.Log("already connected");
                    return;
                }

                Logger.Log("creating app service");
                // The status is only logged. A failed connection neither throws nor retries, so
                // callers can't tell whether it worked.
                AppServiceConnectionStatus status = await _appServiceCreator.CreateAppService(AppServiceName, Package.Current.Id.FamilyName);
                Logger.Log($"create returned = {status}");
            });
        }

        public async Task WaitForClose(TimeSpan timeout)
        {
            Logger.LogFunction();
            try
            {
                // TimeoutAfter throws TimeoutException when the wait runs out. That exception is
                // caught below, so a timeout returns normally, just like a real disconnection; any
                // other exception still reaches the caller.
                await _appServicePipe.WaitForDisconnection().TimeoutAfter(timeout);
            }
            catch
            (TimeoutException) 
            {               
                Logger.Log(level_enum.Warning, "timeout"); 
            }            
        }
    }
}
