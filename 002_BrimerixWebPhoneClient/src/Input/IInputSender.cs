namespace Brimerix.WebPhoneClient.Input
{
    /// <summary>
    /// Sends input events to a remote device.
    /// </summary>
    public interface IInputSender
    {
        /// <summary>
        /// Initializes resources required for sending input to remote device.
        /// </summary>
        /// <param name="isIos">true if target device is iOS</param>
        /// <param name="wakeupTimeout">time in milliseconds between keep alive events</param>
        /// <returns>true if successful</returns>
        bool Start(bool isIos, int wakeupTimeout);

        /// <summary>
        /// Deinitializes resources previously allocated for sending input events.
        /// </summary>
        void Stop();

        /// <summary>
        /// Whether or not sending mouse events
        /// </summary>
        bool SendingMouse
        {
            // True between StartSendingMouse and StopSendingMouse.
            get;
        }

        /// <summary>
        /// Whether or not sending keyboard events
        /// </summary>
        bool SendingKeyboard
        {
            // Can be true while the mouse is back on the PC. A click then turns it off.
            get;
        }

        /// <summary>
        /// Starts sending mouse events to remote device
        /// </summary>
        /// <returns>true if successful</returns>
        bool StartSendingMouse();

        /// <summary>
        /// Stops sending mouse events to remote device.
        /// </summary>
        /// <param name="coordinate">the coordinate to when releasing mouse</param>
        void StopSendingMouse(int coordinate);

        /// <summary>
        /// Starts sending keyboard events to remote device
        /// </summary>
        /// <returns>true if successful</returns>
        bool StartSendingKeyboard();

        /// <summary>
        /// Stops sending keyboard events to remote device
        /// </summary>
        void StopSendingKeyboard();
    }
}
