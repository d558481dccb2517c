namespace NetShopClientDTO
{
    /// <summary>
    /// The answer to the notice that chosen products could not be added: don't show it again.
    /// </summary>
    public class AddSpecificProductFailDTO
    {
        public bool NotShowAgain { get; set; }
    }
}
