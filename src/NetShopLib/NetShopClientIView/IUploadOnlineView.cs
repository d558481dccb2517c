namespace NetShopClientIView
{
    /// <summary>
    /// The browser window that runs an upload task. Both are called from the engine's thread.
    /// </summary>
    public interface IUploadOnlineView
    {
        /// <summary>
        /// The task ended: sent, failed with errMsg, or stopped (false with no message).
        /// </summary>
        void AfterUpload(bool isSuc, string errMsg);

        /// <summary>
        /// The engine works automatically (true) or waits for the user (false).
        /// </summary>
        void AutoExcSateChange(bool autoExcState);
    }
}
