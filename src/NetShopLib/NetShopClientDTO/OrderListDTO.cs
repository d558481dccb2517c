namespace NetShopClientDTO
{
    /// <summary>
    /// The presenters' name for a query of the order list.
    /// </summary>
    public class OrderListDTO : NetShop.Client.DTO.OrderListDTO
    {
    }
}
