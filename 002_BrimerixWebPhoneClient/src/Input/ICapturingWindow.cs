namespace Brimerix.WebPhoneClient.Input
{
    using System;
    using Linearstar.Windows.RawInput;

    /// <summary>
    /// A window that captures mouse events.
    /// </summary>
    public interface ICapturingWindow
    {
        event EventHandler<RawInputEventArgs> Input;

        /// <summary>
        /// The title the window gets when it is created
        /// </summary>
        string WindowTitle { get; set; }

        /// <summary>
        /// creates the window to capture input
        /// </summary>
        /// <returns>the handle to the window</returns>
        IntPtr Create(DeviceLayout.Edge edge);

        /// <summary>
        /// destroys the input capturing window
        /// </summary>
        void Destroy();

        /// <summary>
        /// returns the window handle
        /// </summary>
        /// <returns>the window's handle</returns>
        IntPtr GetHandle();

        /// <summary>
        /// Puts the capture window on top or takes it off, presumably so it receives input while
        /// the mouse is forwarded.
        /// </summary>
        void BringToTop();

        void RemoveFromTop();
    }
}
