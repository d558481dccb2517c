using System;
using NetShop.OperateUtil.Sszg;
using NetShopEngine;
using Newtonsoft.Json.Linq;

namespace NetShop.OperateUtil.Paipai
{
    /// <summary>
    /// The Paipai albums of a shop (store albums of Paipai): uploading a picture into one, and
    /// making a new one.
    /// </summary>
    public class PaipaiUploadPicture
    {
        /// <summary>
        /// Uploads the picture into the album dirId ("根目录": no album). False with the album's
        /// message when it refuses.
        /// </summary>
        public bool UploadPicture(int shopId, string dirId, byte[] data, string fileName, out string newUrl, out string errCode, out string errorMessage)
        {
            errCode = string.Empty;
            bool ok = PictureHost.Upload(PictureHost.SiteUrl(PhotoSpaceTypeEnum.Paipai), dirId == "根目录" ? "" : dirId, fileName, data, out newUrl, out errorMessage);
            if (!ok)
            {
                errCode = "1";
            }
            return ok;
        }

        /// <summary>
        /// Makes a new album and gives its id.
        /// </summary>
        public string CreateNewAlbumDir(int shopId)
        {
            JObject album = PlatformApi.Post("Paipai", "albums", new { name = "图片搬家" + DateTime.Now.ToString("yyyyMMddHHmmss") });
            return (string)album["id"];
        }
    }
}
