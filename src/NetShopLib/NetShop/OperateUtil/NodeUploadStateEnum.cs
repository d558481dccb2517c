namespace NetShop.OperateUtil
{
    /// <summary>
    /// The node of the upload task list that the user looks at.
    /// </summary>
    public enum NodeUploadStateEnum
    {
        /// <summary>
        /// 全部
        /// </summary>
        All = 0,

        /// <summary>
        /// 未上传: not sent yet (made, started, stopped)
        /// </summary>
        未上传 = 1,

        /// <summary>
        /// 上传成功
        /// </summary>
        上传成功 = 2,

        /// <summary>
        /// 上传失败
        /// </summary>
        上传失败 = 3
    }
}
