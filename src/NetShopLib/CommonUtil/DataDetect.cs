using System;

namespace CommonUtil
{
    /// <summary>
    /// Checks of values typed or read from text.
    /// </summary>
    public static class DataDetect
    {
        /// <summary>
        /// Whether url is a well-formed absolute address; with webOnly it must also be http or https.
        /// </summary>
        public static bool IsValidUrl(string url, bool webOnly)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return false;
            }
            return !webOnly || uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
        }
    }
}
