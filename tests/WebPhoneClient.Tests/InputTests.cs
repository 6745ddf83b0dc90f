using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Brimerix.InputWrapper;
using Brimerix.Swig.bluetooth;
using Brimerix.WebPhoneClient.Input;
using Brimerix.Win32;
using Brimerix.Win32.Hooks;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Linearstar.Windows.RawInput;
using Windows.Foundation.Collections;
using Xunit;

namespace WebPhoneClient.Tests
{
    /// <summary>
    /// Input forwarding and the driver check, driven by the front end's messages. The PC's mouse
    /// and keyboard are the hooks' stand-in (SystemInput), Windows' cursor is the in-memory
    /// WindowsApi, the phone is the HID client that keeps its reports; only the capturing window's
    /// WPF part is a double. The screen is 1920x1080.
    /// </summary>
    public class InputTests
    {
        [Fact]
        public async Task MouseAndKeysCrossToThePhoneAndComeBack()
        {
            using (var rig = await InputRig.Open())
            {
                await rig.Start(DeviceLayout.Edge.Left);

                // The strip lies at x 1910..1919; a move onto x 1920 crosses to the phone.
                SystemInput.MoveMouse(1915, 400);
                // The first move takes the cursor from 1915 to 1920, one past the strip, which
                // starts forwarding; the next move is forwarded as it comes, as MouseMove(3, -2).
                rig.Window.Move(5, 0);
                rig.Window.Move(3, -2);
                // Key 30 goes down before any click on the phone and is absent from the reports,
                // so keys start being forwarded only after the click.
                SystemInput.Key(30, true);
                SystemInput.MouseButton(User32.WM_LBUTTONDOWN);
                SystemInput.MouseButton(User32.WM_LBUTTONUP);
                // One wheel notch down, -WHEEL_DELTA, is expected to arrive as MouseScroll(-3).
                SystemInput.MouseWheel(-User32.WHEEL_DELTA);
                SystemInput.Key(31, true);
                SystemInput.Key(31, false);

                // The phone's cursor enters at its own border, 400 down; keys follow the click.
                Assert.Equal(
                    new[] { "MouseMove(-2147483648, 400)", "MouseMove(3, -2)", "MouseLeftClick(down)", "MouseLeftClick(up)", "MouseScroll(-3)", "Key(31, down)", "Key(31, up)" },
                    rig.Reports());
                // The PC cursor is hidden and clipped to the strip, wherever something puts it.
                Assert.Equal(0, Cursor().flags);
                // A jump to (0, 0) ends at (1910, 0): x is held to the strip's 1910..1919 and y is
                // left at 0.
                new WindowsApi().SetCursorPos(0, 0);
                Assert.Equal(new Point(1910, 0), CursorAt());

                // The value is the height at which the PC cursor comes back, so it is expected at
                // y 700.
                var reply = await rig.FrontEnd.Call("InputSender", "StopSendingMouse", Param1("value", 700));

                // Back at the strip's border, 700 down, shown, and free to move.
                Assert.Equal(0, reply["result"]);
                // 1919 is the strip's last pixel on the side facing the phone.
                Assert.Equal(new Point(1919, 700), CursorAt());
                Assert.Equal(CursorUtils.CURSOR_SHOWING, Cursor().flags);
                SystemInput.MoveMouse(100, 700);
                Assert.Equal(new Point(100, 700), CursorAt());
            }
        }

        [Fact]
        public async Task DriverCheckGivesTheHidDriversCode()
        {
            using (var rig = await InputRig.Open())
            {
                // A HID driver version of 0.9 is expected to count as outdated; any driver other
                // than Hid gets -1.
                rig.FrontEnd.Resolve<BluetoothPeerManager>().HidDriverVersion = new Version(0, 9);

                var hid = await rig.FrontEnd.Call("DriverVerifier", "VerifyDriver", Param1("value", "Hid"));
                var other = await rig.FrontEnd.Call("DriverVerifier", "VerifyDriver", Param1("value", "Audio"));

                Assert.Equal(BluetoothPeerManager.HID_DRIVER_OUTDATED, hid["result"]);
                Assert.Equal(-1, other["result"]);
            }
        }

