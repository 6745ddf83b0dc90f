using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Brimerix.Ipc;
using Brimerix.WebPhoneClient;
using Brimerix.WebPhoneClient.CommandLine;
using Brimerix.WebPhoneClient.Plugins;
using Brimerix.WebPhoneClient.Plugins.Hotspot;
using Brimerix.WebPhoneClient.UI;
using FrontEnd;
using ICPSClient;
using Intel.PubSub.concrete;
using MagicMove;
using MagicMove.Services;
using MagicMoveLogic;
using MagicMoveLogic.Triggers;
using Windows.Foundation.Collections;
using Xunit;

namespace WebPhoneClient.Tests
{
    /// <summary>The gallery (MagicMove), tap, plugin commands, connectivity, hotspot and WLAN profiles.</summary>
    public class GalleryTests
    {
        /// <summary>
        /// Expected as the first item of every launch that a tap or the plugin command makes; the
        /// second item is then null.
        /// </summary>
        private const string MagicMoveUri = "magicmove://open";

        [Fact]
        public async Task GalleryMessagesKeepStateRaiseThePluginsEventsAndReply()
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                frontEnd.Resolve<MagicMoveUiManager>();
                var plugin = frontEnd.Resolve<IGalleryPlugin>();
                // Recorded before OpenMain, so no event raised once messages start to flow is
                // missed.
                var raised = Record(plugin);
                await frontEnd.OpenMain();
                try
                {
                    // These go out together, so their handlers may run in any order; that is why
                    // the events are compared sorted below.
                    await OneWay(
                        frontEnd,
                        Gallery("SetWorkingFolder", "WorkingFolder", @"C:\Photos"),
                        Gallery("StopWatchingFolder"),
                        Gallery("NotifyFilesUpdated", "NumOfFiles", 4),
                        Gallery("SetTransferStatus", "TotalFiles", 3, "FinishedFiles", 2, "FailedFiles", 1),
                        Gallery("SetBluetoothConnectionStatus", "IsBluetoothConnected", true),
                        Gallery("SetPeerStatus", "PeerStatus", (int)PeerConnectionStatus.CONNECTED),
                        Gallery("SetPeerOs", "IsIos", true),
                        Gallery("SetSupportedExtensions", "AppExtensions", new[] { ".exe" }, "FeatureExtensions", new[] { ".png" }),
                        Gallery("SetKeyAllowed", "IsAllowed", true),
                        Gallery("SetTapAllowed", "IsAllowed", true),
                        Gallery("OpenPreviewImage", "ImageId", "img7"),
                        Gallery("ClosePreviewImage"),
                        Gallery("UploadImage", "ImagePath", @"C:\a.jpg"),
                        Gallery("SetEOLStatus", "EOLStatus", (int)EOLStatus.EndOfLife));

                    // Fourteen messages give eleven events. SetBluetoothConnectionStatus,
                    // SetPeerStatus and SetPeerOs each give one Connection, and
                    // SetSupportedExtensions, SetKeyAllowed and SetTapAllowed give none that the
                    // recorder sees.
                    Assert.Equal(
                        new[] { @"Folder C:\Photos", "StopWatching", "Files 4", "Transfer 3/2/1", "Connection", "Connection", "Connection", "Preview img7", "ClosePreview", @"Upload C:\a.jpg", "EOL" }.OrderBy(s => s),
                        raised.OrderBy(s => s));
                    Assert.Equal(@"C:\Photos", plugin.GetWorkingFolder());
                    Assert.Equal(2, plugin.GetTransferStatus().FinishedFiles);
                    var status = plugin.GetConnectionStatus();
                    Assert.True(status.IsBluetoothConnected && status.IsIos);
                    Assert.Equal(PeerConnectionStatus.CONNECTED, status.PeerStatus);
                    Assert.Equal(new[] { ".exe" }, plugin.GetSupportedExtensions().AppExtensions);
                    Assert.Equal(new[] { ".png" }, plugin.GetSupportedExtensions().FeatureExtensions);
                    // SettingsService is static, so what these messages set outlives the test; the
                    // finally block puts it back.
                    Assert.True(SettingsService.IsKeyAllowed && SettingsService.IsTapAllowed);
                    Assert.Equal(EOLStatus.EndOfLife, SettingsService.EOLStatus);

                    // The window stays shut until OpenWindow arrives.
                    Assert.Equal(false, (await frontEnd.Call("MagicMove", "IsMagicMoveUiOpen"))["result"]);
                    await OneWay(frontEnd, Gallery("OpenWindow", "Origin", "gallery", "MinimizeMainWindow", false));
                    frontEnd.NextEvent("MagicMove", "MagicMoveUIOpen");
                    Assert.Equal(true, (await frontEnd.Call("MagicMove", "IsMagicMoveUiOpen"))["result"]);
                }
                finally
                {
                    ResetSettings();
                }
            }
        }

        [Fact]
        public async Task WindowActionsGoBackAsMagicMoveEventsAndAnalyticsWaitForTheReconnect()
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                frontEnd.Resolve<MagicMoveUiManager>();
                var plugin = frontEnd.Resolve<IGalleryPlugin>();
                await frontEnd.OpenMain();

                // Each plugin call reaches the front end as a MagicMove event, with its first
                // argument in param1.
                plugin.TransferFiles(new[] { @"C:\a.jpg" });
                Assert.Equal(new[] { @"C:\a.jpg" }, frontEnd.NextEvent("MagicMove", "TransferFiles")["param1"]);
                plugin.CancelAllTransfers();
                frontEnd.NextEvent("MagicMove", "CancelAllTransfers");
                plugin.RefreshWebRTC();
                frontEnd.NextEvent("MagicMove", "RefreshWebRTC");
                plugin.OpenUnison(UnisonTabs.Gallery);
                Assert.Equal((int)UnisonTabs.Gallery, frontEnd.NextEvent("MagicMove", "OpenUnison")["param1"]);
                // OpenUnison also launches the packaged app by its family name with the !App
                // suffix.
                Assert.Contains(PackagedFrontEnd.Launches, l => l.Item1 == PackagedFrontEnd.FamilyName + "!App");

                // Analytics sent while the main connection is down must reach the front end once
                // it opens again, with the dictionary arriving as a ValueSet in param2.
                frontEnd.Close(FrontEndPlayer.Main);
                await frontEnd.Resolve<IIpcConnectableDuplexPipe>().WaitForDisconnection().TimeoutAfterWait();
                plugin.SendAnalytics("Opened", new Dictionary<string, string> { { "source", "tap" } });
                await frontEnd.OpenMain();

                var analytics = frontEnd.NextEvent("MagicMove", "SendAnalytics");
                Assert.Equal("Opened", analytics["param1"]);
                Assert.Equal("tap", ((ValueSet)analytics["param2"])["source"]);
            }
        }

        [Fact]
        public async Task TapMessagesDriveTheTriggerAndATapOpensMagicMove()
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                frontEnd.Resolve<MagicTapProxy>();
                frontEnd.Resolve<MagicTapHandler>();
                var ui = frontEnd.Resolve<MagicMoveUiManager>();
                await frontEnd.OpenMain();
                // A tap acts only when allowed. This is set after OpenMain and reset in finally
                // because the setting is static.
                SettingsService.IsTapAllowed = true;
                try
                {
                    Assert.Equal(true, (await frontEnd.Call("MagicMoveTap", "StartListening"))["result"]);
                    Assert.Equal(true, frontEnd.NextEvent("MagicMoveTap", "StatusChanged")["value"]);
                    await OneWay(frontEnd, Message("MagicMoveTap", "SetDebugMode", "On", true));

                    // In the background a tap starts the front end by the MagicMove protocol.
                    Assert.Equal(true, (await SendTap(frontEnd))["result"]);
                    frontEnd.NextEvent("MagicMoveTap", "TapTriggered");
                    // Exactly one launch, by the MagicMove URI with no second item.
                    Assert.Equal(Tuple.Create(MagicMoveUri, (string)null), Assert.Single(PackagedFrontEnd.Launches));

                    // In the foreground it opens the window.
                    frontEnd.Resolve<FgBgModeProvider>().Mode = FgBgModeProvider.UiMode.Foreground;
                    await SendTap(frontEnd);
                    Assert.True(ui.IsMagicMoveUiOpen());
                    // Still one: in the foreground the tap opens the window without launching
                    // anything.
                    Assert.Single(PackagedFrontEnd.Launches);
                }
                finally
                {
                    ResetSettings();
                }
            }
        }

        [Fact]
        public async Task HotspotFunctionsReplyAndNoInternetBecomesAHotspotEvent()
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                frontEnd.Resolve<HotspotICPSProxy>();
                var icps = (IcpsApiClient)frontEnd.Resolve<IIcpsClient>();
                // Counts publishes on the NoInternet topic. It is zeroed after the true report, so
                // only what follows counts.
                int published = 0;
                frontEnd.Resolve<NotificationPubsub>().Subscribe(HotspotMgr.Topic.NoInternet, (topic, data) => published++);
                await frontEnd.OpenMain();

                Assert.Equal(true, (await frontEnd.Call("Hotspot", "StartMonitor"))["result"]);
                Assert.Equal(true, (await frontEnd.Call("Hotspot", "IsIcpsRunning"))["result"]);

                icps.ReportInternetAvailability(true);
                published = 0;
                icps.ReportInternetAvailability(false);
                frontEnd.NextEvent("Hotspot", "NoInternet");
                await OneWay(frontEnd, Message("Hotspot", "ReplayNotification"));
                frontEnd.NextEvent("Hotspot", "NoInternet");
                await OneWay(frontEnd, Message("Hotspot", "NotifyManualConnect"));
                await OneWay(frontEnd, Message("Hotspot", "ReplayNotification"));
                // Two in all across the false report, the first replay, the manual connect and the
                // replay after it; no event is awaited after the manual connect.
                Assert.Equal(2, published);

                Assert.Equal(true, (await frontEnd.Call("Hotspot", "StopMonitor"))["result"]);
            }
        }

        [Fact]
        public async Task WlanProfilesReplyWhetherTheProfileExistsAndConnectsAutomatically()
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                frontEnd.Resolve<WlanProfilesProxy>();
                await frontEnd.OpenMain();
                // SetProfile is static, so a fresh SSID keeps this profile apart from any other
                // test's.
                string ssid = "Home-" + Guid.NewGuid();
                WlanProfiles.WlanProfiles.SetProfile(ssid, false);

                var reply = await frontEnd.Call("WlanProfiles", "GetProfile", new ValueSet { { "Ssid", ssid } });

                Assert.Equal("Success", reply["result"]);
                Assert.Equal(true, reply["Exists"]);
                Assert.Equal(false, reply["AutoConnect"]);
            }
        }

        [Fact]
        public async Task InternetConnectivitySetsTheGalleryPluginsStatus()
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                frontEnd.Resolve<ConnectivityProxy>();
                var plugin = frontEnd.Resolve<IGalleryPlugin>();
                var raised = Record(plugin);
                await frontEnd.OpenMain();

                await OneWay(frontEnd, Message("Connectivity", "InternetConnectivity", "Connected", true));

                Assert.True(plugin.GetConnectionStatus().IsInternetConnected);
                Assert.Equal(new[] { "Connection" }, raised);
            }
        }

        [Fact]
        public async Task PluginCommandArgumentOpensMagicMoveWhenForegroundAndConnected()
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                var ui = frontEnd.Resolve<MagicMoveUiManager>();
                await frontEnd.OpenMain();
                var quits = new List<bool>();
                var cmdLine = frontEnd.Resolve<CmdLineHandler>();
                // Records any quit the command asks for; none is expected.
                cmdLine.OnQuitCommand = quits.Add;
                frontEnd.Resolve<FgBgModeProvider>().Mode = FgBgModeProvider.UiMode.Foreground;

                await cmdLine.Handle("magicmove:gesture");

                Assert.True(ui.IsMagicMoveUiOpen());
                frontEnd.NextEvent("MagicMove", "MagicMoveUIOpen");
                Assert.Empty(PackagedFrontEnd.Launches);
                Assert.Empty(quits);
            }
        }

        // Rules and error paths.

        [Fact]
        public async Task GalleryDropsMessagesWithMissingOrMistypedFieldsOrOfAnotherClass()
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                var ui = frontEnd.Resolve<MagicMoveUiManager>();
                var plugin = frontEnd.Resolve<IGalleryPlugin>();
                var raised = Record(plugin);
                await frontEnd.OpenMain();
                try
                {
                    // Removing the key leaves function absent rather than present with a null
                    // value.
                    var noFunction = Gallery(null, "WorkingFolder", @"C:\Photos");
                    noFunction.Remove("function");
                    // Each message lacks a field, gives one of the wrong type ("4" for a number, 1
                    // or "true" for a bool, a string for an enum) or names another class. None of
                    // them may change state or raise an event.
                    await OneWay(
                        frontEnd,
                        noFunction,
                        Gallery("Unknown", "WorkingFolder", @"C:\Photos"),
                        Message("MagicMoveX", "SetWorkingFolder", "WorkingFolder", @"C:\Photos"),
                        Gallery("SetWorkingFolder"),
                        Gallery("NotifyFilesUpdated", "NumOfFiles", "4"),
                        Gallery("SetTransferStatus", "TotalFiles", 3, "FinishedFiles", 2),
                        Gallery("SetBluetoothConnectionStatus", "IsBluetoothConnected", "true"),
                        Gallery("SetPeerStatus"),
                        Gallery("SetPeerOs"),
                        Gallery("SetSupportedExtensions", "AppExtensions", new[] { ".zip" }),
                        Gallery("SetTapAllowed", "IsAllowed", 1),
                        Gallery("OpenWindow", "Origin", "gallery"),
                        Gallery("OpenPreviewImage"),
                        Gallery("UploadImage"),
                        Gallery("SetEOLStatus", "EOLStatus", "EndOfLife"));

                    Assert.Empty(raised);
                    // These are the plugin's starting values, so any message that got through
                    // would show here; .heic is among the default feature extensions.
                    Assert.Equal(string.Empty, plugin.GetWorkingFolder());
                    Assert.Equal(0, plugin.GetTransferStatus().TotalFiles);
                    Assert.False(plugin.GetConnectionStatus().IsBluetoothConnected);
                    Assert.DoesNotContain(".zip", plugin.GetSupportedExtensions().AppExtensions);
                    Assert.Contains(".heic", plugin.GetSupportedExtensions().FeatureExtensions);
                    Assert.False(SettingsService.IsTapAllowed);
                    Assert.False(ui.IsMagicMoveUiOpen());
                }
                finally
                {
                    ResetSettings();
                }
            }
        }

        /// <summary>
        /// Every case lacks the function, names an unknown one, or gives a field of the wrong type:
        /// TapData or Connected as a string.
        /// </summary>
        [Theory]
        [InlineData("MagicMoveTap", null, null, null)]
        [InlineData("MagicMoveTap", "Unknown", null, null)]
        [InlineData("MagicMoveTap", "SendTapData", "TapData", "0102")]
        [InlineData("Hotspot", null, null, null)]
        [InlineData("Hotspot", "Unknown", null, null)]
        [InlineData("Connectivity", null, null, null)]
        [InlineData("Connectivity", "Unknown", "Connected", true)]
        [InlineData("Connectivity", "InternetConnectivity", "Connected", "true")]
        public async Task IncompleteOrUnknownMessagesGetNoReply(string className, string function, string key, object value)
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                frontEnd.Resolve<MagicTapProxy>();
                frontEnd.Resolve<HotspotICPSProxy>();
                frontEnd.Resolve<ConnectivityProxy>();
                var plugin = frontEnd.Resolve<IGalleryPlugin>();
                await frontEnd.OpenMain();
                var message = new ValueSet { { "class", className } };
                if (function != null)
                {
                    message["function"] = function;
                }

                if (key != null)
                {
                    message[key] = value;
                }

                Assert.True(await frontEnd.NoReplyTo(message));
                // The string "true" for Connected must not set the internet status.
                Assert.False(plugin.GetConnectionStatus().IsInternetConnected);
            }
        }

        [Fact]
        public async Task WlanProfilesAnswerAMessageWithoutFunctionOrSsid()
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                frontEnd.Resolve<WlanProfilesProxy>();
                await frontEnd.OpenMain();

                // Without a function, the reply is empty rather than absent. Without an Ssid,
                // GetProfile still succeeds and reports no profile.
                Assert.Empty(await frontEnd.Send(new ValueSet { { "class", "WlanProfiles" }, { "Ssid", "Home" } }));
                var reply = await frontEnd.Call("WlanProfiles", "GetProfile");
                Assert.Equal("Success", reply["result"]);
                Assert.Equal(false, reply["Exists"]);
            }
        }

        [Fact]
        public async Task HotspotDoesNotMonitorWithoutTheConnectivityService()
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                frontEnd.Resolve<HotspotICPSProxy>();
                ((IcpsApiClient)frontEnd.Resolve<IIcpsClient>()).ServiceRunning = false;
                await frontEnd.OpenMain();

                Assert.Equal(false, (await frontEnd.Call("Hotspot", "StartMonitor"))["result"]);
                Assert.Equal(false, (await frontEnd.Call("Hotspot", "IsIcpsRunning"))["result"]);
            }
        }

        [Fact]
        public async Task ABlockedTapReachesTheTriggerButActsOnNothing()
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                frontEnd.Resolve<MagicTapProxy>();
                frontEnd.Resolve<MagicTapHandler>();
                var ui = frontEnd.Resolve<MagicMoveUiManager>();
                await frontEnd.OpenMain();
                await frontEnd.Call("MagicMoveTap", "StartListening");
                await OneWay(frontEnd, Message("MagicMoveTap", "SetDebugMode", "On", true));

                // IsTapAllowed is left false, as ResetSettings leaves it. The tap is still
                // reported and triggered, but it neither launches the front end nor opens the
                // window.
                Assert.Equal(true, (await SendTap(frontEnd))["result"]);
                frontEnd.NextEvent("MagicMoveTap", "TapTriggered");
                Assert.Empty(PackagedFrontEnd.Launches);
                Assert.False(ui.IsMagicMoveUiOpen());
            }
        }

        [Fact]
        public async Task ADroppedPipeStopsTapListening()
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                frontEnd.Resolve<MagicTapProxy>();
                var stopped = new TaskCompletionSource<bool>();
                // The handler reads stopped when it runs, so the new source set below gets only
                // the later change; its result is true when listening went off.
                frontEnd.Resolve<IMagicMoveTrigger>().TapStatusChanged += on => stopped.TrySetResult(!on);
                await frontEnd.OpenMain();
                await frontEnd.Call("MagicMoveTap", "StartListening");
                frontEnd.NextEvent("MagicMoveTap", "StatusChanged");
                stopped = new TaskCompletionSource<bool>();
                await OneWay(frontEnd, Message("MagicMoveTap", "SetDebugMode", "On", true));

                frontEnd.Close(FrontEndPlayer.Main);
                Assert.True(await stopped.Task.TimeoutAfterWait());
                await frontEnd.OpenMain();

                // The reconnect does not restore listening, so a tap now fails.
                Assert.Equal(false, (await SendTap(frontEnd))["result"]);
            }
        }

        /// <summary>
        /// There is no OpenMain here, so the front end is not connected and the command launches it
        /// even in the foreground: once from Foreground, twice from FromForeground.
        /// </summary>
        [Theory]
        [InlineData(FgBgModeProvider.UiMode.Foreground, 1)]
        [InlineData(FgBgModeProvider.UiMode.FromForeground, 2)]
        public async Task PluginCommandStartsTheFrontEndUnlessForegroundAndConnected(FgBgModeProvider.UiMode mode, int launches)
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                var ui = frontEnd.Resolve<MagicMoveUiManager>();
                frontEnd.Resolve<FgBgModeProvider>().Mode = mode;

                await frontEnd.Resolve<CmdLineHandler>().Handle("magicmove:gesture");

                Assert.Equal(Enumerable.Repeat(Tuple.Create(MagicMoveUri, (string)null), launches), PackagedFrontEnd.Launches);
                Assert.False(ui.IsMagicMoveUiOpen());
            }
        }

        /// <summary>
        /// fields are key, value pairs. Keys must be strings, and an odd count throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static ValueSet Message(string className, string function, params object[] fields)
        {
            var message = new ValueSet { { "class", className }, { "function", function } };
            for (int i = 0; i < fields.Length; i += 2)
            {
                message[(string)fields[i]] = fields[i + 1];
            }

            return message;
        }

        private static ValueSet Gallery(string function, params object[] fields) => Message("MagicMove", function, fields);

        private static Task<ValueSet> SendTap(FrontEndPlayer frontEnd)
        {
            return frontEnd.Call("MagicMoveTap", "SendTapData", new ValueSet { { "TapData", new byte[] { 1, 2 } } });
        }

        /// <summary>Sends one-way messages together; each must get no reply.</summary>
        private static async Task OneWay(FrontEndPlayer frontEnd, params ValueSet[] messages)
        {
            // Sent at once, so the order in which the front end handles them is not fixed.
            var noReplies = await Task.WhenAll(messages.Select(m => frontEnd.NoReplyTo(m)));
            Assert.DoesNotContain(false, noReplies);
        }

        /// <summary>The gallery plugin's events, as they are raised.</summary>
        private static ConcurrentQueue<string> Record(IGalleryPlugin plugin)
        {
            // A concurrent queue, since messages sent together may raise events on several threads
            // at once.
            var raised = new ConcurrentQueue<string>();
            plugin.WorkingFolderChanged += (s, folder) => raised.Enqueue("Folder " + folder);
            plugin.StopWatchingFolder += (s, e) => raised.Enqueue("StopWatching");
            plugin.NotifyFilesUpdated += (s, count) => raised.Enqueue("Files " + count);
            plugin.TransferStatusChanged += (s, e) => raised.Enqueue($"Transfer {e.Status.TotalFiles}/{e.Status.FinishedFiles}/{e.Status.FailedFiles}");
            plugin.ConnectionStatusChanged += (s, e) => raised.Enqueue("Connection");
            plugin.OpenPreviewImage += (s, id) => raised.Enqueue("Preview " + id);
            plugin.ClosePreviewImage += (s, e) => raised.Enqueue("ClosePreview");
            plugin.UploadImage += (s, path) => raised.Enqueue("Upload " + path);
            plugin.EOLStatusChanged += (s, e) => raised.Enqueue("EOL");
            return raised;
        }

        /// <summary>
        /// The values the tests expect SettingsService to start with; tests that change them call
        /// this in finally.
        /// </summary>
        private static void ResetSettings()
        {
            SettingsService.IsKeyAllowed = false;
            SettingsService.IsTapAllowed = false;
            SettingsService.EOLStatus = EOLStatus.Supported;
        }
    }
}
