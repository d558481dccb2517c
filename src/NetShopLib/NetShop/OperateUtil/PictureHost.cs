using System;
using System.IO;
using System.Text;
using NetShop.OperateUtil.Sszg;
using NetShopEngine;
using Newtonsoft.Json.Linq;

namespace NetShop.OperateUtil
{
    /// <summary>
    /// The picture hosts that the picture move uploads to: each keeps its pictures under files/ of
    /// its address and answers space/ with its capacity and what is used (bytes).
    /// </summary>
    public static class PictureHost
    {
        /// <summary>
        /// The address of the host: the picture space's setting (AppConfig/SvrUrl/PhotoSpace) or the
        /// site's (AppConfig/Remote/Taobao, Paipai, Yupoo, Zcm).
        /// </summary>
        public static string SiteUrl(PhotoSpaceTypeEnum spaceType)
        {
            switch (spaceType)
            {
                case PhotoSpaceTypeEnum.Taobao: return PlatformApi.SiteUrl("Taobao");
                case PhotoSpaceTypeEnum.Paipai: return PlatformApi.SiteUrl("Paipai");
                case PhotoSpaceTypeEnum.Yupoo: return PlatformApi.SiteUrl("Yupoo");
                case PhotoSpaceTypeEnum.Zcm: return PlatformApi.SiteUrl("Zcm");
                default:
                    string url = WebServiceFactory.PhotoSpaceUrl;
                    return url.EndsWith("/") ? url : url + "/";
            }
        }

        /// <summary>
        /// Where the host's pictures are: a picture whose address starts with it is on the host.
        /// </summary>
        public static string FilesUrl(PhotoSpaceTypeEnum spaceType)
        {
            return SiteUrl(spaceType) + "files/";
        }

        /// <summary>
        /// Stores the picture in the folder (none when empty) under a new name with the picture's
        /// extension. False with the host's message when it refuses (for instance a full space).
        /// </summary>
        public static bool Upload(string siteUrl, string folder, string fileName, byte[] data, out string url, out string error)
        {
            url = string.Empty;
            error = string.Empty;
            string ext = Path.GetExtension((fileName ?? "").Trim());
            string path = Guid.NewGuid().ToString("N") + (string.IsNullOrEmpty(ext) ? ".jpg" : ext.ToLowerInvariant());
            folder = (folder ?? "").Trim('/');
            if (folder.Length > 0)
            {
                path = Uri.EscapeDataString(folder) + "/" + path;
            }
            try
            {
                byte[] reply = PlatformApi.SendBytes("POST", siteUrl + "files/" + path, data ?? new byte[0], "application/octet-stream");
                JObject answer = JObject.Parse(Encoding.UTF8.GetString(reply));
                url = (string)answer["url"];
                return true;
            }
            catch (PlatformException ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The host's capacity, what is used and what remains, in bytes.
        /// </summary>
        public static void GetSpace(string siteUrl, out long maxSize, out long remainSize)
        {
            JObject space = (JObject)PlatformApi.Send("GET", siteUrl + "space", null);
            maxSize = (long)space["maxSize"];
            remainSize = (long)space["remainSize"];
        }
    }
}
