namespace NetShop.Client.DTO
{
    /// <summary>
    /// The state of a description picture as the checks save it.
    /// </summary>
    public enum PictureState
    {
        Normal = 1,
        Unable = 2
    }
}
