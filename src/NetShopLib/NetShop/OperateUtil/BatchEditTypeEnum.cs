namespace NetShop.OperateUtil
{
    /// <summary>
    /// What a batch edit of products changes; the name of each member is also the progress code
    /// (ExcCode) that saves it.
    /// </summary>
    public enum BatchEditTypeEnum
    {
        /// <summary>
        /// 标题
        /// </summary>
        Title,

        /// <summary>
        /// 价格 (with the prices of the sell properties)
        /// </summary>
        Price,

        /// <summary>
        /// 库存
        /// </summary>
        Nums,

        /// <summary>
        /// 描述
        /// </summary>
        Description,

        /// <summary>
        /// 售后说明
        /// </summary>
        AfterSale,

        /// <summary>
        /// 类目属性 (per platform)
        /// </summary>
        PrdProperty
    }
}
