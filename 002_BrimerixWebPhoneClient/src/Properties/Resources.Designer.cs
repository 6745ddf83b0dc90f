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

        internal static string CallWindowTitle => ResourceManager.GetString("CallWindowTitle", Culture);

        internal static string CallWindowStatusIncoming => ResourceManager.GetString("CallWindowStatusIncoming", Culture);

        internal static string CallWindowStatusDialing => ResourceManager.GetString("CallWindowStatusDialing", Culture);

        internal static string CallWindowStatusTalking => ResourceManager.GetString("CallWindowStatusTalking", Culture);

        internal static string CallWindowStatusHeld => ResourceManager.GetString("CallWindowStatusHeld", Culture);

        internal static string CallWindowStatusEnded => ResourceManager.GetString("CallWindowStatusEnded", Culture);

        internal static string CallWindowStatusLost => ResourceManager.GetString("CallWindowStatusLost", Culture);

        internal static string CallWindowMute => ResourceManager.GetString("CallWindowMute", Culture);

        internal static string CallWindowUnmute => ResourceManager.GetString("CallWindowUnmute", Culture);

        internal static string CallWindowHold => ResourceManager.GetString("CallWindowHold", Culture);

        internal static string CallWindowResume => ResourceManager.GetString("CallWindowResume", Culture);

        internal static string CallWindowAudioToPhone => ResourceManager.GetString("CallWindowAudioToPhone", Culture);

        internal static string CallWindowAudioToPc => ResourceManager.GetString("CallWindowAudioToPc", Culture);

        internal static string CallWindowKeypad => ResourceManager.GetString("CallWindowKeypad", Culture);

        internal static string CallWindowHangup => ResourceManager.GetString("CallWindowHangup", Culture);

        internal static string CallWindowConnecting => ResourceManager.GetString("CallWindowConnecting", Culture);

        internal static string CallWindowCancel => ResourceManager.GetString("CallWindowCancel", Culture);

        internal static string CallWindowRetry => ResourceManager.GetString("CallWindowRetry", Culture);

        internal static string CallWindowDismiss => ResourceManager.GetString("CallWindowDismiss", Culture);
    }
}
