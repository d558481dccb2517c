using System.Collections.Generic;
using DataUtil;

namespace NetShop.Common
{
    /// <summary>
    /// The required fields of a product of Taobao, Paipai or Pinju: title, price, stock, main
    /// picture, description, platform category and location.
    /// </summary>
    public class CheckProductOfPlatform : Client.Common.ICheckProduct
    {
        public string CheckAll(Entity item, Dictionary<int, string> pictures, string content, string split)
        {
            List<string> reasons = CheckBasic(item, pictures, content);
            if (item.GetInt("spSortId") <= 0)
            {
                reasons.Add("类目未选择");
            }
            if (string.IsNullOrWhiteSpace(item.GetString("province")))
            {
                reasons.Add("所在地未填写");
            }
            return string.Join(split, reasons);
        }

        /// <summary>
        /// What every platform requires. pictures null: not looked at.
        /// </summary>
        internal static List<string> CheckBasic(Entity item, Dictionary<int, string> pictures, string content)
        {
            List<string> reasons = new List<string>();
            if (string.IsNullOrWhiteSpace(item.GetString("name")))
            {
                reasons.Add("标题未填写");
            }
            if (item.GetDecimal("price") <= 0)
            {
                reasons.Add("价格未填写");
            }
            if (item.GetInt("nums") <= 0)
            {
                reasons.Add("数量未填写");
            }
            if (pictures != null && pictures.Count == 0)
            {
                reasons.Add("主图未上传");
            }
            if (string.IsNullOrWhiteSpace(content))
            {
                reasons.Add("描述未填写");
            }
            return reasons;
        }
    }
}
