namespace NetShop.Client.DTO
{
    /// <summary>
    /// A download task of a shop (sys_downloadTask) with its conditions: those of a product task
    /// (sys_downloadPrdCondition) or of an order task (sys_downloadOrderCondition). An empty
    /// condition takes every record.
    /// </summary>
    public class DownloadTaskDTO
    {
        /// <summary>
        /// The task's id; 0 before it is saved.
        /// </summary>
        public int Id { get; set; }

        public int ShopId { get; set; }

        /// <summary>
        /// What is downloaded: 1 products, 2 orders.
        /// </summary>
        public int ContentType { get; set; }

        /// <summary>
        /// A shop category (sys_shopSort id) the products stand in; 0 for all.
        /// </summary>
        public int ShopSortId { get; set; }

        /// <summary>
        /// The products' state on the platform (onsale, instock; "bbzt").
        /// </summary>
        public string ProductState { get; set; }

        /// <summary>
        /// Shop-window recommended products only ("true") or the others ("false"; "tjbb").
        /// </summary>
        public string IsRmd { get; set; }

        /// <summary>
        /// The orders' state by the platform's code ("ddzt").
        /// </summary>
        public string OrderState { get; set; }

        /// <summary>
        /// The orders' complaint state ("tszt"); of a complaint task, the complaints' state.
        /// </summary>
        public string ComplainState { get; set; }

        /// <summary>
        /// The type of the complaints of a complaint task (its name, "tslx").
        /// </summary>
        public string ComplainType { get; set; }

        /// <summary>
        /// The orders' after-sale (refund) state ("shzt").
        /// </summary>
        public string SalesServiceState { get; set; }
    }
}
