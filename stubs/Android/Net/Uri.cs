// Stands in for Android.Net.Uri: Parse of a hierarchical uri such as aceonsite://install/1234 into Host and PathSegments.
using System.Collections.Generic;
using System.Linq;

namespace Android.Net
{
    public sealed class Uri
    {
        public string Host { get; private set; }

        public IList<string> PathSegments { get; private set; }

        // like Android's: never throws, parts that are missing are null / empty
        public static Uri Parse(string uriString)
        {
            var uri = new Uri();
            var rest = uriString ?? "";
            var end = rest.IndexOfAny(new[] { '?', '#' });
            if (end >= 0) rest = rest.Substring(0, end);

            var colon = rest.IndexOf(':');
            if (colon > 0 && rest.IndexOf('/') > colon)
            {
                rest = rest.Substring(colon + 1); // after the scheme
            }

            if (rest.StartsWith("//"))
            {
                rest = rest.Substring(2);
                var slash = rest.IndexOf('/');
                var authority = slash >= 0 ? rest.Substring(0, slash) : rest;
                rest = slash >= 0 ? rest.Substring(slash) : "";
                authority = authority.Substring(authority.LastIndexOf('@') + 1);
                var port = authority.LastIndexOf(':');
                uri.Host = port >= 0 ? authority.Substring(0, port) : authority;
            }

            uri.PathSegments = rest.Split('/').Where(s => s.Length > 0).Select(System.Uri.UnescapeDataString).ToList();
            return uri;
        }
    }
}
