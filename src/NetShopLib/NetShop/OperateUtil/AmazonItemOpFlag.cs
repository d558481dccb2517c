namespace NetShop.OperateUtil
{
    /// <summary>
    /// The part of an Amazon product's data that a recorded change sends (sp_listOperation.dataPart).
    /// </summary>
    public enum AmazonItemOpFlag
    {
        /// <summary>
        /// The latest information of the product, waiting to be posted.
        /// </summary>
        Pending = 0
    }
}
