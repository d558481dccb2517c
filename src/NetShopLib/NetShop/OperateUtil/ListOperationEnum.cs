namespace NetShop.OperateUtil
{
    /// <summary>
    /// A change of a product waiting to be sent to its platform (sp_listOperation.operationType).
    /// </summary>
    public enum ListOperationEnum
    {
        /// <summary>
        /// 不处理: nothing to send
        /// </summary>
        不处理 = 0,

        /// <summary>
        /// 上架
        /// </summary>
        OnSale = 1,

        /// <summary>
        /// 下架
        /// </summary>
        InStock = 2,

        /// <summary>
        /// 新增: a product not yet on its platform
        /// </summary>
        Add = 3,

        /// <summary>
        /// 修改
        /// </summary>
        Edit = 4,

        /// <summary>
        /// The same under the picture move's name: a changed description goes out.
        /// </summary>
        Update = Edit,

        /// <summary>
        /// 删除
        /// </summary>
        Delete = 5,

        /// <summary>
        /// 其他: any other handling, nothing of its own to send (the Pinju list's name)
        /// </summary>
        其他 = 不处理,

        /// <summary>
        /// The same under the QQ buy list's name.
        /// </summary>
        None = 不处理,

        /// <summary>
        /// The product's latest information goes out to its platform (a QQ buy batch edit): a change.
        /// </summary>
        Out = Edit
    }
}
