using System;
using System.Linq;
using System.Net;

namespace CommonUtil
{
    /// <summary>
    /// Web requests to the program's services.
    /// </summary>
    public static class UrlUtil
    {
        /// <summary>
        /// A request to url that goes straight to the host (no proxy), with a 30 s timeout.
        /// </summary>
        public static HttpWebRequest GetHttpWebRequest(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Proxy = null;
            request.Timeout = 30000;
            return request;
        }

        /// <summary>
        /// The address without the query parameter name (every occurrence).
        /// </summary>
        public static string RemoveParmFromUrl(string url, string name)
        {
            int q = url.IndexOf('?');
            if (q < 0)
            {
                return url;
            }
            string[] kept = url.Substring(q + 1).Split('&')
                .Where(p => p.Length > 0 && !string.Equals(p.Split('=')[0], name, StringComparison.OrdinalIgnoreCase)).ToArray();
            return kept.Length == 0 ? url.Substring(0, q) : url.Substring(0, q + 1) + string.Join("&", kept);
        }

        /// <summary>
        /// The address with the query parameter name=value added (the value escaped).
        /// </summary>
        public static string AddParmToUrl(string url, string name, string value)
        {
            return url + (url.IndexOf('?') < 0 ? "?" : "&") + name + "=" + Uri.EscapeDataString(value ?? "");
        }
    }
}
