using NetShop.OperateUtil.Sszg;

namespace NetShop.OperateUtil.Top
{
    /// <summary>
    /// The Taobao picture space of a shop: what remains of it, and uploading a picture into one of
    /// its categories.
    /// </summary>
    public class TaobaoUploadPicture
    {
        /// <summary>
        /// Whether the picture space has room left.
        /// </summary>
        public bool GetRemainingSpace(int shopId)
        {
            long maxSize, remainSize;
            PictureHost.GetSpace(PictureHost.SiteUrl(PhotoSpaceTypeEnum.Taobao), out maxSize, out remainSize);
            return remainSize > 0;
        }

        /// <summary>
        /// Uploads the picture into the category dirId (0: the root). False with the space's
        /// message in errInfo when it refuses.
        /// </summary>
        public bool UploadPicture(int shopId, long dirId, byte[] data, string fileName, string title, out string newUrl, out string errInfo)
        {
            return PictureHost.Upload(PictureHost.SiteUrl(PhotoSpaceTypeEnum.Taobao), dirId > 0 ? dirId.ToString() : "", fileName, data, out newUrl, out errInfo);
        }
    }
}
