using NetShopEngine;

namespace NetShop.OperateUtil
{
    /// <summary>
    /// The folders of the shops' picture hosts that pictures are uploaded into: the Taobao picture
    /// space's categories (store pictureCategories of Taobao) and the Paipai albums (store albums of
    /// Paipai).
    /// </summary>
    public class UploadImageSpaceController
    {
        /// <summary>
        /// Whether the Taobao picture space holds the category dirId (0, the root, is no category).
        /// </summary>
        public bool GetTaoBaoImgSortExist(int shopId, long dirId)
        {
            return dirId > 0 && PlatformApi.Get("Taobao", "pictureCategories", dirId) != null;
        }

        /// <summary>
        /// Whether the Paipai album dirId exists.
        /// </summary>
        public bool GetPaipaiImgSortExist(int shopId, string dirId)
        {
            return !string.IsNullOrEmpty(dirId) && PlatformApi.Get("Paipai", "albums", dirId) != null;
        }
    }
}
