/*
 * Keeps the state of the hands-free call window: one CallWindow reference and a map of call info
 * keyed by instance id and call id. The Process methods take JSON from the IPC side and update the
 * map first. They then decide whether to create, update or close the window, and whether a call
 * goes in the main view or the held slot. Clicks on the window are raised again through public
 * delegate fields for a subscriber to forward. Both create methods register the click handlers
 * before Show, and CloseWindow unregisters them before closing.
 */
using Newtonsoft.Json;
using Brimerix.UiCommon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WinHF;

namespace Brimerix.WebPhoneClient.Handsfree
{
    public class CallUiManager
    {
        #region Members

        /// <summary>
        /// At most one window is referenced, and null means none is open. CloseWindow, Stop and
        /// Window_Closed set it back to null.
        /// </summary>
        internal CallWindow _window = null;
        /// <summary>
        /// Keys come from GetCallKey. An entry stays, whatever its status, until an Ended or Lost
        /// update or Stop removes it, and Count includes it when choosing between single-call and
        /// multi-call display.
        /// </summary>
        internal Dictionary<string, PhoneCallInfo> _calls = new Dictionary<string, PhoneCallInfo>();

        #endregion

        #region Constructors

        public CallUiManager()
        {
            Logger.LogFunction();
        }

        #endregion

        #region Public functions

        /// <summary>
        /// Shows a sample incoming call in a new window under a fresh instance id without adding it
        /// to _calls, so the map stays empty while that window is open.
        /// </summary>
        public void MockCall()
        {
            Logger.LogFunction();

            var info = new PhoneCallInfo(
                Guid.NewGuid().ToString(),                  // callId
                PhoneCallDirection.Incoming,                // direction
                "Sample Caller",                            // displayName
                true,                                       // isHoldSupported
                "000-0000000",                              // phoneNumber
                DateTimeOffset.Now,                         // startTime
                PhoneCallStatus.Talking,                    // status
                "",                                         // photoPath
                PhoneCallAudioDevice.LocalDevice,           // audioDevice
                false);                                     // isMuted

            CreateWindowForCall(Guid.NewGuid(), info);
        }

        /// <summary>
        /// Unlike CloseWindow, this also empties the call map, so the next call starts with no
        /// tracked entries.
        /// </summary>
        public void Stop()
        {
            Logger.LogFunction();

            if (_window != null)
            {
                _window.CloseWithoutHangup();
                _window = null;
            }

            _calls.Clear();
        }

        #endregion

        #region Process Option cues

        /// <summary>
        /// Every status is stored, but only Dialing, Talking or Held opens or updates the window.
        /// Calls with any other status sit in the map until an update removes them.
        /// </summary>
        public async Task ProcessNewCallInfo(Guid instanceId, string args)
        {
            var info = JsonConvert.DeserializeObject<PhoneCallInfo>(args);
            var callKey = GetCallKey(instanceId, info.CallId);
            Logger.Log($"callKey={callKey}");
            _calls[callKey] = info;

            switch (info.Status)
            {
                case PhoneCallStatus.Dialing:
                case PhoneCallStatus.Talking:
                case PhoneCallStatus.Held:
                    await ProcessActiveCallInfoUpdate(instanceId, info);
                    break;

                default:
                    Logger.Log("No need to show window");
                    break;
            }
        }

