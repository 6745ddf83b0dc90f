/*
 * Names the four screen sides used for placement and mapping.
 */
namespace Brimerix.WebPhoneClient.Input
{
    public class DeviceLayout
    {
        public enum Edge
        {
            Left,
            Right,
            Top,
            Bottom,
        }
    }
}
