namespace NetShopClientDTO
{
    /// <summary>
    /// The presenters' name for NetShop.Client.DTO.ProductFiterDTO.
    /// </summary>
    public class ProductFiterDTO : NetShop.Client.DTO.ProductFiterDTO
    {
    }
}