        /// <summary>
        /// The last pixel inside the strip keeps the mouse on the PC; the first pixel past it, on
        /// the side facing the phone, starts forwarding.
        /// </summary>
        [Theory]
        [InlineData(DeviceLayout.Edge.Left, 1919, 500, 1, 0)]
        [InlineData(DeviceLayout.Edge.Right, 0, 500, -1, 0)]
        [InlineData(DeviceLayout.Edge.Top, 960, 1079, 0, 1)]
        [InlineData(DeviceLayout.Edge.Bottom, 960, 0, 0, -1)]
        public async Task ForwardingStartsAtTheFirstPixelPastTheStrip(DeviceLayout.Edge edge, int x, int y, int dx, int dy)
        {
            using (var rig = await InputRig.Open())
            {
                await rig.Start(edge);
                var sender = rig.FrontEnd.Resolve<IInputSender>();

                // Start one step short of x, so this move lands on x itself, e.g. Left: 1918 + 1 =
                // 1919, the strip's last pixel, and forwarding must not begin.
                SystemInput.MoveMouse(x - dx, y - dy);
                rig.Window.Move(dx, dy);
                Assert.False(sender.SendingMouse);

                // From x, the same step leaves the strip, e.g. Left: 1919 + 1 = 1920, and
                // forwarding must begin.
                SystemInput.MoveMouse(x, y);
                rig.Window.Move(dx, dy);
                Assert.True(sender.SendingMouse);
            }
        }

        [Fact]
        public async Task MissingOrMistypedParametersGetNoReply()
        {
            using (var rig = await InputRig.Open())
            {
                // Each message either lacks param1, puts the value outside it, or gives it the
                // wrong type. None may be answered, create a HID provider or create the capturing
                // window.
                var messages = new[]
                {
                    Message("InputCapturer", "Start", new ValueSet()),
                    Message("InputCapturer", "Start", Param1("value", "Left")),
                    Message("InputSender", "Start", Param1("isIos", false)),
                    Message("InputSender", "StopSendingMouse", new ValueSet { { "param1", 700 } }),
                    Message("InputSender", "StartSendingMouse", new ValueSet()),
                    Message("DriverVerifier", "VerifyDriver", Param1("value", 1)),
                    Message("DriverVerifier", "VerifyDriver", new ValueSet()),
                };

                var silent = await Task.WhenAll(messages.Select(m => rig.FrontEnd.NoReplyTo(m)));

                Assert.Equal(messages.Select(m => true), silent);
                Assert.Empty(rig.Entities.Providers);
                Assert.Equal(IntPtr.Zero, rig.Window.GetHandle());
            }
        }

        [Fact]
        public async Task SenderStartFailsWhileThePhonesChannelIsTaken()
        {
            using (var rig = await InputRig.Open())
            {
                // A provider already present makes the sender's Start fail.
                rig.Entities.AddHIDReportProvider(string.Empty, false);

                var reply = await rig.FrontEnd.Call("InputSender", "Start", StartParameters);

                Assert.Equal(-1, reply["result"]);
            }
        }

        [Fact]
        public async Task KeysStayWithThePhoneUntilAClickOnThePc()
        {
            using (var rig = await InputRig.Open())
            {
                await rig.Start(DeviceLayout.Edge.Left);
                SystemInput.MoveMouse(1919, 400);
                rig.Window.Move(1, 0);
                SystemInput.MouseButton(User32.WM_LBUTTONDOWN);
                await rig.FrontEnd.Call("InputSender", "StopSendingMouse", Param1("value", 400));

                SystemInput.Key(30, true);
                SystemInput.MouseButton(User32.WM_RBUTTONDOWN);
                SystemInput.Key(31, true);

                // Skip(1) drops the MouseMove made on entering. Key 30 is still forwarded after
                // StopSendingMouse, while the right click, which lands on the PC, ends key
                // forwarding, so key 31 is never sent.
                Assert.Equal(new[] { "MouseLeftClick(down)", "Key(30, down)" }, rig.Reports().Skip(1));
            }
        }

