namespace OperateUtil
{
    /// <summary>
    /// The presenters' name for a record waiting to be uploaded.
    /// </summary>
    public class WaitUploadData : NetShop.Client.DTO.WaitUploadDataDTO
    {
    }
}
