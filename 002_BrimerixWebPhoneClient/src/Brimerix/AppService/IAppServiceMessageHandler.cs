using System;
using System.Threading.Tasks;
using Windows.Foundation.Collections;

namespace Brimerix.AppService
{
    public interface IAppServiceMessageHandler
    {
        Task HandleMessage(ValueSet message, Func<ValueSet, Task> response);
    }
}
