using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Brimerix;
using Brimerix.AppService;
using Brimerix.Swig.audio;
using Brimerix.Threading;
using Brimerix.Win32;
using Brimerix.WebPhoneClient;
using Brimerix.WebPhoneClient.Di;
using Brimerix.WebPhoneClient.Handsfree;
using Brimerix.WebPhoneClient.RegistryUtils;
using Brimerix.WebPhoneClient.SysEvents;
using Brimerix.WebPhoneClient.Utils;
using Brimerix.WebPhoneClient.Win32SystemInformation;
using FrontEnd;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using WinHF;
using Windows.Foundation.Collections;
using Xunit;
using ES = Brimerix.Win32.ThreadExecutionState.EXECUTION_STATE;
using SmBios = Brimerix.WebPhoneClient.Win32SystemInformation.SmBiosHwInfoSubProvider;

namespace WebPhoneClient.Tests
{
    public class SystemTests
    {
        /// <summary>
        /// The launch the restarter is expected to record: the family's App entry, with null as the
        /// second item.
        /// </summary>
        private static readonly Tuple<string, string> Relaunch = Tuple.Create(PackagedFrontEnd.FamilyName + "!App", (string)null);

        [Fact]
        public async Task FeatureMonitorRepliesOkAndTheFrontEndIsRelaunched()
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                SubscribeRestartAsAppDoes(frontEnd);
                await frontEnd.OpenMain();

                var reply = await frontEnd.Call("FeatureMonitor", "OnRegistryChangedInternal");

