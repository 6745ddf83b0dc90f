/*
 * WPF application that starts the web phone client, reacts to activation requests from later
 * launches, and shuts it down. Startup sets up the main-thread dispatcher and single-instance IPC,
 * then logging and the class container, then runs the command-line arguments and starts the
 * service controller and both app services. Activation requests either quit or switch between
 * foreground and background mode, and re-create the app services. Three flags keep the async void
 * handlers from overlapping: _started, _closingUwp and _quitting. Quitting terminates the UWP
 * first, then QuitApp runs ShutdownApp once.
 */
using Brimerix.Patterns;
using Brimerix.Threading;
using Brimerix.UiCommon;
using Brimerix.WebPhoneClient.CommandLine;
using Brimerix.WebPhoneClient.Di;
using Brimerix.WebPhoneClient.Log;
using Brimerix.WebPhoneClient.TrayIcon;
using Brimerix.WebPhoneClient.UI;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Forms;

namespace Brimerix.WebPhoneClient
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private ITrayIconMediator _trayIcon;
        /// <summary>
        /// Set only at the end of AppOnStartup, so activation requests that arrive earlier are
        /// dropped.
        /// </summary>
        private bool _started;
        /// <summary>
        /// Set by whichever quit path starts UWP termination first, so termination runs once; it
        /// also stops a mode switch from creating a new UWP app service.
        /// </summary>
        private bool _closingUwp;
        /// <summary>
        /// Once set, QuitApp does nothing more, and OnRequestActivate checks it after each await so
        /// a mode switch stops partway through.
        /// </summary>
        private bool _quitting;
        private FgBgModeProvider _modeProvider;
        /// <summary>
        /// Handed to UwpProcessRestarter when the feature monitor asks for the UWP to be
        /// relaunched.
        /// </summary>
        private readonly TimeSpan RelaunchTimeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Each WaitForClose call in a non-forced shutdown gets this timeout, and the two calls run
        /// one after the other.
        /// </summary>
        private readonly TimeSpan AppServiceTeardownTimeout = TimeSpan.FromSeconds(3);

        public App()
        {
            // hook up APP events
            Current.DispatcherUnhandledException += Singleton<ExceptionHandler>.Instance.AppOnDispatcherUnhandledException;
            // WPF dispatcher exceptions and WinForms thread exceptions both go to the same
            // singleton handler.
            System.Windows.Forms.Application.ThreadException += Singleton<ExceptionHandler>.Instance.ApplicationThreadException;

            // The UI culture comes from the system's default input language.
            Thread.CurrentThread.CurrentUICulture = InputLanguage.DefaultInputLanguage.Culture;
        }

        private async void AppOnStartup(object sender, StartupEventArgs e)
        {
            // set this first to make sure it is set before any logger use
            Logger.Enabled = false;

            MainThreadDispatcher.Dispatcher = new ThreadDispatcher(Current.Dispatcher);
            Singleton<ProcessUtils>.Instance.SecureProcess();
            Singleton<ProcessUtils>.Instance.InitMainThreadVerifier();
            // A true result ends this process before logging or the container are set up;
            // _quitting is set first so later QuitApp calls return early.
            if (await Singleton<ProcessUtils>.Instance.InitSingleInstanceIpc(e.Args, OnRequestActivate))
            {
                _quitting = true;
                Shutdown();
                return;
            }

            LoggerInitializer.Init(false);
            // Quits started by the exception handler are forced, which skips the background-task
            // stop and the app-service waits in ShutdownApp.
            Singleton<ExceptionHandler>.Instance.QuitApp = () => QuitApp(true);
            ClassContainer.Register(null);
            _modeProvider = ClassContainer.Instance().Resolve<FgBgModeProvider>();

            var cmdLineHandler = ClassContainer.Instance().Resolve<CmdLineHandler>();
            cmdLineHandler.OnQuitCommand = QuitApp;
            Singleton<ProcessUtils>.Instance.SetStringMessageHandler(cmdLineHandler);
            // Arguments are trimmed and handled one at a time, each awaited before the next.
            foreach (string message in e.Args)
            {
                await cmdLineHandler.Handle(message.Trim());
            }
            ClassContainer.Instance().Resolve<TrayIconManager>().QuitClickedEvent += OnQuit;
            ClassContainer.Instance().Resolve<ServiceController>().Start();
            ClassContainer.Instance().Resolve<FeatureMonitorIpcHandler>().OnWaitForUwpToCloseThenLaunch += FeatureMonitorIpcHandler_OnWaitForUwpToCloseThenLaunch;
            await ClassContainer.Instance().Resolve<LifeCycleAppServiceController>().CreateAppService();
            // The UWP app service is opened in foreground form unless the provider already says
            // Background.
            await ClassContainer.Instance().Resolve<UwpAppServiceController>().CreateAppService(_modeProvider.Mode != FgBgModeProvider.UiMode.Background);

            // Reached only if every await above completed without throwing.
            _started = true;
            Logger.Log("done");
        }

        private void FeatureMonitorIpcHandler_OnWaitForUwpToCloseThenLaunch()
        {
            Logger.LogFunction(nameof(FeatureMonitorIpcHandler_OnWaitForUwpToCloseThenLaunch));

            ClassContainer.Instance().Resolve<UwpProcessRestarter>().RestartUwpProcess(RelaunchTimeout); // wait for the UWP to close, then restart it
        }

        private async void OnRequestActivate(SingleInstanceIpcWindow.ActivationType activationType)
        {
            // Requests that arrive before startup finishes are discarded, not queued.
            if (!_started)
            {
                return;
            }
            Logger.Log($"activation={activationType}");
            if (_quitting)
            {
                Logger.Log(level_enum.Warning, "Already quitting");
                return;
            }

            bool shouldChangeMode = false;
            switch (activationType)
            {
                // The quit request terminates the UWP and then runs a non-forced QuitApp.
                case SingleInstanceIpcWindow.ActivationType.ACTIVATION_QUIT:
                    {
                        if (_closingUwp)
                        {
                            Logger.Log(level_enum.Warning, "Already preparing to quit");
                            return;
                        }

                        // The flag is set before the await so that a tray Quit click during
                        // termination returns early.
                        _closingUwp = true;
                        var uwpTerminator = ClassContainer.Instance().Resolve<UwpTerminator>();
                        await uwpTerminator.TerminateUwp();
                        QuitApp();

                        return;
                    }
                case SingleInstanceIpcWindow.ActivationType.ACTIVATION_NO_UI:
                    _modeProvider.Mode = FgBgModeProvider.UiMode.Background;
                    shouldChangeMode = true;
                    break;
                case SingleInstanceIpcWindow.ActivationType.ACTIVATION_NORMAL:
                    _modeProvider.Mode = FgBgModeProvider.UiMode.Foreground;
                    shouldChangeMode = true;
                    break;

            }

            // Example: ACTIVATION_NO_UI sets Background, so IsForeground is false; the
            // orchestrator is started, and both app services are then created, the UWP one with
            // false.
            if (shouldChangeMode)
            {
                if (_modeProvider.IsForeground)
                {
                    // order is important here
                    ClassContainer.Instance().Resolve<BackgroundTaskOrchestrator>().Stop();
                    // QuitApp may run while this await is pending, which is why _quitting is
                    // checked right after it.
                    await ClassContainer.Instance().Resolve<BackgroundTaskLifecycleController>().Stop();
                    if (_quitting)
                    {
                        Logger.Log("Waiting for BackgroundTaskLifecycleController to stop finished while quitting");
                        return;
                    }
                }
                else
                {
                    ClassContainer.Instance().Resolve<BackgroundTaskOrchestrator>().Start();
                }

                // in fg we must reset the app service
                // in bg we must open the app service for the first time
                await ClassContainer.Instance().Resolve<LifeCycleAppServiceController>().CreateAppService();
                if (_quitting)
                {
                    Logger.Log("Waiting for LifeCycleAppServiceController to create app service finished while quitting");
                    return;
                }

                // don't start a new service if we're shutting down
                if (!_closingUwp)
                {
                    await ClassContainer.Instance().Resolve<UwpAppServiceController>().CreateAppService(_modeProvider.IsForeground);
                    if (_quitting)
                    {
                        Logger.Log("Waiting for UwpAppServiceController to create app service finished while quitting");
                        return;
                    }
                }
            }
            Logger.Log("done");
        }

        /// <summary>
        /// Handles the tray icon's Quit click; it shares the _closingUwp guard with the quit
        /// activation, so only the first of the two terminates the UWP.
        /// </summary>
        private async void OnQuit()
        {
            Logger.LogFunction(nameof(OnQuit));

            if (_closingUwp)
            {
                Logger.Log("already quitting");
                return;
            }
            _closingUwp = true;

            await ClassContainer.Instance().Resolve<UwpTerminator>().TerminateUwp();
            QuitApp();
        }

        private void QuitApp(bool force = false)
        {
            // QuitApp must run on the main thread, because the flag check and set below are not
            // otherwise synchronised.
            Singleton<ProcessUtils>.Instance.VerifyMainThread();
            Logger.LogFunction(nameof(QuitApp));

            if (_quitting)
            {
                Logger.Log("Already quitting");
                return;
            }

            _quitting = true;
            // ShutdownApp is async void, so QuitApp returns before the shutdown has finished.
            ShutdownApp(force);
        }

        private async void ShutdownApp(bool force)
        {
            Logger.LogFunction(nameof(ShutdownApp));
            try
            {
                // A forced quit skips straight to stopping the ServiceController.
                if (!force)
                {
                    try
                    {
                        // Only a timeout is caught here; any other exception goes to the outer
                        // catch, which shuts down without stopping the ServiceController.
                        await ClassContainer.Instance().Resolve<BackgroundTaskLifecycleController>().Stop();
                    }
                    catch (TimeoutException)
                    {
                        Logger.LogFunction("timeout closing bg task lifecycle pipe");
                    }

                    // Ensure the app services don't disrupt shutdown
                    await ClassContainer.Instance().Resolve<LifeCycleAppServiceController>().WaitForClose(AppServiceTeardownTimeout);
                    // The two app services are waited on one after the other, each with its own
                    // timeout.
                    await ClassContainer.Instance().Resolve<UwpAppServiceController>().WaitForClose(AppServiceTeardownTimeout);
                }

                Logger.Log(level_enum.Info, "starting shutdown sequence");
                // when the ServiceController quits it kills the UWP and FeatureMonitor processes
                await ClassContainer.Instance().Resolve<ServiceController>().Stop();

                // The container is unregistered only after the ServiceController has stopped,
                // since that stop is resolved from it.
                ClassContainer.Unregister();

                Shutdown();
                Logger.Log(level_enum.Info, "finished shutdown sequence");
            }
            catch (Exception e)
            {
                // ShutdownApp is async void, so exceptions are logged here instead of reaching the
                // dispatcher handler; the app still shuts down, since later quits are ignored.
                Logger.Log(level_enum.Error, $"got exception: {e}");
                // Shutdown is still called after a failure, so the process exits either way.
                Shutdown();
            }

            // Reached on both the success path and the failure path.
            Logger.Log("done");
        }
    }
}
