namespace NetShop.OperateUtil.Sszg
{
    /// <summary>
    /// The picture hosts that a product's description pictures can be moved to (the picture move's
    /// SpaceValue). Taobao and Paipai carry the id of their platform.
    /// </summary>
    public enum PhotoSpaceTypeEnum
    {
        /// <summary>
        /// 图片空间: the program's own picture space (AppConfig/SvrUrl/PhotoSpace)
        /// </summary>
        Dream = 0,

        /// <summary>
        /// 淘宝图片空间
        /// </summary>
        Taobao = 1,

        /// <summary>
        /// 拍拍相册
        /// </summary>
        Paipai = 2,

        /// <summary>
        /// 又拍相册
        /// </summary>
        Yupoo = 3,

        /// <summary>
        /// 展厅相册
        /// </summary>
        Zcm = 4
    }
}
