/*
 * Sets up process-level behaviour for the client: tightening the current process's access rights,
 * checking that a call runs on the main thread, killing a process only when it belongs to this
 * app's package, and routing launches through a single-instance IPC window. A launch first calls
 * InitSingleInstanceIpc. That call creates or fails to create the shared instance window, which is
 * kept in _singletonWindow. SetStringMessageHandler later attaches to that window.
 * InitMainThreadVerifier must run on the main thread before VerifyMainThread can tell threads
 * apart.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Diagnostics;
using Brimerix.Errors;
using Brimerix.Patterns;
using Brimerix.UiCommon;
using Brimerix.WebPhoneClient.CommandLine;
using Windows.System.Diagnostics;
using System.Security.Principal;
using Brimerix.WebPhoneClient.Di;
using Brimerix.PluginInterfaces;
using Brimerix.WebPhoneClient.Log;
using MagicMoveLogic;

namespace Brimerix.WebPhoneClient
{
    /// <summary>
    /// Used as a single shared instance, reached through Instance by the IPC handlers.
    /// </summary>
    public class ProcessUtils : Singleton<ProcessUtils>
    {
        /// <summary>
        /// These constants are compared only against the last command-line argument in
        /// InitSingleInstanceIpc; the welcome and toast-welcome values are not read in this class.
        /// </summary>
        internal const string ARGUMENT_NORMAL = "/normal";
        internal const string ARGUMENT_QUIT = "/quit";
        internal const string ARGUMENT_STARTUP = "/startup";
        internal const string ARGUMENT_WELCOME = "/welcome";
        internal const string ARGUMENT_PREINSTALL = "/preinstall";
        internal const string ARGUMENT_TOASTWELCOME = "/toastwelcome";
        /// <summary>
        /// Passed as the name of the single-instance window, so every launch using it looks for the
        /// same window.
        /// </summary>
        internal const string GENERIC_APPNAME = "WebPhoneClient";

        /// <summary>
        /// Stays null for a launch that did not get the window, and is reset to null after /quit or
        /// /preinstall closes it.
        /// </summary>
        private SingleInstanceIpcWindow _singletonWindow;

        /// <summary>
        /// Returns true when the check is skipped or the process is elevated, or when the current
        /// user's allow rule was changed; the deny rule for everyone is written either way and does
        /// not affect the result.
        /// </summary>
        public bool SecureProcess()
        {
            bool isSecured = ProcessSecurity.SkipSecurity("process protection") || ProcessSecurity.IsElevated;
            if (!isSecured)
            {
                var security = new ProcessSecurity(Process.GetCurrentProcess().SafeHandle);

                // The same mask is stripped from the current user's allow rule and then denied to
                // the world SID, so the two steps must use one value.
                const int restrictedAccessMask = 0xF0020;

                // remove the restricted rights from the current user's access rule
                var accessRules = security.GetAccessRules(true, true, typeof(SecurityIdentifier));
                string currentUser;
                using (var identity = WindowsIdentity.GetCurrent())
                {
                    currentUser = identity.User.Value;
                }
                // Only the first rule whose SID matches the current user is changed; if none
                // matches, isSecured stays false.
                foreach (ProcessAccessRule rule in accessRules)
                {
                    if (rule.IdentityReference.Value.Equals(currentUser))
                    {
                        // Keeps every right of the existing rule except the bits in the mask, and
                        // copies its inheritance and allow/deny settings unchanged.
                        var newRule = (ProcessAccessRule)security.AccessRuleFactory(rule.IdentityReference,
                                                                                     (int)rule.ProcessAccessRights & ~restrictedAccessMask,
                                                                                     rule.IsInherited,
                                                                                     rule.InheritanceFlags,
                                                                                     rule.PropagationFlags,
                                                                                     rule.AccessControlType);
                        // Reset replaces the user's existing rules with the new one instead of
                        // adding a second rule next to them.
                        bool result = security.ModifyAccessRule(System.Security.AccessControl.AccessControlModification.Reset,
                                                             newRule,
                                                             out bool modified);
                        // Success needs both the call result and the modified flag to be true.
                        isSecured = modified & result;
                        break;
                    }
                }

                // deny them to everyone

                security.AddAccessRule((ProcessAccessRule)security.AccessRuleFactory(
                    new SecurityIdentifier(WellKnownSidType.WorldSid, null), // everyone
                    restrictedAccessMask,
                    false,
                    System.Security.AccessControl.InheritanceFlags.None,
                    System.Security.AccessControl.PropagationFlags.None,
                    System.Security.AccessControl.AccessControlType.Deny));
                // None of the edits reach the process until the security descriptor is saved back
                // through the process handle.
                security.SaveChanges(Process.GetCurrentProcess().SafeHandle);
            }

            return isSecured;
        }

        /// <summary>
        /// Stays -1 until InitMainThreadVerifier runs and is only used in the diagnostic message.
        /// </summary>
        private static int _mainThreadId = -1;
        /// <summary>
        /// IsValueCreated on a ThreadLocal is true only on threads that touched Value, which is how
        /// the main thread is recognised without comparing ids.
        /// </summary>
        private ThreadLocal<object> _mainThreadObj;

        /// <summary>
        /// Must be called on the main thread; setting Value here marks only this thread as having a
        /// value.
        /// </summary>
        public void InitMainThreadVerifier()
        {
            _mainThreadId = Thread.CurrentThread.ManagedThreadId;
            _mainThreadObj = new ThreadLocal<object>(() => new object());
            _mainThreadObj.Value = new object();
        }



        /// <summary>
        /// Throws only when called on a thread other than the one that ran InitMainThreadVerifier.
        /// </summary>
        public void VerifyMainThread()
        {
            // Before initialisation the check cannot work, so it logs a critical entry with the
            // stack and thread details and then returns without throwing.
            if (_mainThreadObj == null)
            {
                var stackTrace = Environment.StackTrace;
                if (string.IsNullOrEmpty(stackTrace))
                {
                    stackTrace = "<Not Available>";
                }
                
                var appIsNull = (App)Application.Current == null;
                var curThreadIsNull = Thread.CurrentThread == null;
                var managedTid = Thread.CurrentThread?.ManagedThreadId;

                var message = $"Error [Suppressed] in {nameof(VerifyMainThread)}(): " +
                              $"(App){nameof(Application.Current)})?.{nameof(_mainThreadObj)} == null, " +
                              $"(App){nameof(Application.Current)}IsNull: {appIsNull}, " +
                              $"{nameof(Thread.CurrentThread)}IsNull: ${curThreadIsNull}, " +
                              $"managedTid: {managedTid}, " +
                              $"mainTid: {_mainThreadId}, " +
                              $"Stack Trace:\n{stackTrace}";
                
                Logger.Log(level_enum.Critical, message);
            }

            // Reading IsValueCreated does not create a value, so on any other thread it stays
            // false; when the field is null the comparison is also false and nothing is thrown.
            if (_mainThreadObj?.IsValueCreated == false)
            {
                throw new InvalidOperationException("Must call on main thread");
            }
        }


        /// <summary>
        /// Kills the process only after it is found through the diagnostics API, is packaged, and
        /// every app entry for it has this package's family name; any failed check logs and returns
        /// false.
        /// </summary>
        public bool KillProcessInPackage(int pid)
        {
            try
            {
                ProcessDiagnosticInfo processDiagnostics = ProcessDiagnosticInfo.TryGetForProcessId((uint)pid);
                if (processDiagnostics == null)
                {
                    Logger.Log(level_enum.Error, $"Cannot find process by id(diagnostics).");
                    return false;
                }

                if (!processDiagnostics.IsPackaged)
                {
                    Logger.Log(level_enum.Error, $"The process is not packaged");
                    return false;
                }

                var diagnosticInfo = processDiagnostics.GetAppDiagnosticInfos();
                if (diagnosticInfo.Count == 0)
                {
                    Logger.Log($"Cannot get process diagnostics info");
                    return false;
                }

                // A single entry from another package is enough to refuse the kill.
                foreach (var diagInfo in diagnosticInfo)
                {
                    Logger.Log($"diagnostic info package name: {diagInfo.AppInfo.PackageFamilyName}");
                    if (diagInfo.AppInfo.PackageFamilyName != Windows.ApplicationModel.Package.Current.Id.FamilyName)
                    {
                        Logger.Log(level_enum.Error, $"The package name specified isn't ours. ours={Windows.ApplicationModel.Package.Current.Id.FamilyName}, the process: {diagInfo.AppInfo.PackageFamilyName}");
                        return false;
                    }
                }

                Logger.Log($"preconditions finished - killing the process.");

                Process process = Process.GetProcessById(pid);
                if (process == null)
                {
                    Logger.Log(level_enum.Error, $"Cannot find process by id.");
                    return false;
                }
                process.Kill();
                Logger.Log($"process killed");
                return true;
            }
            catch ( Exception ex) when (ex is ArgumentException || ex is InvalidOperationException || ex is System.ComponentModel.Win32Exception || ex is NotSupportedException)
            {
                Logger.Log(level_enum.Error, $"Cannot kill process: {ex.Message}");
                return false;
            }
        }


        /// <summary>
        /// Returns true when this process should not continue: it handed its launch on, or it was
        /// told to quit; the instance that keeps the window gets false for any argument except
        /// /quit.
        /// </summary>
        public async Task<bool> InitSingleInstanceIpc(string[] args, SingleInstanceIpcWindow.OnActivate onActivate)
        {
            bool isFirst;

            // A null window means this launch did not become the window owner; isFirst then picks
            // between the two exit paths below.
            _singletonWindow = SingleInstanceIpcWindow.CreateInstanceWindow(GENERIC_APPNAME, onActivate, out isFirst);

            // if it is not the first instance, notify the main instance and exit
            if (_singletonWindow == null)
            {
                // The logger is started here because this branch returns early and logs before
                // exiting.
                LoggerInitializer.Init(true);

                if (!isFirst)
                {
                    UwpProcessController.TerminateProcess("/launch_error");
                    return true;
                }

                // other instance is running
                SingleInstanceIpcWindow.ActivationType secondInstanceActivationType = (SingleInstanceIpcWindow.ActivationType)(-1);

                // get the parameter in arguments and sent it to the main instance and exit
                if (args.Length != 0)
                {
                    // Only the last argument counts, so launching with /startup /quit gives
                    // ACTIVATION_QUIT.
                    string arg = args[args.Length - 1];
                    Logger.Log("arg=" + arg);
                    switch (arg)
                    {
                        case ARGUMENT_NORMAL:
                            secondInstanceActivationType = SingleInstanceIpcWindow.ActivationType.ACTIVATION_NORMAL;
                            break;
                        case ARGUMENT_QUIT:
                            secondInstanceActivationType = SingleInstanceIpcWindow.ActivationType.ACTIVATION_QUIT;
                            break;
                        case ARGUMENT_STARTUP:
                            secondInstanceActivationType = SingleInstanceIpcWindow.ActivationType.ACTIVATION_NO_UI;
                            break;
                        default:
                            // Any other argument is parsed as a possible plugin command and
                            // checked before it is forwarded.
                            var pluginParser = new PluginCommandParser(arg);
                            var pluginName = pluginParser.PluginName;
                            var pluginValue = pluginParser.PluginValue;

                            // A verified plugin command is forwarded to the first instance as the
                            // raw string. If sending fails, the same exe is started again with it
                            // after 2 s, on a background task that is awaited.
                            if (new MagicMoveCommandVerifier().Verify(pluginName, pluginValue))
                            {
                                bool succeeded = SingleInstanceIpcWindow.SendStringMessageToFirstInstance(arg);
                                if (succeeded)
                                {
                                    return true;
                                }

                                try
                                {
                                    string exe = Process.GetCurrentProcess().MainModule.FileName;
                                    Logger.Log(level_enum.Error,
                                        $"Failed to send message to first instance. Trying to run another instance of {exe} {arg} after {2000}ms");

                                    // The 2000 ms wait comes before the retry launch, giving the
                                    // running instance time before a new copy starts.
                                    await Task.Delay(2000);

                                    Logger.Log($"Finished waiting");

                                    await Task.Run(() =>
                                    {
                                        var proc = Process.Start(exe, arg);
                                        Logger.Log($"Launched. Proc={proc}");
                                    });
                                }
                                catch (Exception e)
                                {
                                    Logger.Log(level_enum.Critical, $"Exception throw while trying to run {arg}. ex={e}");
                                }

                                return true;
                            }

                            break;
                    }

                    // Not reached for a verified plugin command, which returns above; with no
                    // arguments at all nothing is sent.
                    SingleInstanceIpcWindow.NotifySecondInstance(secondInstanceActivationType);
                }

                return true;
            }

            bool isQuit = false;
            bool closeSingletonWindow = false;

            // If we get the "/preinstall" argument and no secondary instance
            // is running to receive it, it means we're in a secondary
            // installation process.
            if (args.Length != 0)
            {
                // /quit closes the window and returns true; /preinstall closes it but returns
                // false, so the process continues without receiving later launches.
                switch (args[args.Length - 1])
                {
                    case ARGUMENT_QUIT:
                        isQuit = true;
                        closeSingletonWindow = true;
                        break;
                    case ARGUMENT_PREINSTALL:
                        closeSingletonWindow = true;

                        break;
                }
            }

            if (closeSingletonWindow)
            {
                _singletonWindow.Close();
                _singletonWindow = null;
            }


            return isQuit;
        }

        /// <summary>
        /// Does nothing when InitSingleInstanceIpc closed the window (after /quit or /preinstall),
        /// since no later launch can reach this process then.
        /// </summary>
        public void SetStringMessageHandler(CmdLineHandler cmdLineHandler)
        {
            if (_singletonWindow == null)
            {
                return;
            }
            // Each call adds one more handler; the async lambda means the window does not wait for
            // the command to finish.
            _singletonWindow.OnStringMessage += async message =>
            {
                Logger.Log($"{nameof(SingleInstanceIpcWindow.OnStringMessage)}: {nameof(message)}={message}");

                // A null container is taken as the app shutting down, so the message is dropped
                // rather than handled.
                var container = ClassContainer.Instance();
                if(container == null)
                {
                    // container is gone, this means we're dying - do nothing
                    Logger.Log(level_enum.Error, "DI unregistered means quitting, ignore");
                    return;
                }

                await cmdLineHandler.Handle(message);
            };
        }
    }
}
