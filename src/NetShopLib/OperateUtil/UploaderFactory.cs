using NetShopEngine;

namespace OperateUtil
{
    public static class UploaderFactory
    {
        /// <summary>
        /// The uploader of the shop's platform.
        /// </summary>
        public static BaseUploader GetUploaderByShopId(int shopId)
        {
            return new BaseUploader(SysInfoGetter.GetSysInfo(ShopGetter.GetShopById(shopId).GetInt("sysId")));
        }
    }
}
