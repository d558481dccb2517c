using System.Data;

namespace NetShopClientIView
{
    /// <summary>
    /// The picture move screen as its presenter sees it: the picture space's folders, the chosen
    /// one, the move information, the list of messages and the progress.
    /// </summary>
    public interface IPhotoMoveView
    {
        /// <summary>
        /// Shows the folders (columns directoryId and directoryName).
        /// </summary>
        void BindDirectory(DataTable dt);

        /// <summary>
        /// The chosen folder's id.
        /// </summary>
        int GetDirectoryId();

        void SetMoveInfo(string info);

        void AddInfoItem(string info);

        void SetMaxProgress(int max);

        void SetProgressBar(int value);

        void SetStateInfo(string info);

        /// <summary>
        /// The move can be started again.
        /// </summary>
        void SetMoveEnable();

        /// <summary>
        /// The estimate can be started again.
        /// </summary>
        void SetSizeOfEnable();
    }
}
