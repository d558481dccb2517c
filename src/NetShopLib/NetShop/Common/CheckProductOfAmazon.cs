using System.Collections.Generic;
using DataUtil;

namespace NetShop.Common
{
    /// <summary>
    /// The required fields of an Amazon product: those of every platform, its Amazon details and
    /// its search keywords.
    /// </summary>
    public class CheckProductOfAmazon
    {
        /// <summary>
        /// invalidReason: what was already found, the new reasons follow it; the result is joined by
        /// split. pictures null: not looked at.
        /// </summary>
        public string CheckAll(Entity item, Entity amazon_sp_item, Entity amazon_sp_ItemWarranty, Entity amazon_sp_itemWarnings,
            Entity amazon_sp_itemKeyWords, Dictionary<int, string> pictures, string content, string invalidReason, string split)
        {
            List<string> reasons = new List<string>();
            if (!string.IsNullOrEmpty(invalidReason))
            {
                reasons.Add(invalidReason);
            }
            reasons.AddRange(CheckProductOfPlatform.CheckBasic(item, pictures, content));
            if (amazon_sp_item == null)
            {
                reasons.Add("亚马逊商品信息未填写");
            }
            if (amazon_sp_itemKeyWords == null)
            {
                reasons.Add("搜索关键字未填写");
            }
            return string.Join(split, reasons);
        }
    }
}
