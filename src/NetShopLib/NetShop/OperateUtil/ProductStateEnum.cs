namespace NetShop.OperateUtil
{
    /// <summary>
    /// The sale state of a product on its platform (sp_item.state).
    /// </summary>
    public enum ProductStateEnum
    {
        /// <summary>
        /// 未上架: not put on sale yet
        /// </summary>
        未上架 = 0,

        /// <summary>
        /// 出售中
        /// </summary>
        出售中 = 1,

        /// <summary>
        /// 仓库中
        /// </summary>
        仓库中 = 2,

        /// <summary>
        /// 亚马逊审核未通过: Amazon refused the product
        /// </summary>
        AmazonReject = -1
    }
}
