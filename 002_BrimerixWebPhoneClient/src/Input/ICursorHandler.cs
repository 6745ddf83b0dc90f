/*
 * Declares locking, visibility and positioning calls for the PC cursor.
 */
namespace Brimerix.WebPhoneClient.Input
{
    public interface ICursorHandler
    {
        void Lock();

        void Unlock();

        void Show();

        void Hide();

        void SetPos(int x, int y);
    }
}
