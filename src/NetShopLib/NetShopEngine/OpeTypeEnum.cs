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
        Upload = 1
    }
}
