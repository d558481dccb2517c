namespace NetShopClientDTO
{
    /// <summary>
    /// The presenters' name for a courier bill.
    /// </summary>
    public class LogisiticsBillDetailDTO : NetShop.Client.DTO.LogisiticsBillDetailDTO
    {
    }
}
