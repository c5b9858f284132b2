// Stand-in for Prism.Core (Prism.Common.ParametersExtensions): typed look-ups in key/value collections such as push payloads.
using System;
using System.Collections.Generic;

namespace Prism.Common
{
    public static class ParametersExtensions
    {
        public static bool TryGetValue<T>(this IEnumerable<KeyValuePair<string, object>> parameters, string key, out T value)
        {
            foreach (var entry in parameters)
            {
                // A key match whose value neither is T nor converts to it lets the search go on to
                // later entries in this stub, while Prism returns at the first matching key.
                if (!string.Equals(entry.Key, key, StringComparison.Ordinal))
                    continue;
                if (entry.Value is T typed)
                {
                    value = typed;
                    return true;
                }
                if (entry.Value is IConvertible && typeof(IConvertible).IsAssignableFrom(Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T)))
                {
                    value = (T)Convert.ChangeType(entry.Value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), System.Globalization.CultureInfo.InvariantCulture);
                    return true;
                }
            }
            value = default;
            return false;
        }
    }
}
