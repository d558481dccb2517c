/*
 * Maps a content type to a new upload task: product, order or complaint information. Each call
 * builds a fresh object, the sysInfo argument is never read, and any other content type returns
 * null to the caller.
 */
using NetShopEngine;
using NetShopClientService;
using OperateUtil;
using NetShopClientDTO;
using DataUtil;
using CommonUtil;
using System.Windows.Forms;
using Config = OperateUtil.OperateConfig;

namespace NetShopClientPresenter
{
    /// <summary>
    /// 上传任务工厂类
    /// </summary>
    public class UploadTaskFactory
    {
        /// <summary>
        /// 获取上传任务
        /// </summary>
        /// <param name="contentType"></param>
        /// <param name="sysInfo"></param>
        /// <returns></returns>
        public static IUploadTask GetUploadTask(ContentTypeEnum contentType, SysInfoEnum sysInfo)
        {
            ContentTypeEnum cType = contentType;
            switch (cType)
            {
                case ContentTypeEnum.ProductInfo:
                    return new UploadTaskofProductOpe();
                case ContentTypeEnum.OrderInfo:
                    return new UploadTaskofOrderOpe();
                case ContentTypeEnum.Complain:
                    return new UploadTaskofComplainOpe();
                default:
                    return null;
            }
        }
    }
}
