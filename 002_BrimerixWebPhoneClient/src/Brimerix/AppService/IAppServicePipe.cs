using Brimerix.Ipc;
using Windows.ApplicationModel.AppService;

namespace Brimerix.AppService
{
    /// <summary>
    /// A pipe over one app-service connection at a time.
    /// </summary>
    public interface IAppServicePipe : IIpcConnectableDuplexPipe
    {
        /// <summary>
        /// Takes an opened connection; the pipe is then connected.
        /// </summary>
        void AssociateConnection(AppServiceConnection connection, string serviceName);

        /// <summary>
        /// Closes and lets go of the connection; does nothing when none is held.
        /// </summary>
        void ReleaseConnection();
    }
}
