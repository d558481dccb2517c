/*
 * Reads an order's products with their newest ratings, and rates the order through the inherited
 * Appraise call.
 */
using System.Collections.Generic;
using System.Linq;
using DataUtil;
using NetShopClientDTO;

namespace NetShopClientService
{
    /// <summary>
    /// Rates one order.
    /// </summary>
    public class AppraiseService : NetShop.Client.Service.OrderBatchAppraiseService
    {
        /// <summary>
        /// The order's products, each with its latest rating.
        /// </summary>
        public IList<Entity> GetappraiseProduct(AppraiseDTO dto)
        {
            // The subquery takes the highest bill_appraise id per product, so each product appears
            // once; unrated products keep null rating columns.
            return new EntityCustom().FindBySql("select p.id, p.productName, p.productSellProperty, p.price, p.nums, a.appraiseLevel, a.badReason, a.content, a.appraiseTime"
                + " from bill_orderProduct p left join bill_appraise a on a.id=(select max(id) from bill_appraise where bill_orderProduct_id=p.id)"
                + " where p.bill_order_id={0} order by p.id", dto.OrderId).Cast<Entity>().ToList();
        }

        public bool Save(AppraiseDTO dto, bool isUpload)
        {
            Appraise(dto.OrderId, dto.AppraiseLevel, dto.BadReason, dto.Content, isUpload);
            // True whenever Appraise returns; its exceptions reach the caller.
            return true;
        }
    }
}
