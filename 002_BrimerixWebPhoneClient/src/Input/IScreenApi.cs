/*
 * Queries screen geometry: virtual and primary bounds, screen count, single-screen containment.
 */
using System.Drawing;

namespace Brimerix.WebPhoneClient.Input
{
    public interface IScreenApi
    {
        Rectangle GetVirtualScreenRect();
        Rectangle GetPrimaryScreenRect();
        bool IsRectInSingleScreen(Rectangle rc);
        int GetNumberOfScreens();
    }
}
