namespace NetShop.OperateUtil
{
    /// <summary>
    /// What a batch edit of QQ buy products changes; the name of each member is also the progress
    /// code (ExcCode) that saves it.
    /// </summary>
    public enum QQBatchEditTypeEnum
    {
        /// <summary>
        /// 标题
        /// </summary>
        Title,

        /// <summary>
        /// 价格
        /// </summary>
        Price,

        /// <summary>
        /// 描述
        /// </summary>
        Description,

        /// <summary>
        /// 类目属性
        /// </summary>
        Property
    }
}
