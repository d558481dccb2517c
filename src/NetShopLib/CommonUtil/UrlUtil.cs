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
    }
}
