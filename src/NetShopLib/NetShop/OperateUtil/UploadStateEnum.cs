namespace NetShop.OperateUtil
{
    /// <summary>
    /// The state of a queued upload task (sys_uploadTaskDetail.uploadState).
    /// </summary>
    public enum UploadStateEnum
    {
        WaitUpload = 1,
        /// <summary>
        /// 未开始: made, waiting to be started (the task list's and the details' names).
        /// </summary>
        RUNNING_WAIT = WaitUpload,
        未开始 = WaitUpload,
        /// <summary>
        /// Started: waiting for its turn or being sent.
        /// </summary>
        UPLOADWAIT = 2,
        RUNNING = UPLOADWAIT,
        正常完结中 = UPLOADWAIT,
        /// <summary>
        /// 上传成功
        /// </summary>
        Success = 3,
        /// <summary>
        /// 上传失败, with the message of the failure (uploadFailMsg)
        /// </summary>
        Failed = 4,
        /// <summary>
        /// 用户停止
        /// </summary>
        MANUALWPAUSE = 5,
        用户停止 = MANUALWPAUSE,
        /// <summary>
        /// 暂停: held back for a while, as a started task
        /// </summary>
        TEMPORARYPAUSE = 6
    }
}
