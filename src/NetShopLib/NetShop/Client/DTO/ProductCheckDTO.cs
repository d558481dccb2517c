namespace NetShop.Client.DTO
{
    /// <summary>
    /// The state of a product check, carried by NewEventArgs.
    /// </summary>
    public class ProductCheckDTO
    {
    }
}
