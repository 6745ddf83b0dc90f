// Stand-in for the maker's Brimerix.DesktopServicesContract library, the message contract shared
// with the front end: the replies of the front-end restarter.
namespace Brimerix.DesktopServicesContract
{
    public static class UwpProcessRestarterApi
    {
        public static class Response
        {
            public const string UnknownFunc = "UnknownFunc";
        }
    }
}