        public async Task ProcessCallInfoUpdate(Guid instanceId, string args)
        {
            var info = JsonConvert.DeserializeObject<PhoneCallInfo>(args);
            var callKey = GetCallKey(instanceId, info.CallId);
            Logger.Log($"callKey={callKey}, photoPath={Logger.PII(info.PhotoPath)}, status={info.Status}, " +
                $"DisplayName={Logger.PII(info.DisplayName)}");

            // The call is stored before the switch, so the Count checks in
            // ProcessActiveCallInfoUpdate include this call.
            _calls[callKey] = info;

            switch (info.Status)
            {
                case PhoneCallStatus.Lost:
                case PhoneCallStatus.Ended:
                    // Remove call
                    if (!_calls.Remove(callKey))
                    {
                        Logger.Log("Call already removed");
                        return;
                    }

                    // Check if all calls are ended
                    var activeCallFound = false;
                    // Any remaining Talking, Held or Dialing call keeps the window open. Entries
                    // with other statuses alone do not.
                    foreach (var call in _calls)
                    {
                        if (call.Value.Status == PhoneCallStatus.Talking ||
                            call.Value.Status == PhoneCallStatus.Held ||
                            call.Value.Status == PhoneCallStatus.Dialing)
                        {
                            // There is an active call that justifies our window's existence
                            activeCallFound = true;
                            Logger.Log($"Call {call.Key} justifies the window");
                            break;
                        }
                    }

                    if (!activeCallFound)
                    {
                        // No call in progress. close window
                        Logger.Log("No call justifies the window");
                        CloseWindow();
                    }
                    else
                    {
                        if (_window == null)
                        {
                            Logger.Log(level_enum.Warning, "Window is null!!!");
                            break;
                        }

                        // The held slot is cleared and the window shows whichever call the
                        // dictionary yields first, which is not necessarily the most recent one.
                        // It is shown under its own instance id, taken from its key.
                        var remainingCall = _calls.First();
                        await _window.SetHeldCall(null);
                        // Keys have the form "<guid>/<callId>", and a Guid string contains no '/',
                        // so element 0 is the instance id.
                        await _window.UpdateWindow(Guid.Parse(remainingCall.Key.Split('/')[0]), remainingCall.Value);
                    }
                    break;

                case PhoneCallStatus.Dialing:
                case PhoneCallStatus.Talking:
                case PhoneCallStatus.Held:
                    await ProcessActiveCallInfoUpdate(instanceId, info);
                    break;
            }
        }

        /// <summary>
        /// Connection state is shown only while no call is tracked. Show=true opens a connecting
        /// window or switches the open one to connecting. Show=false closes the window only when it
        /// is in Connecting mode, so a call view stays in place.
        /// </summary>
        public void ProcessShowConnection(Guid instanceId, string args)
        {
            var info = JsonConvert.DeserializeObject<ShowConnectionArgs>(args);

            if (_calls.Count > 0)
            {
                Logger.Log(level_enum.Error, $"There are calls. Ignoring");
                return;
            }

            if (info.Show)
            {
                if (_window == null)
                {
                    CreateWindowForConnecting(instanceId, info.AllowRetry);
                }
                else
                {
                    _window.SetConnecting(instanceId, info.AllowRetry);
                }
            }
            else
            {
                if (_window?.CurrentViewMode == CallWindow.ViewMode.Connecting)
                {
                    CloseWindow();
                }
            }
        }

        /// <summary>
        /// This needs an open window. A popup error becomes the troubleshooter view and is shown
        /// only while calls exist. A non-popup error goes to the window's error view without that
        /// check.
        /// </summary>
        public void ProcessShowError(Guid instanceId, string args)
        {
            var info = JsonConvert.DeserializeObject<HandsfreeError>(args);
            Logger.Log("args = " + args);
            if (_window == null)
            {
                Logger.Log("Window is not open. Not showing error");
                return;
            }

            if (info.popup)
            {
                if (_calls.Count > 0)
                {
                    _window.SetTroubleshooter(instanceId, true, info.title, info.text);
                }
                else
                {
                    Logger.Log(level_enum.Error, "There are no calls. Can't show popup error.");
                }
            }
            else
            {
                _window.SetError(instanceId, info.title, info.text);
            }
        }

        public void ProcessPopCallWindow()
        {
            if (_window == null)
            {
                Logger.Log(level_enum.Error, "No window to pop");
                return;
            }

            // A minimized window is restored first, and Activate then brings it to the front.
            if (_window.WindowState == System.Windows.WindowState.Minimized)
            {
                _window.WindowState = System.Windows.WindowState.Normal;
            }
            _window.Activate(); // put on top
        }

        public void ProcessCloseWindow()
        {
            CloseWindow();
        }

