/*
 * Declares a tray-icon debug menu class that has no members.
 */
using System.Security.Principal;
using System.Windows.Forms;

namespace Brimerix.WebPhoneClient.TrayIcon
{
    public class TrayIconDebugMenu
    {
    }
}
