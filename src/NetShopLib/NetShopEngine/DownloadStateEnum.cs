namespace NetShopEngine
{
    /// <summary>
    /// The state of a download task (sys_downloadTask.state, upper-case names) and of each record
    /// it takes (sys_downloadTaskDetail.state); the shown names are the sys_sysEnum rows of code
    /// "xzzt".
    /// </summary>
    public enum DownloadStateEnum
    {
        /// <summary>
        /// 新建: made, its records not listed yet
        /// </summary>
        INIT = 0,

        /// <summary>
        /// 等待: waits for the download engine
        /// </summary>
        WAIT = 1,

        /// <summary>
        /// 正在下载
        /// </summary>
        RUNING = 2,

        /// <summary>
        /// 正在停止: the engine stops after the record in hand
        /// </summary>
        STOPING = 3,

        /// <summary>
        /// 已停止
        /// </summary>
        STOPED = 4,

        /// <summary>
        /// 已暂停: the platform could not be read, or the task was deleted while it ran
        /// </summary>
        SERVER_PAUSE = 5,

        /// <summary>
        /// 已完成
        /// </summary>
        FINISH = 6,

        /// <summary>
        /// 等待下载 (a record)
        /// </summary>
        Wait = 10,

        /// <summary>
        /// 正在下载 (a record)
        /// </summary>
        Downloading = 11,

        /// <summary>
        /// 下载成功 (a record)
        /// </summary>
        AlreadyDownload = 12,

        /// <summary>
        /// 已停止 (a record)
        /// </summary>
        AlreadyStop = 13,

        /// <summary>
        /// 下载失败 (a record)
        /// </summary>
        AbortToDownload = 14
    }
}
