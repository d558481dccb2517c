namespace NetShopClientDTO
{
    /// <summary>
    /// The presenters' name for the category property value of a batch edit.
    /// </summary>
    public class EditSortPropertyDTO : NetShop.Client.DTO.EditSortPropertyDTO
    {
    }
}
