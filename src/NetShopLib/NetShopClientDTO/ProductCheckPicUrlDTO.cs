namespace NetShopClientDTO
{
    /// <summary>
    /// The presenters' name for NetShop.Client.DTO.ProductCheckPicUrlDTO.
    /// </summary>
    public class ProductCheckPicUrlDTO : NetShop.Client.DTO.ProductCheckPicUrlDTO
    {
    }
}
