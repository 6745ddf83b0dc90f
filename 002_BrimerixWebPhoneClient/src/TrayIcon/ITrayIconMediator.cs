namespace Brimerix.WebPhoneClient.TrayIcon
{
    /// <summary>
    /// Joins the tray icon to the front end's pipe.
    /// </summary>
    public interface ITrayIconMediator
    {
        /// <summary>
        /// Shows the tray icon.
        /// </summary>
        void Start();

        /// <summary>
        /// Removes the tray icon.
        /// </summary>
        void Stop();
    }
}
