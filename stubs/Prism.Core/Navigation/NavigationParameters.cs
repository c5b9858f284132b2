// Stand-in for Prism.Forms' navigation parameters (Prism.Common, Prism.Navigation); they do not depend on Xamarin.Forms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Prism.Common
{
    public interface IParameters : IEnumerable<KeyValuePair<string, object>>
    {
        void Add(string key, object value);
        bool ContainsKey(string key);
        bool TryGetValue<T>(string key, out T value);
    }
}

namespace Prism.Navigation
{
    using Prism.Common;

    public interface INavigationParameters : IParameters
    {
    }

    /// <summary>Parameters the navigation service keeps apart from the caller's (the navigation mode).</summary>
    public interface INavigationParametersInternal
    {
        void Add(string key, object value);
        bool ContainsKey(string key);
        T GetValue<T>(string key);
    }

    public static class KnownInternalParameters
    {
        public const string NavigationMode = "__NavigationMode";
    }

    /// <summary>
    /// Only Back and New exist in this stub; Prism's NavigationMode also has Forward and Refresh.
    /// </summary>
    public enum NavigationMode
    {
        Back,
        New,
    }

    /// <summary>Key/value pairs in the order added; values from a query string are strings, converted on reading.</summary>
    public class NavigationParameters : INavigationParameters, INavigationParametersInternal
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();
        private readonly Dictionary<string, object> _internal = new Dictionary<string, object>();

        public NavigationParameters()
        {
        }

        /// <summary>Reads "a=1&amp;b=2" (a leading '?' is allowed), unescaping keys and values.</summary>
        public NavigationParameters(string query)
        {
            foreach (var pair in (query ?? "").TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                Add(Uri.UnescapeDataString(parts[0]), parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : null);
            }
        }

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => _entries.Any(e => e.Key == key);

        /// <summary>The first value under the key (null if none); setting replaces it or adds one.</summary>
        public object this[string key]
        {
            get => _entries.FirstOrDefault(e => e.Key == key).Value;
            set
            {
                var index = _entries.FindIndex(e => e.Key == key);
                if (index < 0)
                    Add(key, value);
                else
                    _entries[index] = new KeyValuePair<string, object>(key, value);
            }
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (var entry in _entries.Where(e => e.Key == key))
                return TryConvert(entry.Value, out value);
            value = default;
            return false;
        }

        void INavigationParametersInternal.Add(string key, object value) => _internal[key] = value;

        bool INavigationParametersInternal.ContainsKey(string key) => _internal.ContainsKey(key);

        T INavigationParametersInternal.GetValue<T>(string key) => TryConvert(_internal[key], out T value) ? value : default;

        private static bool TryConvert<T>(object source, out T value)
        {
            value = default;
            if (source is T typed)
                value = typed;
            else if (source == null)
                return !typeof(T).IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null;
            else
            {
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                try
                {
                    value = (T)(type.IsEnum
                        ? Enum.Parse(type, source.ToString(), true)
                        : Convert.ChangeType(source, type, CultureInfo.InvariantCulture));
                }
                catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException || e is ArgumentException)
                {
                    return false;
                }
            }
            return true;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class NavigationParametersExtensions
    {
        /// <summary>The mode the navigation service recorded for this navigation.</summary>
        public static NavigationMode GetNavigationMode(this INavigationParameters parameters)
        {
            var internalParameters = GetNavigationParametersInternal(parameters);
            if (internalParameters == null || !internalParameters.ContainsKey(KnownInternalParameters.NavigationMode))
                throw new ArgumentException("The navigation mode is not available: these parameters did not come from a navigation.", nameof(parameters));
            return internalParameters.GetValue<NavigationMode>(KnownInternalParameters.NavigationMode);
        }

        // Found by name through reflection in Core.FE.XAM.Prism's NavigationServiceExtensions.
        internal static INavigationParametersInternal GetNavigationParametersInternal(INavigationParameters parameters) =>
            parameters as INavigationParametersInternal;
    }
}
