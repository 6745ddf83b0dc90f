using System.Collections.Generic;
using Brimerix.Factory;
using Brimerix.Ipc;

namespace Brimerix.WebPhoneClient
{
    /// <summary>
    /// Resolving the unnamed IIpcDuplexPipe twice is expected to return the same main pipe;
    /// MainCommPipe and the first entry of Pipes rely on that.
    /// </summary>
    public class IpcPipeProvider
    {
        public List<IIpcClientPipe> Pipes { get; private set; }
        public IIpcDuplexPipe MainCommPipe { get; private set; }
        public IIpcClientPipe CompositeTarget { get; private set; }

        public IpcPipeProvider(IClassFactory classFactory)
        {
            this.Pipes = new List<IIpcClientPipe>
            {
                // Pipe to main communication channel
                classFactory.Resolve<IIpcDuplexPipe>(),

                // Async pipe dedicated to send events between App Service client and server
                classFactory.Resolve<IIpcDuplexPipe>("appservice.lifecycle.async"),
            };
            // The composite holds the same list object, so it sees the pipes resolved above.
            this.CompositeTarget = new IpcClientComposite(Pipes);
            this.MainCommPipe = classFactory.Resolve<IIpcDuplexPipe>();
        }
    }
}
