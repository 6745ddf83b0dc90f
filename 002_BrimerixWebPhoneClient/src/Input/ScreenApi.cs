using System;
using System.Drawing;
using System.Windows.Forms;

namespace Brimerix.WebPhoneClient.Input
{
    public class ScreenApi : IScreenApi
    {
        public Rectangle GetVirtualScreenRect()
        {
            return System.Windows.Forms.SystemInformation.VirtualScreen;
        }

        public Rectangle GetPrimaryScreenRect()
        {
            return Screen.PrimaryScreen.Bounds;
        }

        /// Checks whether the specified rect is contained in a single screen, 
        /// regardless of whether or not it fits in the visible area.
        public bool IsRectInSingleScreen(Rectangle rc)
        {
            Screen screen1 = Screen.FromPoint(new Point(rc.Left, rc.Top));
            // Right and Bottom lie just outside the rect, so its last pixel is one less.
            Screen screen2 = Screen.FromPoint(new Point(rc.Right - 1, rc.Bottom - 1));
            return screen1.DeviceName.Equals(screen2.DeviceName);
        }

        public int GetNumberOfScreens()
        {
            return Screen.AllScreens.Length;
        }
    }
}
