/*
 * Supplies the rectangle that predicted mouse positions are tested against.
 */
namespace Brimerix.WebPhoneClient.Input
{
    using System.Drawing;

    public interface INeighboringScreen
    {
        Rectangle ScreenRectangle
        {
            get;
        }
    }
}
