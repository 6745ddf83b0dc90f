using System.Globalization;
using System.Resources;

namespace Brimerix.WebPhoneClient.Properties
{
    /// <summary>
    /// The strings of Resources.resx, in the UI culture unless Culture is set.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager =>
            _resourceManager ?? (_resourceManager = new ResourceManager("Brimerix.WebPhoneClient.Properties.Resources", typeof(Resources).Assembly));

        internal static CultureInfo Culture { get; set; }

        internal static string MenuOpen => ResourceManager.GetString("MenuOpen", Culture);

        internal static string MenuDoNotDisturb => ResourceManager.GetString("MenuDoNotDisturb", Culture);

        internal static string MenuQuit => ResourceManager.GetString("MenuQuit", Culture);

        internal static string _Language_Direction_ => ResourceManager.GetString("_Language_Direction_", Culture);

        internal static string TrayIconTooltipNoNotifications => ResourceManager.GetString("TrayIconTooltipNoNotifications", Culture);

        internal static string TrayIconTooltipOneNotification => ResourceManager.GetString("TrayIconTooltipOneNotification", Culture);

        internal static string TrayIconTooltipNotifications => ResourceManager.GetString("TrayIconTooltipNotifications", Culture);

        internal static string TrayIconBalloonTitle => ResourceManager.GetString("TrayIconBalloonTitle", Culture);

        internal static string TrayIconBalloonText => ResourceManager.GetString("TrayIconBalloonText", Culture);

        internal static string CapturingWindowTitle => ResourceManager.GetString("CapturingWindowTitle", Culture);
    }
}
