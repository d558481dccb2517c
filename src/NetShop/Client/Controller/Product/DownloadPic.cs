using System;
using System.IO;
using System.Net;

namespace NetShop.Client.Controller.Product
{
    /// <summary>
    /// Fetches a picture of a description: a file of this computer (file:///) or an address on the
    /// net.
    /// </summary>
    public class DownloadPic
    {
        /// <summary>
        /// The picture's bytes. A retry waits longer for the host. Throws when the picture can't be
        /// had (missing file, the host answers an error or not at all).
        /// </summary>
        public static byte[] DownloadPicToBytes(string url, bool isRetry)
        {
            Uri uri = new Uri(url);
            if (uri.IsFile)
            {
                return File.ReadAllBytes(uri.LocalPath);
            }
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Proxy = null;
            request.Timeout = isRetry ? 60000 : 20000;
            using (WebResponse response = request.GetResponse())
            using (Stream s = response.GetResponseStream())
            using (MemoryStream ms = new MemoryStream())
            {
                s.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
