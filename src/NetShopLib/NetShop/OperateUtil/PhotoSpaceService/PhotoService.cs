using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using NetShop.OperateUtil.Sszg;
using NetShopEngine;
using Newtonsoft.Json.Linq;

namespace NetShop.OperateUtil.PhotoSpaceService
{
    /// <summary>
    /// The picture space's service (AppConfig/SvrUrl/PhotoSpace): its folders (store directories),
    /// its capacity, and pictures put into a folder from the net or from this computer. Answers are
    /// XML as the service gives them. The stand-in space is one for the site, so the login sequence
    /// names no space of its own.
    /// </summary>
    public class PhotoService
    {
        public PhotoService()
        {
            Timeout = 100000;
        }

        /// <summary>
        /// How long a picture may take to fetch, in milliseconds.
        /// </summary>
        public int Timeout { get; set; }

        private static string SiteUrl
        {
            get { return PictureHost.SiteUrl(PhotoSpaceTypeEnum.Dream); }
        }

        /// <summary>
        /// The folders: directories/directory with directoryId and directoryName.
        /// </summary>
        public string GetUserDirectory(string loginSequence)
        {
            JArray dirs = (JArray)PlatformApi.Send("GET", SiteUrl + "store/directories", null);
            XElement root = new XElement("directories", dirs.Select(d => new XElement("directory",
                new XElement("directoryId", (string)d["id"]), new XElement("directoryName", (string)d["name"]))));
            return root.ToString();
        }

        /// <summary>
        /// The capacity and what remains of it, in KB: maxPicturesSize and remainPicturesSize.
        /// </summary>
        public string GetRemainPicSpace(string loginSequence)
        {
            long maxSize, remainSize;
            PictureHost.GetSpace(SiteUrl, out maxSize, out remainSize);
            return new XElement("space",
                new XElement("maxPicturesSize", (maxSize / 1024.0).ToString(CultureInfo.InvariantCulture)),
                new XElement("remainPicturesSize", (remainSize / 1024.0).ToString(CultureInfo.InvariantCulture))).ToString();
        }

        /// <summary>
        /// Fetches the picture at sourceUrl into the folder: isSuccess, error and newPicUrl.
        /// </summary>
        public string AddNetPicture(string loginSequence, int directoryId, string sourceUrl, string pictureName)
        {
            byte[] data;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(sourceUrl);
                request.Proxy = null;
                request.Timeout = Timeout;
                using (WebResponse response = request.GetResponse())
                using (Stream s = response.GetResponseStream())
                using (MemoryStream ms = new MemoryStream())
                {
                    s.CopyTo(ms);
                    data = ms.ToArray();
                }
            }
            catch (WebException ex)
            {
                return Answer(false, ex.Status == WebExceptionStatus.Timeout ? "操作超时" : "图片不存在: " + ex.Message, null);
            }
            return Store(directoryId, string.IsNullOrEmpty(pictureName) ? new Uri(sourceUrl).AbsolutePath : pictureName, data);
        }

        /// <summary>
        /// Puts a picture of this computer into the folder: isSuccess, error and newPicUrl.
        /// </summary>
        public string AddUserLocalPicture(string loginSequence, int directoryId, byte[] data, string pictureFullName, string fileExtension)
        {
            return Store(directoryId, "picture" + fileExtension, data);
        }

        private static string Store(int directoryId, string fileName, byte[] data)
        {
            string url, error;
            bool ok = PictureHost.Upload(SiteUrl, directoryId.ToString(), fileName, data, out url, out error);
            return Answer(ok, error, url);
        }

        private static string Answer(bool isSuccess, string error, string newPicUrl)
        {
            return new XElement("result", new XElement("isSuccess", isSuccess ? "true" : "false"),
                new XElement("error", error ?? ""), new XElement("newPicUrl", newPicUrl ?? "")).ToString();
        }
    }
}
