/*
 * Routes unhandled exceptions from several sources into one error log entry each. The constructor
 * subscribes to MainThreadDispatcher's event, the AppDomain's unhandled-exception event and the
 * TaskScheduler's unobserved-task event, and installs a native CExceptionHandler.
 * ApplicationThreadException and AppOnDispatcherUnhandledException are public and must be attached
 * by the caller. Every path passes its own method name to OnAnyUnhandledException, so the log
 * shows which source caught the exception; only the MainThreadDispatcher path then calls QuitApp.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Threading;
using Brimerix.Threading;

namespace Brimerix.UiCommon
{
    public class ExceptionHandler : Patterns.Singleton<ExceptionHandler>
    {
        /// <summary>
        /// Must be assigned before a MainThreadDispatcher exception arrives, because
        /// OnDispatcherExceptionOccurred invokes it without a null check.
        /// </summary>
        public Action QuitApp;
        Swig.common.CExceptionHandler _exceptionHandler;
        public ExceptionHandler()
        {
            MainThreadDispatcher.ExceptionOccurredEvent += OnDispatcherExceptionOccurred;
            _exceptionHandler = new Swig.common.CExceptionHandler(false, false);
            _exceptionHandler.SetHandler();
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerUnobservedTaskException;
        }

        public void ApplicationThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            OnAnyUnhandledException(MethodBase.GetCurrentMethod().Name, e.Exception);
        }

        public void AppOnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            OnAnyUnhandledException(MethodBase.GetCurrentMethod().Name, e.Exception);
            // Handled stays false, so WPF still treats the exception as unhandled after it has
            // been logged.
            e.Handled = false;
        }

        void TaskSchedulerUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            OnAnyUnhandledException(MethodBase.GetCurrentMethod().Name, e.Exception);
        }

        void OnDispatcherExceptionOccurred(object sender, UnhandledExceptionEventArgs args)
        {
            OnAnyUnhandledException(MethodBase.GetCurrentMethod().Name, (Exception)args.ExceptionObject);
            QuitApp();
        }

        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            OnAnyUnhandledException(MethodBase.GetCurrentMethod().Name, (Exception)e.ExceptionObject);
        }

        void OnAnyUnhandledException(string method, Exception e)
        {
            // e?.Message lets a null exception be logged rather than throw; the exception's full
            // text, stack trace included, follows on its own line.
            Logger.Log(level_enum.Error, $"Capturing method: {method}, message: {e?.Message}\r\nException: {e}");
        }
    }
}
