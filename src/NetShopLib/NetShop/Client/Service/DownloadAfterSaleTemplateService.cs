namespace NetShop.Client.Service
{
    /// <summary>
    /// A shop's after-sale templates, taken from its platform (collection "afterSaleTemplates":
    /// id, sellerId, name) into sys_afterSaleTpl (code the platform's id).
    /// </summary>
    public class DownloadAfterSaleTemplateService : BaseService
    {
        /// <summary>
        /// Replaces the shop's templates with those its platform holds for its seller; gives their
        /// number.
        /// </summary>
        public int DownloadAfterSaleTemplate(int shopId)
        {
            return DownloadShipTemplateService.DownloadShopRecords(GetShopEntityByShopId(shopId), "afterSaleTemplates", "sys_afterSaleTpl", (e, t) =>
            {
                e["code"] = (string)t["id"];
                e["name"] = (string)t["name"];
            });
        }
    }
}