        [Fact]
        public async Task StopGivesTheInputBackToThePc()
        {
            using (var rig = await InputRig.Open())
            {
                await rig.Start(DeviceLayout.Edge.Right);
                SystemInput.MoveMouse(0, 300);
                rig.Window.Move(-4, 0);
                SystemInput.MouseButton(User32.WM_LBUTTONDOWN);
                // Counted before Stop, so any report sent after Stop would show as a larger count.
                int sent = rig.Reports().Count;

                var sender = await rig.FrontEnd.Call("InputSender", "Stop");
                var capturer = await rig.FrontEnd.Call("InputCapturer", "Stop");
                SystemInput.Key(30, true);
                SystemInput.MoveMouse(500, 300);
                rig.Window.Move(-600, 0);

                Assert.Equal(0, sender["result"]);
                Assert.Equal(0, capturer["result"]);
                Assert.Equal(sent, rig.Reports().Count);
                Assert.Empty(rig.Entities.Providers);
                Assert.Equal(new Point(500, 300), CursorAt());
                Assert.Equal(CursorUtils.CURSOR_SHOWING, Cursor().flags);
                Assert.Equal(IntPtr.Zero, rig.Window.GetHandle());

                // Started again, forwarding enters the phone where it did the first time.
                await rig.Start(DeviceLayout.Edge.Right);
                SystemInput.MoveMouse(0, 300);
                rig.Window.Move(-4, 0);
                // The first report of the second run equals the first of the first run, so the
                // entry point is not carried over from where forwarding stopped.
                Assert.Equal(rig.Reports()[0], rig.Reports()[sent]);
            }
        }

        private static ValueSet StartParameters => new ValueSet { { "param1", new ValueSet { { "isIos", false }, { "wakeupTimeout", 0 } } } };

        private static ValueSet Param1(string key, object value) => new ValueSet { { "param1", new ValueSet { { key, value } } } };

        /// <summary>
        /// Writes class and function into the given set and returns that same set.
        /// </summary>
        private static ValueSet Message(string className, string function, ValueSet message)
        {
            message["class"] = className;
            message["function"] = function;
            return message;
        }

        private static CursorUtils.CURSORINFO Cursor()
        {
            // GetCursorInfo requires cbSize to hold the structure's size before the call.
            var info = new CursorUtils.CURSORINFO { cbSize = Marshal.SizeOf(typeof(CursorUtils.CURSORINFO)) };
            Assert.True(new WindowsApi().GetCursorInfo(ref info));
            return info;
        }

        private static Point CursorAt() => new Point(Cursor().ptScreenPos.x, Cursor().ptScreenPos.y);

        /// <summary>
        /// The program joined as ServiceController joins the input part, with the window double in
        /// place of the WPF-bound CapturingWindow, and the main pipe open.
        /// </summary>
        private sealed class InputRig : IWindsorInstaller, IDisposable
        {
            public readonly WindowDouble Window = new WindowDouble();

            public FrontEndPlayer FrontEnd { get; private set; }

            public RemoteDeviceEntities Entities => (RemoteDeviceEntities)FrontEnd.Resolve<IRemoteDeviceEntities>();

            public static async Task<InputRig> Open()
            {
                var rig = new InputRig();
                try
                {
                    rig.FrontEnd = new FrontEndPlayer(rig);
                    // Resolved before OpenMain, so these handlers exist by the time the front
                    // end's messages arrive.
                    rig.FrontEnd.Resolve<DriverIpcHandler>();
                    rig.FrontEnd.Resolve<InputCapturerProxy>();
                    rig.FrontEnd.Resolve<InputSenderProxy>();
                    rig.FrontEnd.Resolve<InputFocusAnalyzer>();
                    await rig.FrontEnd.OpenMain();
                    return rig;
                }
                catch
                {
                    // Undoes whatever was set up before the failure and rethrows the original
                    // exception.
                    rig.Dispose();
                    throw;
                }
            }

