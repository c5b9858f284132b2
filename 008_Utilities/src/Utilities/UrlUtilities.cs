/*
 * Extracts the last path segment of a URL, or returns null for blank or unparsable input.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Core.Utilities
{
    public static class UrlUtilities
    {
        [return: MaybeNull]
        public static string? GetFileNameFromUrl([AllowNull] string? url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return null;

            const string baseUrl = "https://example.com";
            // Relative inputs resolve against the fixed base, so "docs/a.pdf?x=1" yields "a.pdf"
            // with the query excluded.
            if (!Uri.TryCreate(new(baseUrl), url, out var uri))
                return null;

            return uri.Segments?.Last();
        }
    }
}