                Assert.Equal((int)COMMON_RET.RET_OK, reply["Result"]);
                // The relaunch comes after the reply and after the 300 ms wait set in
                // SubscribeRestartAsAppDoes, so it is polled for rather than checked once.
                Assert.True(await Until(() => PackagedFrontEnd.Launches.Contains(Relaunch)));
            }
        }

        [Fact]
        public async Task RestarterRepliesRestartInvokedAndRelaunches()
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                frontEnd.Resolve<UwpProcessRestarter>();
                await frontEnd.OpenMain();

                // The result is a string here, while FeatureMonitor answers with an int under
                // "Result"; each handler keeps its own reply keys.
                Assert.Equal("RestartInvoked", (await frontEnd.Call("UwpProcessRestarter", "RestartUwpProcess"))["result"]);
                Assert.True(await Until(() => PackagedFrontEnd.Launches.Contains(Relaunch)));
                // Only the exact function name "RestartUwpProcess" is served; a near name gets
                // "UnknownFunc".
                Assert.Equal("UnknownFunc", (await frontEnd.Call("UwpProcessRestarter", "Restart"))["result"]);
            }
        }

        [Fact]
        public async Task KillProcessKillsOnlyAPackagedProcessOfOurFamily()
        {
            using (var frontEnd = new FrontEndPlayer())
            using (var child = Process.Start("sleep", "30"))
            {
                frontEnd.Resolve<IpcUtilsHandler>();
                await frontEnd.OpenLifeCycle();
                Func<Task<object>> kill = async () =>
                    (await frontEnd.Call("IpcUtils", "KillProcess", Pid(child.Id), FrontEndPlayer.LifeCycle))["Result"];
                try
                {
                    // The pid is not yet in PackagedProcesses, so it is not killed.
                    Assert.Equal(false, await kill());
                    // A packaged process of another family is refused just like an unpackaged one,
                    // and the child must still be running afterwards.
                    PackagedFrontEnd.PackagedProcesses[child.Id] = "Other.Family_1";
                    Assert.Equal(false, await kill());
                    Assert.False(child.HasExited);

                    PackagedFrontEnd.PackagedProcesses[child.Id] = PackagedFrontEnd.FamilyName;
                    Assert.Equal(true, await kill());
                    Assert.True(child.WaitForExit(5000));
                }
                finally
                {
                    // Removes the pid from the static map so later tests never see it, and kills
                    // the child if the refusals left it running.
                    Release(child);
                }
            }
        }

        [Fact]
        public async Task BackgroundTaskStartsThenStopsWithDieAndItsPidKilled()
        {
            using (var frontEnd = new FrontEndPlayer())
            using (var child = Process.Start("sleep", "30"))
            {
                var controller = frontEnd.Resolve<BackgroundTaskLifecycleController>();
                await frontEnd.OpenMain();
                frontEnd.Answer = AnswerDie;
                PackagedFrontEnd.PackagedProcesses[child.Id] = PackagedFrontEnd.FamilyName;
                try
                {
                    // setPid gets no reply; the pid it carries is the one Stop kills later.
                    Assert.True(await frontEnd.NoReplyTo(Msg("BackgroundLifeCycle", "setPid", Pid(child.Id))));

                    await controller.Start().TimeoutAfterWait();
                    Assert.True(frontEnd.IsOpen(FrontEndPlayer.StartTrigger));

                    await controller.Stop().TimeoutAfterWait();
                    // Consumes the die message Stop sent, so it is not left for a later
                    // expectation.
                    frontEnd.Next(IsDie);
                    Assert.True(child.WaitForExit(5000));
                    // The start-trigger connection closes after Stop returns, so this is polled.
                    Assert.True(await Until(() => !frontEnd.IsOpen(FrontEndPlayer.StartTrigger)));
                }
                finally
                {
                    Release(child);
                }
            }
        }

        [Fact]
        public async Task StopReleasesAStartStillWaiting()
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                var controller = frontEnd.Resolve<BackgroundTaskLifecycleController>();
                await frontEnd.OpenMain();
                frontEnd.Answer = AnswerDie;
                // An earlier start-trigger connection is still open, so Start waits for it to close.
                await frontEnd.Resolve<AppServiceCreator>(ObjectNames.StartBgTaskAppServiceCreator)
                    .CreateAppService(FrontEndPlayer.StartTrigger, PackagedFrontEnd.FamilyName);
                var start = controller.Start();
                // Gives Start time to finish if it were not blocked; it must still be pending
                // after the delay.
                await Task.Delay(300);
                Assert.False(start.IsCompleted);

                await controller.Stop().TimeoutAfterWait();
                // TimeoutAfterWait fails the test if Stop left the pending Start stuck.
                await start.TimeoutAfterWait();
            }
        }

        [Fact]
        public async Task SleepRequestsSetTheMainThreadsExecutionState()
        {
            // Execution state belongs to a thread, so the main thread is a dispatcher whose state
            // can be read on that same thread.
            var mainThread = new DedicatedDispatcher("main");
            MainThreadDispatcher.Dispatcher = mainThread;
            try
            {
                using (var frontEnd = new FrontEndPlayer())
                {
                    frontEnd.Resolve<SystemSleepMessageHandler>();
                    await frontEnd.OpenMain();
                    // Without ES_CONTINUOUS the call reads the thread's state and leaves it.
                    Func<Task<ES?>> mainState = async () =>
                    {
                        ES? state = null;
                        await mainThread.InvokeAsync(() => state = ThreadExecutionState.SetThreadExecutionState(ES.ES_SYSTEM_REQUIRED));
                        return state;
                    };

                    Assert.Equal("SleepBlocked", (await frontEnd.Call("SystemSleepController", "PreventSleep"))["result"]);
                    // SetThreadExecutionState returns the previous state, which here is what
                    // PreventSleep left on the main thread.
                    Assert.Equal(ES.ES_CONTINUOUS | ES.ES_SYSTEM_REQUIRED, await mainState());
                    Assert.Equal("SleepAllowed", (await frontEnd.Call("SystemSleepController", "AllowSleep"))["result"]);
                    // AllowSleep keeps ES_CONTINUOUS and only drops the system-required flag.
                    Assert.Equal(ES.ES_CONTINUOUS, await mainState());
                }
            }
            finally
            {
                // The static dispatcher is cleared before quitting, so no other test reaches a
                // stopped thread.
                MainThreadDispatcher.Dispatcher = null;
                await mainThread.QuitSafely();
            }
        }

        [Fact]
        public async Task RegistryReaderRepliesWithTheKeyTreeOrNotFound()
        {
            const string path = @"Software\BrimerixWebPhoneTests";
            // A real key under HKCU, removed in the finally below even when an assert fails.
            using (var key = Registry.CurrentUser.CreateSubKey(path))
            using (var sub = key.CreateSubKey("sub"))
            {
                key.SetValue("Name", "Phone");
                key.SetValue("Count", 3);
                sub.SetValue("Inner", "x");
                sub.SetValue("Lines", new[] { "a", "b" });
                sub.SetValue("Bytes", new byte[] { 1, 2 });
            }
            try
            {
                using (var frontEnd = new FrontEndPlayer())
                {
                    frontEnd.Resolve<RegistryReaderProxy>();
                    await frontEnd.OpenMain();
                    Func<string, Task<ValueSet>> read = keyPath => frontEnd.Call("RegistryReader", "GetDataFromRegistry",
                        new ValueSet { { "param1", "CurrentUser" }, { "param2", keyPath } });

                    var reply = await read(path);
                    Assert.Equal("Success", reply["result"]);
                    // All values come back as JSON strings or arrays: the DWORD 3 as '3', the
                    // multi-string as an array, and the bytes {1, 2} as base64 'AQI='. A subkey
                    // becomes a nested object.
                    Assert.True(JToken.DeepEquals(JObject.Parse("{ Name: 'Phone', Count: '3', sub: { Inner: 'x', Lines: ['a', 'b'], Bytes: 'AQI=' } }"),
                        JObject.Parse((string)reply["param1"])));
                    // A missing key is a "NotFound" reply, not an error.
                    Assert.Equal("NotFound", (await read(path + @"\Missing"))["result"]);
                }
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(path);
            }
        }

        [Fact]
        public async Task AudioStateIsSentOnRefreshAndOnTheCoresSignals()
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                var sender = frontEnd.Resolve<AudioStateSender>();
                var devices = frontEnd.Resolve<AudioDevicesState>();
                await frontEnd.OpenMain();
                sender.Start(); // as ServiceController does when the pipe connects
                try
                {
                    // A refresh gets no reply; the current state comes back as two events instead.
                    Assert.True(await frontEnd.NoReplyTo(new ValueSet { { "class", "AudioState" }, { "command", "refresh" } }));
                    // Before any signal the state is not plugged and Disconnected.
                    Assert.Equal(false, frontEnd.NextEvent("AudioState", "BtHeadsetPlugged")["value"]);
                    Assert.Equal((int)AudioState.Disconnected, frontEnd.NextEvent("AudioState", "AudioDevices")["value"]);

                    devices.setBtHeadsetPluggedIn(true);
                    Assert.Equal(true, frontEnd.NextEvent("AudioState", "BtHeadsetPlugged")["value"]);
                    devices.setAudioState(AudioState.Streaming);
                    Assert.Equal((int)AudioState.Streaming, frontEnd.NextEvent("AudioState", "AudioDevices")["value"]);
                }
                finally
                {
                    sender.Stop();
                }
            }
        }

        [Fact]
        public async Task SystemEventsGoToBothPipesSleepStopsTheBackgroundTaskAndIsReplayedOnReconnect()
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                var bgTask = frontEnd.Resolve<BackgroundTaskLifecycleController>();
                var events = frontEnd.Resolve<SystemEventSender>();
                frontEnd.Resolve<BackgroundTaskOrchestrator>().Start(); // as App does in the background mode
                await frontEnd.OpenMain();
                await frontEnd.OpenLifeCycle();
                // The front end answers "die" slowly, so a Sleep sent before the stop ended is seen.
                var dieAnswered = false;
                frontEnd.Answer = (service, message) =>
                {
                    Thread.Sleep(IsDie(message) ? 300 : 0);
                    dieAnswered |= IsDie(message);
                    return AnswerDie(service, message);
                };
                await bgTask.Start().TimeoutAfterWait();

                // Suspend must both reach the front end and stop the background task.
                PowerModeChanged(events, PowerModes.Suspend);
                frontEnd.NextEvent("SystemEvent", "Sleep");
                // The main pipe's Sleep arrives only after the slow die reply, so the task is
                // stopped before Sleep goes out.
                Assert.True(dieAnswered);
                frontEnd.NextEvent("SystemEvent", "Sleep", FrontEndPlayer.LifeCycle);
                Assert.True(await Until(() => !frontEnd.IsOpen(FrontEndPlayer.StartTrigger)));

                // The lifecycle pipe drops and reconnects: the last Sleep is replayed on it alone.
                frontEnd.Close(FrontEndPlayer.LifeCycle);
                // Waits until the host has seen the disconnect, so the reopen below is a new
                // connection.
                await frontEnd.Resolve<IAppServicePipe>(ObjectNames.LifeCycleAppService).WaitForDisconnection().TimeoutAfterWait();
                await frontEnd.OpenLifeCycle();
                // Only the lifecycle pipe gets the replay; the main pipe got no new Sleep.
                frontEnd.NextEvent("SystemEvent", "Sleep", FrontEndPlayer.LifeCycle);

                PowerModeChanged(events, PowerModes.Resume);
                frontEnd.NextEvent("SystemEvent", "Wakeup");
                // Resume reopens the start trigger, so the background task runs again.
                Assert.True(await Until(() => frontEnd.IsOpen(FrontEndPlayer.StartTrigger)));
            }
        }

        [Fact]
        public async Task SystemInformationIsNullWithoutTheFirmwareTable()
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                frontEnd.Resolve<Win32SystemInformationIpcHandler>();
                await frontEnd.OpenMain();

                var reply = await frontEnd.Call("Win32HwInfoProvider", "GetSystemInformation");

                // The reply still carries the "result" key, with null as its value.
                Assert.True(reply.ContainsKey("result"));
                Assert.Null(reply["result"]);
            }
        }

        [Fact]
        public void SmBiosTablesGiveTheSystemAndItsCentralProcessors()
        {
            var tables = new MemoryStream();
            // Type 1: vendor, model, version, serial, UUID, wake-up type, SKU, family.
            Table(tables, 1, new byte[] { 1, 2, 3, 4 }.Concat(new byte[16]).Concat(new byte[] { 6, 5, 6 }),
                "Vendor", "Model", "1.0", "SN", "SKU1", "Family");
            Table(tables, 4, Processor(3), "U3E1", "GenuineIntel", "Core i7");
            // This processor type differs from the one above, and GetCPUInfos must leave it out.
            Table(tables, 4, Processor(6), "GPU", "Graphics", "Video");
            var vPro = new byte[60];
            BitConverter.GetBytes(0x6f725076u).CopyTo(vPro, 52); // "vPro"
            Table(tables, 131, vPro);
            // Type 127 ends the structure list, as SMBIOS defines it.
            Table(tables, 127, new byte[0]);
            var firmware = new MemoryStream();
            // Four header bytes, then the 32-bit length of the tables, laid out as RawSMBIOSData
            // expects.
            firmware.Write(new byte[] { 0, 3, 2, 0 }, 0, 4);
            // The length is taken before the tables are copied in, so it counts only the tables.
            firmware.Write(BitConverter.GetBytes((int)tables.Length), 0, 4);
            tables.WriteTo(firmware);
            const BindingFlags statics = BindingFlags.NonPublic | BindingFlags.Static;
            var loaded = typeof(SmBios).GetField("SmBiosTablesAreLoaded", statics);
            try
            {
                // Windows' GetSystemFirmwareTable is not here: the parser gets the table directly.
                SmBios.rawSmBiosTables = new SmBios.RawSMBIOSData(firmware.ToArray()).SMBIOSTableData;
                // The parse is private and is invoked directly; it returns true when the tables
                // were read.
                Assert.Equal(true, typeof(SmBios).GetMethod("ParseSmBiosTables", statics).Invoke(null, null));
                // The loaded flag is set by hand because the parse was called directly. The
                // finally resets it so other tests start unloaded.
                loaded.SetValue(null, true);

                var system = SmBios.GetSystemInfo();
                Assert.Equal(new object[] { "Vendor", "Model", "SKU1", true },
                    new object[] { system.Vendor, system.Model, system.SKU, system.IsVPro });
                // Only one CPU is expected, because the processor entry of the other type is not
                // counted.
                var cpu = Assert.Single(SmBios.GetCPUInfos());
                Assert.Equal(new object[] { "GenuineIntel", "Core i7", "INTEL_CORE_I7_PROCESSOR", 6u, 0x9Eu, 4u },
                    new object[] { cpu.Vendor, cpu.Version, cpu.Generation, cpu.X86CpuidFamilyId, cpu.X86CpuidModelId, cpu.CoreCount });
            }
            finally
            {
                loaded.SetValue(null, false);
                SmBios.rawSmBiosTables = null;
            }
        }

        [Fact]
        public async Task NewCallArgsReachTheCallManagerUpToTheWindow()
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                var manager = frontEnd.Resolve<CallUiManager>();
                frontEnd.Resolve<CallInfoProxy>();
                await frontEnd.OpenMain();
                var instanceId = Guid.NewGuid();
                const string args = "{ CallId: 'c1', Direction: 1, DisplayName: 'Ann', IsHoldSupported: true, PhoneNumber: '555 0100', " +
                    "StartTime: '2024-05-01T10:00:00+02:00', Status: 'Talking', PhotoPath: '', AudioDevice: 1, IsMuted: false }";

                var reply = await frontEnd.Call("HandsfreeUi", "NewCall", new ValueSet { { "args", args }, { "instanceId", instanceId.ToString() } });

                // The call window is WPF's and is not made here; the call is kept before it, and the
                // reply tells that the window failed.
                Assert.Equal(false, reply["result"]);
                // Calls are keyed by instance id, a slash and the CallId.
                var call = manager._calls[instanceId + "/c1"];
                Assert.Equal(new object[] { PhoneCallDirection.Incoming, "Ann", true, "555 0100", PhoneCallStatus.Talking, PhoneCallAudioDevice.LocalDevice },
                    new object[] { call.Direction, call.DisplayName, call.IsHoldSupported, call.PhoneNumber, call.Status, call.AudioDevice });
                // The +02:00 start time is kept as the same instant: 10:00+02:00 is 08:00 UTC.
                Assert.Equal(new DateTimeOffset(2024, 5, 1, 8, 0, 0, TimeSpan.Zero), call.StartTime);
            }
        }

        [Fact]
        public async Task MessagesTheHandlersCannotServeGetNoReplyAndDoNothing()
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                SubscribeRestartAsAppDoes(frontEnd);
                frontEnd.Resolve<UwpProcessRestarter>();
                frontEnd.Resolve<SystemSleepMessageHandler>();
                frontEnd.Resolve<Win32SystemInformationIpcHandler>();
                frontEnd.Resolve<RegistryReaderProxy>();
                frontEnd.Resolve<IpcUtilsHandler>();
                await frontEnd.OpenMain();
                await frontEnd.OpenLifeCycle();

                // Each message is one the handler cannot serve: no function, a non-string
                // function, an unknown name, an unknown root, another class, or a pid that is a
                // string. Every one of them must go unanswered.
                var silent = await Task.WhenAll(
                    frontEnd.NoReplyTo(Msg("FeatureMonitor", null)),
                    frontEnd.NoReplyTo(Msg("FeatureMonitor", 7)),
                    frontEnd.NoReplyTo(Msg("FeatureMonitor", "OnRegistryChanged")),
                    frontEnd.NoReplyTo(Msg("UwpProcessRestarter", null)),
                    frontEnd.NoReplyTo(Msg("SystemSleepController", null)),
                    frontEnd.NoReplyTo(Msg("Win32HwInfoProvider", "GetSystemInfo")),
                    frontEnd.NoReplyTo(Msg("RegistryReader", "GetDataFromRegistry",
                        new ValueSet { { "param1", "NoSuchRoot" }, { "param2", "Software" } })),
                    frontEnd.NoReplyTo(Msg("OtherClass", "RestartUwpProcess")),
                    frontEnd.NoReplyTo(Msg("IpcUtils", "KillProcess", new ValueSet { { "param1", new ValueSet { { "value", "1" } } } }),
                        FrontEndPlayer.LifeCycle));

                Assert.All(silent, Assert.True);
                // None of the FeatureMonitor messages may trigger a relaunch.
                Assert.Empty(PackagedFrontEnd.Launches);
            }
        }

        [Fact]
        public async Task BadInputGetsTheHandlersReply()
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                frontEnd.Resolve<RegistryReaderProxy>();
                frontEnd.Resolve<SystemSleepMessageHandler>();
                frontEnd.Resolve<CallInfoProxy>();
                await frontEnd.OpenMain();
                Func<ValueSet, Task<object>> result = async message => (await frontEnd.Send(message))["result"];

                Assert.Equal("InvalidInput", await result(Msg("RegistryReader", null)));
                Assert.Equal("InvalidInput", await result(Msg("RegistryReader", "GetDataFromRegistry", new ValueSet { { "param1", "CurrentUser" } })));
                Assert.Equal("InvalidInput", await result(Msg("RegistryReader", "SetDataInRegistry")));
                Assert.Equal("UnknownFunction", await result(Msg("SystemSleepController", "Hibernate")));
                // Missing instanceId, a non-GUID instanceId and an unknown function all reply
                // false rather than going unanswered.
                Assert.Equal(false, await result(Msg("HandsfreeUi", "NewCall", new ValueSet { { "args", "{}" } })));
                Assert.Equal(false, await result(Msg("HandsfreeUi", "NewCall", new ValueSet { { "args", "{}" }, { "instanceId", "not-a-guid" } })));
                Assert.Equal(false, await result(Msg("HandsfreeUi", "Dial", new ValueSet { { "args", "{}" }, { "instanceId", Guid.NewGuid().ToString() } })));
            }
        }

        /// <summary>As App subscribes it, with a short wait for the running front end to close.</summary>
        private static void SubscribeRestartAsAppDoes(FrontEndPlayer frontEnd)
        {
            frontEnd.Resolve<FeatureMonitorIpcHandler>().OnWaitForUwpToCloseThenLaunch +=
                () => frontEnd.Resolve<UwpProcessRestarter>().RestartUwpProcess(TimeSpan.FromMilliseconds(300));
        }

        private static ValueSet Msg(string className, object function, ValueSet message = null)
        {
            message = message ?? new ValueSet();
            message["class"] = className;
            if (function != null)
            {
                message["function"] = function;
            }
            return message;
        }

        private static ValueSet Pid(int pid) => new ValueSet { { "param1", new ValueSet { { "value", pid } } } };

        /// <summary>
        /// A message without a function is never die; the key is checked before it is read.
        /// </summary>
        private static bool IsDie(ValueSet message) => Equals(message["class"], "BackgroundLifeCycle") &&
            message.ContainsKey("function") && Equals(message["function"], "die");

        /// <summary>
        /// Null leaves every other message unanswered.
        /// </summary>
        private static ValueSet AnswerDie(string service, ValueSet message) => IsDie(message) ? new ValueSet() : null;

        private static void Release(Process child)
        {
            PackagedFrontEnd.PackagedProcesses.TryRemove(child.Id, out _);
            if (!child.HasExited)
            {
                child.Kill();
            }
        }

        private static async Task<bool> Until(Func<bool> condition)
        {
            // The waited time counts only the 20 ms delays, not the time the condition takes.
            for (var waited = TimeSpan.Zero; !condition(); waited += TimeSpan.FromMilliseconds(20))
            {
                if (waited > FrontEndPlayer.Wait)
                {
                    // False once FrontEndPlayer.Wait is passed, so the caller's Assert.True
                    // reports the timeout.
                    return false;
                }
                await Task.Delay(20);
            }
            return true;
        }

        /// <summary>Windows' power-mode change, as the system event sink's handler receives it.</summary>
        private static void PowerModeChanged(SystemEventSender sender, PowerModes mode)
        {
            const BindingFlags members = BindingFlags.NonPublic | BindingFlags.Instance;
            // The field and method are found by name, so renaming either breaks this at run time.
            var sink = typeof(SystemEventSender).GetField("_messageSink", members).GetValue(sender);
            typeof(WinMessageSink).GetMethod("SystemEvents_PowerModeChanged", members)
                .Invoke(sink, new object[] { null, new PowerModeChangedEventArgs(mode) });
        }

        /// <summary>Type 4: socket, type, family (Core i7), maker, id (CPUID 0x906EA), version, ..., 4 cores.</summary>
        private static byte[] Processor(byte type) => new byte[] { 1, type, 0xC6, 2 }
            .Concat(BitConverter.GetBytes(0x000906EAUL)).Concat(new byte[] { 3 }).Concat(new byte[18]).Concat(new byte[] { 4 }).ToArray();

        private static void Table(MemoryStream stream, byte type, System.Collections.Generic.IEnumerable<byte> data, params string[] strings)
        {
            var body = data.ToArray();
            stream.WriteByte(type);
            // The length byte counts the 4-byte header (type, length, handle) plus the body, but
            // not the strings.
            stream.WriteByte((byte)(body.Length + 4));
            stream.Write(new byte[] { 0, 0 }, 0, 2);
            stream.Write(body, 0, body.Length);
            foreach (var text in strings)
            {
                var bytes = System.Text.Encoding.UTF8.GetBytes(text + "\0");
                stream.Write(bytes, 0, bytes.Length);
            }
            // Each string ends in its own zero and the set ends with one more; a structure with no
            // strings still ends in two zeros.
            stream.Write(new byte[] { 0, 0 }, 0, strings.Length == 0 ? 2 : 1);
        }
    }
}
