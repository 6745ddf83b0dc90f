/*
 * Opens the app service connection to the UWP app in foreground or background mode, and waits for
 * that connection to close. CreateAppService runs under an async lock, so overlapping calls run
 * one after another and each sees the mode the previous call recorded. A live connection in the
 * same mode is reused, a change of mode releases the pipe first, and otherwise the creator is
 * asked for the service that matches the mode in the current package family.
 */
using System;
using System.Threading.Tasks;
using Brimerix.AppService;
using Brimerix.Ipc;
using Brimerix.Tasks;
using Brimerix.UiCommon;

namespace Brimerix.WebPhoneClient
{
    class UwpAppServiceController
    {
        public UwpAppServiceController(IAppServicePipe appServicePipe, AppServiceCreator appServiceCreator)
        {
            _appServicePipe = appServicePipe;
            _appServiceCreator = appServiceCreator;
        }

        const string MainAppServiceName = "brimerix.WebPhone.pipeappservice";
        const string BackgroundAppServiceName = "brimerix.WebPhone.bgappservice";

        readonly IAppServicePipe _appServicePipe;
        readonly AppServiceCreator _appServiceCreator;
        /// <summary>
        /// Starts false, so the first foreground request counts as a mode switch and releases the
        /// pipe before creating.
        /// </summary>
        bool _lastForeground = false;

        public Task CreateAppService(bool foreground)
        {
            Logger.LogFunction();

            return _appServiceLock.InvokeTaskLocked(async () =>
            {
                if (_appServicePipe.IsConnected && _lastForeground == foreground)
                {
                    Logger.Log("already connected to " + (foreground ? "foreground" : "background"));
                    return;
                }

                // The release happens whether or not the pipe is connected; a call in the same
                // mode with the pipe disconnected skips it and just creates again.
                if (_lastForeground != foreground)
                {
                    Logger.Log("closing previous app service since switching mode");
                    _appServicePipe.ReleaseConnection();
                }

                _lastForeground = foreground;

                string appServiceName = foreground ? MainAppServiceName : BackgroundAppServiceName;
                Logger.Log("creating " + (foreground ? "foreground" : "background") + " app service");

                var retVal = await _appServiceCreator.CreateAppService(appServiceName,
                    Windows.ApplicationModel.Package.Current.Id.FamilyName);

                // The creator's result is only logged; the task completes the same way whatever it
                // returned.
                Logger.Log($"create returned = {retVal}");

            }, nameof(CreateAppService));
        }

        public async Task WaitForClose(TimeSpan timeout)
        {
            Logger.LogFunction();
            try
            {
                await _appServicePipe.WaitForDisconnection().TimeoutAfter(timeout);
            }
            catch (TimeoutException)
            {
                // The timeout is swallowed, so callers cannot tell a closed pipe from an expired
                // wait.
                Logger.Error("timeout");
            }
        }

        readonly AsyncLock _appServiceLock = new AsyncLock();
    }
}