            public void Install(IWindsorContainer container, IConfigurationStore store)
            {
                // IsDefault makes this instance win over any other registration of these two
                // services.
                container.Register(Component.For<ICapturingWindow, INeighboringScreen>().Instance(Window).IsDefault());
            }

            public async Task Start(DeviceLayout.Edge edge)
            {
                var sender = await FrontEnd.Call("InputSender", "Start", StartParameters);
                var capturer = await FrontEnd.Call("InputCapturer", "Start", Param1("value", (int)edge));
                Assert.Equal(0, sender["result"]);
                Assert.Equal(0, capturer["result"]);
            }

            public List<string> Reports() => Entities.DeviceClient.SentReports.Select(r => r.ToString()).ToList();

            /// <summary>Undoes what a failed test left: hooks, clip and hidden cursor are process-wide.</summary>
            public void Dispose()
            {
                // FrontEnd is null when FrontEndPlayer's constructor threw, and then there is
                // nothing to stop.
                if (FrontEnd == null)
                {
                    return;
                }
                try
                {
                    FrontEnd.Resolve<IInputSender>().Stop();
                    FrontEnd.Resolve<IInputCapturer>().Stop();
                }
                finally
                {
                    // Runs even when a Stop throws, so the player is always disposed.
                    FrontEnd.Dispose();
                }
            }
        }

        /// <summary>
        /// Does what the capturing window's WPF part does: gives a handle, places the strip on the
        /// screen's border opposite the phone's edge (through the Win32 stand-in) and receives the
        /// raw mouse input.
        /// </summary>
        private sealed class WindowDouble : ICapturingWindow, INeighboringScreen
        {
            private static readonly Rectangle Screen = new Rectangle(0, 0, 1920, 1080);
            private IntPtr _handle;

            public event EventHandler<RawInputEventArgs> Input;

            public string WindowTitle { get; set; }

            public Rectangle ScreenRectangle { get; private set; }

            public IntPtr Create(DeviceLayout.Edge edge)
            {
                const int size = CapturingWindow.WINDOW_STRIP_SIZE;
                // Left and Right give a vertical strip, Top and Bottom a horizontal one, on the
                // screen border opposite the phone's edge. With a size of 10, Left gives (1910, 0,
                // 10, 1080) and Top gives (0, 1070, 1920, 10).
                bool side = edge == DeviceLayout.Edge.Left || edge == DeviceLayout.Edge.Right;
                // Any non-zero handle will do; IntPtr.Zero stands for no window, which the tests
                // check after Stop.
                _handle = new IntPtr(0x10);
                ScreenRectangle = new Rectangle(
                    edge == DeviceLayout.Edge.Left ? Screen.Right - size : Screen.Left,
                    edge == DeviceLayout.Edge.Top ? Screen.Bottom - size : Screen.Top,
                    side ? size : Screen.Width,
                    side ? Screen.Height : size);
                new WindowsApi().SetWindowPos(_handle, IntPtr.Zero, ScreenRectangle.X, ScreenRectangle.Y, ScreenRectangle.Width, ScreenRectangle.Height, User32.SWP_SHOWWINDOW);
                return _handle;
            }

            public void Destroy() => _handle = IntPtr.Zero;

            public IntPtr GetHandle() => _handle;

            public void BringToTop()
            {
            }

            public void RemoveFromTop()
            {
            }

            /// <summary>A relative move of the physical mouse, as Windows sends it in WM_INPUT.</summary>
            public void Move(int dx, int dy)
            {
                // RawMouseFlags.None marks the motion as relative, so dx and dy are steps, not
                // coordinates.
                Input?.Invoke(this, new RawInputEventArgs(new RawInputMouseData(new RawMouse(RawMouseFlags.None, dx, dy))));
            }
        }
    }
}
