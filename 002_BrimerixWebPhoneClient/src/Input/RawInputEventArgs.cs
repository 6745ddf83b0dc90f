namespace Brimerix.WebPhoneClient.Input
{
    using System;
    using Linearstar.Windows.RawInput;

    /// <summary>
    /// Event args for raw input events
    /// </summary>
    public class RawInputEventArgs : EventArgs
    {
        /// <summary>
        /// Wraps a RawInput.Sharp data packet so it can be raised through an EventHandler.
        /// </summary>
        public RawInputEventArgs(RawInputData data)
        {
            this.Data = data;
        }

        public RawInputData Data
        {
            get;
        }
    }
}
