using System.Data;
using DataUtil;

namespace NetShopClientIView
{
    /// <summary>
    /// The duplicate products screen: groups of products with the same name or seller code, the
    /// products of one group with their pictures, and the product kept or merged.
    /// </summary>
    public interface ICheckSameNameRsltView
    {
        /// <summary>
        /// One page of groups and the number of groups in all.
        /// </summary>
        void AfterGridViewBing(DataTable data, int total);

        void AfterSameNameGridViewBing(DataTable products, DataTable historyImg);

        /// <summary>
        /// The product after a merge, a choice or a delete; null when there was none.
        /// </summary>
        void AfterMergeData(Entity product);

        void AfterGetProductInfo(Entity product, string prdId);
    }
}
