namespace NetShopClientIView
{
    /// <summary>
    /// The notice that chosen products could not be added.
    /// </summary>
    public interface IAddSpecificProductFailView
    {
        void AfterCommit();
    }
}
