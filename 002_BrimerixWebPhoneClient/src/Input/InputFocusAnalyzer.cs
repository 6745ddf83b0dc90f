namespace Brimerix.WebPhoneClient.Input
{
    using Brimerix.UiCommon;

    /// <summary>
    /// Analyzes mouse movements to know when to capture input
    /// </summary>
    public class InputFocusAnalyzer
    {
        private readonly IInputCapturer _capturer;
        private readonly IInputSender _sender;
        private readonly INeighboringScreen _screen;
        private int _lastX;
        private int _lastY;

        public InputFocusAnalyzer(IInputCapturer capturer, IInputSender sender, INeighboringScreen screen)
        {
            _capturer = capturer;
            _capturer.PcMousePosChanged += this.Capturer_PcMousePosChanged;

            _capturer.RelativeMouseMove += this.Capturer_RelativeMouseMove;
            _capturer.MouseLeftClickDown += this.Capturer_MouseClickDown;
            _capturer.MouseRightClickDown += this.Capturer_MouseClickDown;
            _capturer.MouseMiddleClickDown += this.Capturer_MouseClickDown;

            _sender = sender;
            _screen = screen;
        }

        /// <summary>
        /// Stores the last absolute PC cursor position; relative moves are added to it to predict
        /// where the cursor would land.
        /// </summary>
        private void Capturer_PcMousePosChanged(int x, int y)
        {
            _lastX = x;
            _lastY = y;
        }

        /// <summary>
        /// Starts forwarding when a relative move would carry the predicted point past the
        /// neighboring screen rectangle on the configured edge. Ignored while already forwarding.
        /// </summary>
        private void Capturer_RelativeMouseMove(int x, int y)
        {
            if (_sender.SendingMouse)
            {
                return;
            }

            bool sendMouse = false;
            // The predicted point is not clamped, so a large delta can jump far past the rectangle
            // and still count as a crossing.
            int predictedX = _lastX + x;
            int predictedY = _lastY + y;

            // Check if the mouse moved past the left/right/top/bottom of the screen rectangle. If it did then start sending.
            switch (_capturer.Edge)
            {
                // Forwarding starts at the first pixel past the rectangle. Right and Bottom lie one
                // past its last pixel, so with a width of 1920 (Right = 1920) predictedX = 1919 does not
                // trigger and predictedX = 1920 does; past Left it starts at Left - 1, past Top at Top - 1.
                // The checks along the edge are strict, so a point on the Top/Bottom (or
                // Left/Right) bounds does not start forwarding.
                case DeviceLayout.Edge.Left:
                    sendMouse = predictedX >= _screen.ScreenRectangle.Right && predictedY > _screen.ScreenRectangle.Top && predictedY < _screen.ScreenRectangle.Bottom;
                    break;
                case DeviceLayout.Edge.Right:
                    sendMouse = predictedX < _screen.ScreenRectangle.Left && predictedY > _screen.ScreenRectangle.Top && predictedY < _screen.ScreenRectangle.Bottom;
                    break;
                case DeviceLayout.Edge.Top:
                    sendMouse = predictedY >= _screen.ScreenRectangle.Bottom && predictedX > _screen.ScreenRectangle.Left && predictedX < _screen.ScreenRectangle.Right;
                    break;
                case DeviceLayout.Edge.Bottom:
                    sendMouse = predictedY < _screen.ScreenRectangle.Top && predictedX > _screen.ScreenRectangle.Left && predictedX < _screen.ScreenRectangle.Right;
                    break;
                // An unrecognized edge never starts forwarding.
                default:
                    break;
            }

            if (sendMouse)
            {
                _sender.StartSendingMouse();
                Logger.Log(
                    $"started sending mouse. Edge={_capturer.Edge} _last=({_lastX}, {_lastY}), " +
                    $"now=({_lastX + x}, {_lastY + y}), " +
                    $"Screen rect that determines when to start sending={_screen.ScreenRectangle}");
            }
        }

        /// <summary>
        /// A click toggles keyboard forwarding. While the mouse is forwarded, the click turns
        /// keyboard forwarding on. Once the mouse is back on the PC, the click turns it off. In any
        /// other state the click does nothing.
        /// </summary>
        private void Capturer_MouseClickDown()
        {
            if (_sender.SendingMouse && !_sender.SendingKeyboard)
            {
                if (_sender.StartSendingKeyboard())
                {
                    Logger.Log("started sending keyboard");
                }
                else
                {
                    Logger.Log(level_enum.Error, "Failed to start sending keyboard");
                }
            }
            else if (!_sender.SendingMouse && _sender.SendingKeyboard)
            {
                _sender.StopSendingKeyboard();
                Logger.Log("stopped sending keyboard");
            }
        }
    }
}
