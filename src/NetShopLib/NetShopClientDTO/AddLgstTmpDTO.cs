namespace NetShopClientDTO
{
    /// <summary>
    /// The presenters' name for a new courier-bill template.
    /// </summary>
    public class AddLgstTmpDTO : NetShop.Client.DTO.AddLgstTmpDTO
    {
    }
}
