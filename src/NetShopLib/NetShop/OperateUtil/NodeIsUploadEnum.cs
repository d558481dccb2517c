namespace NetShop.OperateUtil
{
    /// <summary>
    /// Whether a change of a product was sent to its platform (sp_listOperation.isUpload).
    /// </summary>
    public enum NodeIsUploadEnum
    {
        /// <summary>
        /// 未上传: waiting to be sent
        /// </summary>
        No = 0
    }
}