        /// <summary>
        /// Routing works like this. With no window, a new window is made for this call. With
        /// exactly one tracked entry, the main view is updated. With several entries, a call in a
        /// conference goes to conference handling; otherwise Held goes to the held slot and any
        /// other status to the main view. Example: A is talking and B arrives as Held, not in a
        /// conference. Count is 2, so B lands in the held slot and A stays in the main view.
        /// </summary>
        private async Task ProcessActiveCallInfoUpdate(Guid instanceId, PhoneCallInfo callInfo)
        {
            // Update call

            if (_window == null)
            {
                // No window yet. Create a new one with that call info
                CreateWindowForCall(instanceId, callInfo);
                return;
            }

            if (_calls.Count == 1)
            {
                // No multiple calls. Update the info
                await _window.UpdateWindow(instanceId, callInfo);
                return;
            }

            // There are multiple calls
            // ProcessCallsInConference returns true if 
            //    multiple calls are in conference
            var handledCallsInConference = callInfo.InConference
                ? await ProcessCallsInConference(instanceId, callInfo)
                : false;
            if (handledCallsInConference)
            {
                return;
            }

            // Call is not in conference
            switch (callInfo.Status)
            {
                default:
                    // Update window
                    await _window.UpdateWindow(instanceId, callInfo);
                    break;

                case PhoneCallStatus.Held:
                    // Call is held. Update the held call in the UI
                    await _window.SetHeldCall(callInfo);
                    break;
            }
        }

        /// <summary>
        /// Returns true only when at least two tracked calls are in a conference and the window was
        /// updated to show them as one entry. Otherwise the caller handles the update as an
        /// ordinary call. singleCall records whether any tracked call is outside the conference.
        /// </summary>
        private async Task<bool> ProcessCallsInConference(Guid instanceId, PhoneCallInfo callInfo)
        {
            var singleCall = false;
            var inConferenceCount = 0;
            foreach (var call in _calls)
            {
                if (call.Value.InConference)
                {
                    Logger.Log($"Call {call.Value.CallId} is in conference");
                    ++inConferenceCount;
                }
                else
                {
                    Logger.Log($"Call {call.Value.CallId} is not in conference");
                    singleCall = true;
                }
            }

            if (inConferenceCount > 1)
            {
                // Deep copy call info and change call attributes to show the conference as one call
                var callInfoForConference = JsonConvert.DeserializeObject<PhoneCallInfo>(
                    JsonConvert.SerializeObject(callInfo));
                callInfoForConference.SetCallerInfo(callInfo.ConferenceCallDisplayName, "");

                Logger.Log($"Found multple calls in conference. Name = {Logger.PII(callInfo.ConferenceCallDisplayName)}");
                // Example: A and B are in a conference and C is alone. An update for A with Held
                // puts the conference in the held slot. If A is active, the conference takes the
                // main view and the held slot keeps its call. With no C, the held slot is cleared.
                if (callInfo.Status == PhoneCallStatus.Held && singleCall)
                {
                    Logger.Log("Conference call is held and there is another call");
                    // Conference call is in hold and there's another call
                    await _window.SetHeldCall(callInfoForConference);
                }
                else
                {
                    Logger.Log("Conference call is either the only call or the active one");
                    await _window.UpdateWindow(instanceId, callInfoForConference);
                    if (!singleCall)
                    {
                        Logger.Log("Conference call is the only call");
                        // There are no single calls. set held call to null
                        await _window.SetHeldCall(null);
                    }
                }
                return true;
            }
            
            // There's only 1 call in conference. Let's handle it
            // as an ordinary call
            Logger.Log("No conference call");
            return false;
        }

        #endregion

        #region Create/Close window

        private void CreateWindowForConnecting(Guid instanceId, bool allowRetry)
        {
            _window = new CallWindow(instanceId, allowRetry);
            RegisterWindowEvents();
            _window.Show();
        }

