// Stand-in for the maker's Brimerix.Factory library: the factory interface the program resolves
// its components through.
using System.Collections.Generic;

namespace Brimerix.Factory
{
    public interface IClassFactory
    {
        T Resolve<T>(string key, IEnumerable<KeyValuePair<string, object>> arguments);
        T Resolve<T>(IEnumerable<KeyValuePair<string, object>> arguments);
        T Resolve<T>(string key);
        T Resolve<T>();
        T[] ResolveAll<T>();
        void Release(object instance);
    }
}
