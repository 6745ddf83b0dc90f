// Stand-in for the maker's Brimerix.Patterns library: the lazily created, process-wide singleton.
using System;

namespace Brimerix.Patterns
{
    public class Singleton<T> where T : class, new()
    {
        private static readonly Lazy<T> _instance = new Lazy<T>(() => new T());

        public static T Instance => _instance.Value;
    }
}
