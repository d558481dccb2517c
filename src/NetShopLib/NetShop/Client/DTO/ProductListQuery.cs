using NetShop.OperateUtil;

namespace NetShop.Client.DTO
{
    /// <summary>
    /// What the product list shows: a shop's products of one node and shop category, one page.
    /// The service sets TotalCount and PageCount.
    /// </summary>
    public class ProductListQuery
    {
        public ProductListQuery()
        {
            PageIndex = 1;
            PageSize = 20;
        }

        public int ShopId { get; set; }
        public NodeProductStateEnum NodeState { get; set; }
        /// <summary>
        /// A shop category (sys_shopSort id); 0 for all.
        /// </summary>
        public int ShopSortId { get; set; }
        /// <summary>
        /// Part of the product name; empty for all.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The page to show, from 1.
        /// </summary>
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public int TotalCount { get; set; }
        public int PageCount { get; set; }
    }
}
