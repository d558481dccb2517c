namespace OperateUtil.PhotoSpaceService
{
    /// <summary>
    /// The presenters' name for the picture space's service.
    /// </summary>
    public class PhotoService : NetShop.OperateUtil.PhotoSpaceService.PhotoService
    {
    }
}
