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
        OnRecycleBin = 3
    }
}
