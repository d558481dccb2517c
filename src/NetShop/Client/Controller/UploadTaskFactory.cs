/*
 * Picks the IUploadTask implementation for a task manager upload by its content type, creating a
 * new task object on each call.
 */
namespace NetShop.Client.Controller
{
    /// <summary>
    /// 根据任务管理器中上传请求内容类型获取上传任务
    /// </summary>
    public class UploadTaskFactory
    {
        public static IUploadTask GetUploadTask(NetShopEngine.ContentTypeEnum contentType,NetShopEngine.SysInfoEnum sysInfo)
        {
            switch (contentType)
            {
                case NetShopEngine.ContentTypeEnum.ProductOpe:
                    return new UploadTaskofProductOpe();
                case NetShopEngine.ContentTypeEnum.OrderOpe:
                    return new UploadTaskofOrderOpe();
                case NetShopEngine.ContentTypeEnum.ComplaintOpe:
                    return new UploadTaskofComplainOpe();
                default:
                    // Any content type other than product, order or complaint gives null, so
                    // callers must check for it.
                    return null;

            }
        }
    }
}