        /// <summary>
        /// Handlers are registered before Show so that clicks from the very first moment are
        /// forwarded.
        /// </summary>
        private void CreateWindowForCall(Guid instanceId, PhoneCallInfo info)
        {
            _window = new CallWindow(instanceId, info);
            Logger.Log($"Created window for callId {info.CallId}");
            RegisterWindowEvents();
            _window.Show();
        }

        private void CloseWindow()
        {
            if (_window == null)
            {
                Logger.Log($"Window is already closed");
                return;
            }

            // Unregistering first also detaches Window_Closed. The null assignment below is
            // therefore done here rather than by that handler, and no click from the closing
            // window is forwarded.
            UnregisterWindowEvents();
            _window.CloseWithoutHangup();
            _window = null;

            Logger.Log($"Closed window");
        }
        #endregion

        #region Window events

        private void RegisterWindowEvents()
        {
            Logger.LogFunction();

            _window.HangupClicked += Window_HangupClicked;
            _window.HoldClicked += Window_HoldClicked;
            _window.AudioClicked += Window_AudioClicked;
            _window.MuteClicked += Window_MuteClicked;
            _window.KeypadClicked += Window_KeypadClicked;
            _window.CancelClicked += Window_CancelClicked;
            _window.RetryClicked += Window_RetryClicked;
            _window.Closed += Window_Closed;

        }

        private void UnregisterWindowEvents()
        {
            Logger.LogFunction();

            _window.HangupClicked -= Window_HangupClicked;
            _window.HoldClicked -= Window_HoldClicked;
            _window.AudioClicked -= Window_AudioClicked;
            _window.MuteClicked -= Window_MuteClicked;
            _window.KeypadClicked -= Window_KeypadClicked;
            _window.CancelClicked -= Window_CancelClicked;
            _window.RetryClicked -= Window_RetryClicked;
            _window.Closed -= Window_Closed;
        }

        private void Window_HangupClicked(Guid instanceId, string callId)
        {
            Logger.LogFunction();

            Hangup?.Invoke(instanceId, callId);
        }

        private void Window_HoldClicked(Guid instanceId, string callId, bool hold)
        {
            Logger.LogFunction();

            Hold?.Invoke(instanceId, callId, hold);
        }

        private void Window_AudioClicked(Guid instanceId, string callId, bool audioToPhone)
        {
            Logger.LogFunction();

            Audio?.Invoke(instanceId, callId, audioToPhone);
        }

        private void Window_MuteClicked(Guid instanceId, string callId, bool mute)
        {
            Logger.LogFunction();

            Mute?.Invoke(instanceId, callId, mute);
        }

        private void Window_KeypadClicked(Guid instanceId, string callId, string key)
        {
            Logger.LogFunction();

            Keypad?.Invoke(instanceId, callId, key);
        }

        private void Window_CancelClicked(Guid instanceId)
        {
            Logger.LogFunction();

            Cancel?.Invoke(instanceId);
        }

        private void Window_RetryClicked(Guid instanceId)
        {
            Logger.LogFunction();

            Retry?.Invoke(instanceId);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Logger.LogFunction();

            // A window closed by the user drops only the reference. Tracked calls stay, so the
            // next active update creates a new window.
            _window = null;
        }

        #endregion

        #region Events

        /// <summary>
        /// These are public delegate fields, not events. They are invoked with ?. so nothing
        /// happens without a subscriber, and CallInfoProxy attaches to them with +=.
        /// </summary>
        public Action<Guid, string> Hangup;
        public Action<Guid, string, bool> Hold;
        public Action<Guid, string, bool> Mute;
        public Action<Guid, string, bool> Audio;
        public Action<Guid, string, string> Keypad;
        public Action<Guid> Cancel;
        public Action<Guid> Retry;

        #endregion

        #region Internal functions

        /// <summary>
        /// Example: instance id G and call id "c1" give "G/c1". The same call id under two instance
        /// ids gives two separate entries.
        /// </summary>
        private string GetCallKey(Guid instanceId, string callId)
        {
            return $"{instanceId}/{callId}";
        }
        #endregion
    }
}
