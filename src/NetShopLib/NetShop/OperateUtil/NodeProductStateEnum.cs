namespace NetShop.OperateUtil
{
    /// <summary>
    /// The node of a shop's product list that the user looks at.
    /// </summary>
    public enum NodeProductStateEnum
    {
        /// <summary>
        /// 全部商品 (not in the recycle bin)
        /// </summary>
        All = 0,

        /// <summary>
        /// 出售中
        /// </summary>
        OnSale = 1,

        /// <summary>
        /// 仓库中
        /// </summary>
        InStock = 2,

        /// <summary>
        /// 回收站
        /// </summary>
        OnRecycleBin = 3,

        /// <summary>
        /// 已上传: the products that are on their platform (they have an online id)
        /// </summary>
        Published = 4,

        /// <summary>
        /// The recycle bin under the name of the Pinju list.
        /// </summary>
        已删除 = OnRecycleBin,

        /// <summary>
        /// The products on the platform under the name of the QQ buy list.
        /// </summary>
        已上传 = Published,

        /// <summary>
        /// The products on the platform under the name of the Amazon list.
        /// </summary>
        PublishedList = Published
    }
}
