namespace NetShopClientIView
{
    /// <summary>
    /// The window of the move of the old store's tables.
    /// </summary>
    public interface IDataMoveView
    {
        int ProgressBarMaximum { set; }
        int ProgressPersenter { set; }
        string ProgressMsg { set; }
        /// <summary>
        /// Starts the move on a BackgroundWorker that the presenter's handlers serve.
        /// </summary>
        void DoMoveData();
        void CloseForm(string msg);
    }
}
