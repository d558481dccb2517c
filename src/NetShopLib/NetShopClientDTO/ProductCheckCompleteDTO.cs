namespace NetShopClientDTO
{
    /// <summary>
    /// The presenters' name for NetShop.Client.DTO.ProductCheckCompleteDTO.
    /// </summary>
    public class ProductCheckCompleteDTO : NetShop.Client.DTO.ProductCheckCompleteDTO
    {
    }
}
