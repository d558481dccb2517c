namespace NetShopClientDTO
{
    /// <summary>
    /// The presenters' name for a product chosen on the duplicate screen.
    /// </summary>
    public class CheckPicRsltDTO : NetShop.Client.DTO.CheckPicRsltDTO
    {
    }
}
