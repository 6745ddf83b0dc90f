using System;
using System.Threading.Tasks;
using Windows.Foundation.Collections;

namespace Brimerix.AppService
{
    public static class ResponseExtensions
    {
        /// <summary>
        /// Replies with the value as the "result".
        /// </summary>
        public static Task ReturnGlobal<T>(this Func<ValueSet, Task> response, T value)
        {
            return response(new ValueSet { { "result", value } });
        }
    }
}
