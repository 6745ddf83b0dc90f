namespace Brimerix.WebPhoneClient.Input
{
    using System;

    /// <summary>
    /// Captures and reports keyboard and mouse events.
    /// </summary>
    public interface IInputCapturer
    {
        /// <summary>
        /// Raised with absolute PC cursor coordinates. RelativeMouseMove carries deltas.
        /// </summary>
        event Action<int, int> PcMousePosChanged;

        event Action<int, int> RelativeMouseMove;

        event Action MouseLeftClickUp;

        event Action MouseLeftClickDown;

        event Action MouseRightClickUp;

        event Action MouseRightClickDown;

        event Action MouseMiddleClickUp;

        event Action MouseMiddleClickDown;

        /// <summary>
        /// Arguments are x, y and the wheel delta. InputSender clamps the delta to the configured
        /// scroll lines.
        /// </summary>
        event Action<int, int, int> MouseWheel;

        event Action<int> KeyDown;

        event Action<int> KeyUp;

        event Action<int> SysKeyDown;

        event Action<int> SysKeyUp;

        /// <summary>
        /// The screen edge where the device sits. It decides which axis is used as the handoff
        /// coordinate.
        /// </summary>
        DeviceLayout.Edge Edge
        {
            get;
            set;
        }

        /// <summary>
        /// starts capturing input
        /// </summary>
        /// <returns>true if it's capturing input</returns>
        bool Start(DeviceLayout.Edge edge);

        /// <summary>
        /// stops capturing input
        /// </summary>
        void Stop();
    }
}
