namespace NetShop.Client.Domain
{
    /// <summary>
    /// The state of a shop's sync download (sys_synchData.state).
    /// </summary>
    public enum SynchStateEnum
    {
        Closed = 0,
        Open = 1,
        /// <summary>
        /// The platform no longer keeps the sync download.
        /// </summary>
        Expired = 2
    }
}
