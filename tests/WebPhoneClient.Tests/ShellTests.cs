using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Brimerix.Ipc;
using Brimerix.LocalSettings;
using Brimerix.Patterns;
using Brimerix.Swig.common;
using Brimerix.WebPhoneClient;
using Brimerix.WebPhoneClient.CommandLine;
using Brimerix.WebPhoneClient.Di;
using Brimerix.WebPhoneClient.Log;
using Brimerix.WebPhoneClient.UI;
using FrontEnd;
using Windows.Foundation.Collections;
using Xunit;

namespace WebPhoneClient.Tests
{
    public class ShellTests
    {
        /// <summary>
        /// The settings are a process-wide singleton, so a test that changes them sets them back.
        /// </summary>
        private static ILocalSettings Settings => Singleton<LocalSettings>.Instance;

        [Fact]
        public async Task ThemeIsStoredAndAnnounced()
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                frontEnd.Resolve<AppThemeController>();
                await frontEnd.OpenMain();
                int changes = 0;
                Action onChange = () => changes++;
                // ThemeChanged is static, so the handler is removed in the finally block;
                // otherwise it would count changes made by later tests.
                ThemeChanger.ThemeChanged += onChange;
                try
                {
                    var reply = await frontEnd.Call("ThemeControl", "SetTheme", new ValueSet { { "param1", "Dark" } });

                    Assert.Equal("Success", reply["result"]);
                    Assert.Equal("Dark", Settings.Get("Theme", ""));
                    Assert.Equal(1, changes);
                    Assert.True(ThemeChanger.IsDarkMode);

                    // Any other theme follows the system's, which is light here.
                    await frontEnd.Call("ThemeControl", "SetTheme", new ValueSet { { "param1", "System" } });
                    Assert.False(ThemeChanger.IsDarkMode);
                }
                finally
                {
                    ThemeChanger.ThemeChanged -= onChange;
                }
            }
        }

        [Fact]
        public async Task ThemeRepliesInvalidInputToWhatItCannotUse()
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                frontEnd.Resolve<AppThemeController>();
                await frontEnd.OpenMain();

                // SetTheme without param1, an unknown function and a missing function all get
                // InvalidInput, while a message for another class gets no reply at all.
                Assert.Equal("InvalidInput", (await frontEnd.Call("ThemeControl", "SetTheme"))["result"]);
                Assert.Equal("InvalidInput", (await frontEnd.Call("ThemeControl", "GetTheme"))["result"]);
                Assert.Equal("InvalidInput", (await frontEnd.Send(new ValueSet { { "class", "ThemeControl" } }))["result"]);
                Assert.True(await frontEnd.NoReplyTo(new ValueSet { { "class", "OtherClass" }, { "function", "SetTheme" }, { "param1", "Dark" } }));
            }
        }

        [Fact]
        public async Task LogLevelAndPrivateFlagAreChangedAndStored()
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                frontEnd.Resolve<LogLevelUpdater>();
                await frontEnd.OpenMain();
                try
                {
                    // A log message carries no function and is not answered. LogLevel 1 is
                    // expected to map to debug.
                    Assert.True(await frontEnd.NoReplyTo(new ValueSet { { "class", "log" }, { "LogLevel", 1 }, { "Private", true } }));

                    Assert.Equal(level_enum_spdlog.debug, Common.log_level);
                    Assert.True(Common.log_enable_private);
                    Assert.Equal(1, Settings.Get("LogLevel", -1));
                    Assert.True(Settings.Get("PrivateLogs", false));

                    // Without both values nothing changes.
                    await frontEnd.NoReplyTo(new ValueSet { { "class", "log" }, { "LogLevel", 4 } });
                    Assert.Equal(level_enum_spdlog.debug, Common.log_level);
                }
                finally
                {
                    // Common's fields and the settings are process-wide, so they are reset even if
                    // an assertion failed.
                    Common.log_level = level_enum_spdlog.info;
                    Common.log_enable_private = false;
                    Settings.Set("LogLevel", -1);
                    Settings.Set("PrivateLogs", false);
                }
            }
        }

        [Theory]
        [InlineData("/startup", FgBgModeProvider.UiMode.Background)]
        [InlineData("/normal", FgBgModeProvider.UiMode.Foreground)]
        public async Task ModeArgumentsSetTheMode(string argument, FgBgModeProvider.UiMode mode)
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                var quits = new List<bool>();
                var handler = frontEnd.Resolve<CmdLineHandler>();
                handler.OnQuitCommand = quits.Add;

                await handler.Handle(argument);

                Assert.Equal(mode, frontEnd.Resolve<FgBgModeProvider>().Mode);
                Assert.Empty(quits);
            }
        }

        [Theory]
        [InlineData("/quit", null)]
        [InlineData("/preinstall", "/preinstall")]
        [InlineData("/unknown", null)]
        public async Task QuitArgumentsQuit(string argument, string launchedWith)
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                var quits = new List<bool>();
                var handler = frontEnd.Resolve<CmdLineHandler>();
                handler.OnQuitCommand = quits.Add;

                await handler.Handle(argument);

                // Every case quits exactly once, with true. Only /preinstall also launches the
                // packaged front end's App, passing the same argument; an unknown argument quits
                // without launching anything.
                Assert.Equal(new[] { true }, quits);
                var launches = PackagedFrontEnd.Launches.ToArray();
                if (launchedWith == null)
                {
                    Assert.Empty(launches);
                }
                else
                {
                    Assert.Equal(Tuple.Create(PackagedFrontEnd.FamilyName + "!App", launchedWith), Assert.Single(launches));
                }
            }
        }

        [Fact]
        public void EveryRegisteredComponentResolvesButTheTrayIcon()
        {
            using (new FrontEndPlayer())
            {
                var container = ClassContainer.Instance();
                var failed = new List<string>();
                // Handlers assignable to object are every handler in the container. Each service
                // is resolved on its own, so one component can fail more than once.
                foreach (var handler in container.Kernel.GetAssignableHandlers(typeof(object)))
                {
                    foreach (var service in handler.ComponentModel.Services)
                    {
                        try
                        {
                            container.Resolve(handler.ComponentModel.Name, service);
                        }
                        catch (Exception)
                        {
                            failed.Add(service.Name);
                        }
                    }
                }

                // The tray icon loads its icons through WPF, which Mono does not have.
                Assert.Equal(new[] { "ITrayIconMediator", "TrayIconManager" }, failed.OrderBy(name => name));
            }
        }

        [Fact]
        public async Task MainPipeDropsAndReconnects()
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                frontEnd.Resolve<AppThemeController>();
                var pipe = frontEnd.Resolve<IIpcConnectableDuplexPipe>();
                var states = new List<bool>();
                // Subscribed before OpenMain, so the first connection is recorded as well.
                pipe.ConnectionStateChanged += states.Add;
                await frontEnd.OpenMain();

                frontEnd.Close(FrontEndPlayer.Main);
                await pipe.WaitForDisconnection().TimeoutAfterWait();
                Assert.False(pipe.IsConnected);
                // Sending while disconnected throws instead of being queued.
                await Assert.ThrowsAsync<InvalidOperationException>(() => pipe.SendMessage(new ValueSet()));

                await frontEnd.OpenMain();
                // Connected, dropped, then connected again on the second OpenMain.
                Assert.Equal(new[] { true, false, true }, states);
                Assert.Equal("Success", (await frontEnd.Call("ThemeControl", "SetTheme", new ValueSet { { "param1", "Light" } }))["result"]);
            }
        }

        [Fact]
        public async Task LifeCycleLossInTheForegroundCarriesTheModeOver()
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                var modes = frontEnd.Resolve<FgBgModeProvider>();
                var controller = frontEnd.Resolve<LifeCycleAppServiceController>();
                // Set before the life-cycle pipe opens; losing that pipe is expected to turn
                // Foreground into FromForeground.
                modes.Mode = FgBgModeProvider.UiMode.Foreground;
                await frontEnd.OpenLifeCycle();
                Assert.True(frontEnd.IsOpen(FrontEndPlayer.LifeCycle));

                frontEnd.Close(FrontEndPlayer.LifeCycle);
                await controller.WaitForClose(FrontEndPlayer.Wait);

                Assert.Equal(FgBgModeProvider.UiMode.FromForeground, modes.Mode);
            }
        }

        [Fact]
        public async Task TerminatingTheFrontEndAsksItToQuitOverTheLifeCycleService()
        {
            using (var frontEnd = new FrontEndPlayer())
            {
                var terminator = frontEnd.Resolve<UwpTerminator>();
                await frontEnd.OpenLifeCycle();
                // Replies to every message, and closes the life-cycle pipe 100 ms after a quit
                // command, after the reply has gone out, as a front end that exits would.
                frontEnd.Answer = (service, message) =>
                {
                    if (Equals(message["class"], "LifeCycle") && Equals(message["command"], "quit"))
                    {
                        Task.Delay(100).ContinueWith(_ => frontEnd.Close(service));
                    }
                    return new ValueSet();
                };

                await terminator.TerminateUwp().TimeoutAfterWait();

                // Checks that a quit command did arrive on the life-cycle pipe.
                frontEnd.Next(m => Equals(m["command"], "quit"), FrontEndPlayer.LifeCycle);
                // Terminating must not launch the front end again.
                Assert.Empty(PackagedFrontEnd.Launches);
            }
        }
    }
}
