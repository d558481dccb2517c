namespace NetShop.OperateUtil.Top
{
    /// <summary>
    /// What a product picture is for.
    /// </summary>
    public enum ImageType
    {
        /// <summary>
        /// 主图: a picture of the product's picture list
        /// </summary>
        MainPicture
    }
}
