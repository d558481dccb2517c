namespace NetShopClientService
{
    /// <summary>
    /// The presenters' name for the addresses as text.
    /// </summary>
    public class DeliveryAddressService : NetShop.Client.Service.DeliveryAddressService
    {
    }
}
