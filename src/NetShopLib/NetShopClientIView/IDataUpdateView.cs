namespace NetShopClientIView
{
    /// <summary>
    /// The window of the data fix-up after an update.
    /// </summary>
    public interface IDataUpdateView
    {
    }
}
