namespace NetShopEngine
{
    /// <summary>
    /// What an engine does with an operation's data.
    /// </summary>
    public enum OpeTypeEnum
    {
        /// <summary>
        /// Sent to the shop's platform by the upload engine.
        /// </summary>
        Upload = 1,

        /// <summary>
        /// The same under the shop copy's name: made into upload tasks.
        /// </summary>
        AddToUploadTask = Upload
    }
}
