// Stand-in for the maker's Brimerix.Collections library: typed reads from a ValueSet.
using Windows.Foundation.Collections;

namespace Brimerix.Collections
{
    public static class ValueSetUtilities
    {
        /// <summary>True only when the key is there and its value is a T; else value is default.</summary>
        public static bool TryGetValueTyped<T>(this ValueSet set, string key, out T value)
        {
            if (set != null && key != null && set.TryGetValue(key, out object raw) && raw is T typed)
            {
                value = typed;
                return true;
            }
            value = default;
            return false;
        }
    }
}
