// Stand-in for the Facebook SDK's Utilities (typed dictionary look-up).
using System.Collections.Generic;

namespace Facebook.Unity
{
    public static class Utilities
    {
        public static bool TryGetValue<T>(IDictionary<string, object> dictionary, string key, out T value)
        {
            if (dictionary.TryGetValue(key, out object found) && found is T typed)
            {
                value = typed;
                return true;
            }
            value = default(T);
            return false;
        }
    }
}
