namespace NetShop.OperateUtil
{
    /// <summary>
    /// The state of a queued upload task (sys_uploadTaskDetail.uploadState).
    /// </summary>
    public enum UploadStateEnum
    {
        WaitUpload = 1
    }
}
