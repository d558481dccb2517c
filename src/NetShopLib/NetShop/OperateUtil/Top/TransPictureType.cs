namespace NetShop.OperateUtil.Top
{
    /// <summary>
    /// The platform whose picture space a picture is sent to.
    /// </summary>
    public enum TransPictureType
    {
        /// <summary>
        /// QQ网购, for its sync
        /// </summary>
        QQBuySyn
    }
}
