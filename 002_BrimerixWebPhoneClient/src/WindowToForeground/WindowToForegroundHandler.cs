/*
 * Handles "BringWindowToForeground" requests from the pipe by polling for a window until it can be
 * raised or a timeout passes. The message supplies the window title, an optional parent title, a
 * timeout in seconds and a change-owner flag. On each poll a WindowController is resolved from the
 * class factory. The handler returns as soon as the timer starts and never sends a reply, whether
 * the raise succeeds, times out or fails.
 */
using Brimerix.AppService;
using Brimerix.Collections;
using Brimerix.Ipc;
using Brimerix.Factory;
using Windows.Foundation.Collections;
using Brimerix.Os;
using Brimerix.UiCommon;
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Brimerix.WebPhoneClient.WindowToForeground
{
    public class WindowToForegroundHandler : BaseAppServiceMessageHandler
    {
        private readonly IClassFactory _factory;

        public WindowToForegroundHandler(IClassFactory factory, IIpcConnectableDuplexPipe pipe) : base(pipe, "WindowToForeground") {
            _factory = factory;
        }

        protected override async Task HandleMessageImpl(ValueSet message, Func<ValueSet, Task> response) {
            Logger.LogFunction();
            string function;
            if (!ValueSetUtilities.TryGetValueTyped(message, "function", out function)) {
                Logger.Error("Error: missing function definition");
                return;
            }

            Logger.Log($"function={function}");
            if (function == "BringWindowToForeground") {
                HandleBringWindowToForeground(message);
            }
            else {
                Logger.Error($"Error: Unknown function: {function}");
            }
        }
        private void HandleBringWindowToForeground(ValueSet message) {
            string navigationTitle;
            string parentTitle;
            int timeoutSeconds;
            bool changeOwner;
            
            // navigationTitle must be compatible with the localization keys value.
            // Here we can't use the localization service since the two processes share a common
            // translation file between them
            ValueSetUtilities.TryGetValueTyped(message, "WindowTitle", out navigationTitle);
            // The lookup results are ignored, and only the title and the timeout are checked
            // below, so a missing ParentTitle or ChangeOwner goes through as whatever the lookup
            // left.
            ValueSetUtilities.TryGetValueTyped(message, "ParentTitle", out parentTitle);
            ValueSetUtilities.TryGetValueTyped(message, "TimeoutSeconds", out timeoutSeconds);
            ValueSetUtilities.TryGetValueTyped(message, "ChangeOwner", out changeOwner);

            // A negative timeout passes this check but puts the deadline in the past, so the first
            // tick stops the timer without trying to raise the window.
            if (string.IsNullOrEmpty(navigationTitle) || timeoutSeconds == 0) {
                Logger.Log($"Missing parameters, resourceKey='{navigationTitle}', timeoutSeconds={timeoutSeconds}");
                return;
            }

            StartTimer(navigationTitle, parentTitle, timeoutSeconds, changeOwner);
        }

        private void StartTimer(string windowTitle, string parentTitle, int timeoutSeconds, bool changeOwner) {
            Logger.Log($"StartTimer, looking for '{windowTitle}' for {timeoutSeconds} seconds");

            DateTime now = DateTime.Now;
            // For example, a timeout of 3 gives a deadline 3 seconds ahead, about six ticks, and
            // the first attempt comes after 500 ms rather than at once.
            DateTime end = now.Add(new TimeSpan(0, 0, timeoutSeconds));

            // set up timer to check for the window every 500ms 
            var timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, 500);

            timer.Tick += (object _, EventArgs __) => {
                bool passedTimeout = DateTime.Compare(DateTime.Now, end) >= 0;
                // The || short-circuits, so once the deadline has passed the window is not
                // searched for again; the timer stops on that tick or on the first successful
                // raise.
                if (passedTimeout || _factory.Resolve<WindowController>().BringWindowToForeground(windowTitle, parentTitle, changeOwner)) {
                    timer.Stop();
                    timer = null;
                }
            };
            timer.Start();
        }
    }
}
