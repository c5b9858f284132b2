// Stand-in for Mono.Android: the Java types that the app uses (Java.Lang.Object, Java.Util.Locale).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>Base of every bound Java type; there is no Java side here.</summary>
    public class Object
    {
        public Object() { }

        public Object(IntPtr handle, JniHandleOwnership transfer) { }
    }
}

namespace Java.Util
{
    /// <summary>A language and a country, compared by value as Java does.</summary>
    public sealed class Locale : Java.Lang.Object
    {
        public Locale(string language, string country = "")
        {
            Language = (language ?? string.Empty).ToLowerInvariant();
            Country = (country ?? string.Empty).ToUpperInvariant();
        }

        public static Locale Default { get; set; } = ForLanguageTag(CultureInfo.CurrentCulture.Name);

        public string Language { get; }
        public string Country { get; }

        public static Locale ForLanguageTag(string languageTag)
        {
            var parts = (languageTag ?? string.Empty).Replace('_', '-').Split('-');
            return new Locale(parts[0], parts.Length > 1 && parts[1].Length == 2 ? parts[1] : string.Empty);
        }

        public string ToLanguageTag() => Country.Length == 0 ? Language : Language + "-" + Country;

        /// <summary>RFC 4647 lookup: the ranges by weight, each widened subtag by subtag, against the tags of the locales.</summary>
        public static Locale Lookup(IList<LanguageRange> priorityList, ICollection<Locale> locales)
        {
            foreach (var range in priorityList.OrderByDescending(r => r.Weight))
            {
                for (var tag = range.Range; tag.Length > 0; tag = tag.Contains("-") ? tag.Substring(0, tag.LastIndexOf('-')) : string.Empty)
                {
                    var found = locales.FirstOrDefault(l => string.Equals(l.ToLanguageTag(), tag, StringComparison.OrdinalIgnoreCase));
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        public override bool Equals(object obj) => obj is Locale other && other.Language == Language && other.Country == Country;
        public override int GetHashCode() => ToLanguageTag().GetHashCode();
        public override string ToString() => ToLanguageTag().Replace('-', '_');

        public sealed class LanguageRange
        {
            public LanguageRange(string range, double weight)
            {
                Range = range.ToLowerInvariant();
                Weight = weight;
            }

            public string Range { get; }
            public double Weight { get; }

            /// <summary>Parses "de-AT;q=0.8,de;q=0.1" (no weight is 1.0).</summary>
            public static IList<LanguageRange> Parse(string ranges) =>
                ranges.Split(',').Select(r => r.Split(';'))
                      .Select(p => new LanguageRange(p[0].Trim(), p.Length > 1 ? double.Parse(p[1].Trim().Substring(2), CultureInfo.InvariantCulture) : 1.0))
                      .ToList();
        }
    }
}
