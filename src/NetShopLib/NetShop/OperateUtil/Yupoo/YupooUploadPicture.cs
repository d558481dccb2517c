using System.Linq;
using NetShop.OperateUtil.Sszg;
using NetShopEngine;

namespace NetShop.OperateUtil.Yupoo
{
    /// <summary>
    /// The Yupoo albums (store albums of Yupoo) and uploading a picture into one.
    /// </summary>
    public class YupooUploadPicture
    {
        /// <summary>
        /// The first album of the account, "" when it has none.
        /// </summary>
        public string GetYupooAblum()
        {
            var album = PlatformApi.Query("Yupoo", "albums", null).FirstOrDefault();
            return album == null ? string.Empty : (string)album["id"];
        }

        /// <summary>
        /// Uploads the picture into the album (none when empty). errCode is "6" when the space is
        /// full and "1" when the upload failed otherwise.
        /// </summary>
        public bool UploadPicture(string albumId, string title, byte[] data, string fileName, out string newUrl, out string errCode)
        {
            string error;
            errCode = string.Empty;
            if (PictureHost.Upload(PictureHost.SiteUrl(PhotoSpaceTypeEnum.Yupoo), albumId, fileName, data, out newUrl, out error))
            {
                return true;
            }
            errCode = error.Contains("容量不足") ? "6" : "1";
            return false;
        }
    }
}
