/*
 * Uploads one picture into a shop's Taobao picture space and relays picture-move job records to a
 * remote service. MovePhoto checks the target directory, shrinks oversize data, uploads it, and
 * sorts failures into counted ones and a full-space alarm; GetDirId applies the same directory
 * check on its own. The two job methods each reset the static TopPicMoveService.Domain from
 * configuration before calling it. All methods share one lazily created image-space controller.
 */
using System;
using Sszg.ApiClient.TopPicMove;
using NetShop.OperateUtil;
using NetShop.Common;
using CommonUtil;
using NetShop.OperateUtil.Top;
using Sszg.ApiClient;
using System.Web;

namespace NetShop.Client.Controller.Product
{
    public class TaobaoPhotoMove
    {
        private static UploadImageSpaceController _uploadImageSpaceController;
        /// <summary>
        /// Created on first use and then shared by every static method; nothing resets it.
        /// </summary>
        private static UploadImageSpaceController ImageSpaceController { 
            get
            {
                if (_uploadImageSpaceController == null)
                {
                    _uploadImageSpaceController = new UploadImageSpaceController();
                }
                return _uploadImageSpaceController;
            }
        }

        /// <summary>
        /// 迁移图片
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="dirId"></param>
        /// <param name="picData"></param>
        /// <param name="pictureFullName"></param>
        /// <param name="shopSign"></param>
        /// <param name="timeOut"></param>
        /// <param name="notFind"></param>
        /// <param name="newUrl"></param>
        /// <returns></returns>
        public static bool MovePhoto(int shopId, string dirId, byte[] picData, string pictureFullName, string shopSign, ref int timeOut, ref int notFind, out string newUrl, out bool urgentErrOccor, out string urgentErrInfo)
        {
            newUrl = string.Empty; // 上传成功的情况下返回新图片的网络地址
            urgentErrOccor = false; // 淘宝空间没了
            urgentErrInfo = string.Empty; 
            //根据图片空间名获取图片空间id
            if (!ImageSpaceController.GetTaoBaoImgSortExist(shopId, DataConvert.ToLong(dirId)))
                dirId = "0";

            TaobaoUploadPicture api_up_pic = new TaobaoUploadPicture();
            string errInfo = string.Empty;
            // 检查文件大小限制
            if (picData.Length > 3 * 1024 * 1024)
            {
                // Data over 3 * 1024 * 1024 = 3145728 bytes is recompressed toward that limit
                // before upload; smaller data goes up unchanged.
                picData = ImageCompress.CompressImageByData(picData, 3 * 1024 * 1024, newUrl);
            }
            bool result = api_up_pic.UploadPicture(shopId, DataConvert.ToLong(dirId), picData, pictureFullName, null, out newUrl, out errInfo);
            if (!result)
            {
                // Only errors whose text contains one of the two space-full markers raise the
                // urgent flag. Every failed upload, flagged or not, adds one to timeOut.
                if (!string.IsNullOrEmpty(errInfo))  // 图片空间已满
                {
                    if (errInfo.Contains("容量不足") || errInfo.Contains("PICTURE_OVER_AVAILSPACE"))
                    {
                        urgentErrOccor = true;
                        urgentErrInfo = "淘宝图片空间已满，请扩容图片空间";
                    }
                }
                timeOut += 1;
            }

            return result;
        }

        /// <summary>
        /// 获取图片空间目录ID，目录不存在时返回"0"
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="dirId"></param>
        /// <returns></returns>
        public static string GetDirId(int shopId, string dirId)
        { 
            //根据图片空间名获取图片空间id
            if (!ImageSpaceController.GetTaoBaoImgSortExist(shopId, DataConvert.ToLong(dirId)))
                dirId = "0";
            // Returns the given id when the image-space controller reports that it exists for the
            // shop, and "0" otherwise; MovePhoto applies the same fallback before uploading.
            return dirId;
        }

        public static Sszg.ApiClient.TopPicMove.SavePicUploadInfoResponse SavePicUploadInfo(string oldDesc, long picCategoryId, bool autoClearFailPic, bool isMoveweiboPicStr, string session)
        {
            // Domain is static, so it is set from configuration right before each call rather than
            // once; GetPicUploadInfo does the same.
            TopPicMoveService.Domain = AppConfig.GetConfig("AppConfig", "SvrUrl", "PicMove");
            return TopPicMoveService.SavePicUploadInfo(oldDesc, picCategoryId, autoClearFailPic, isMoveweiboPicStr, session);
        }

        public static Sszg.ApiClient.TopPicMove.GetPicUploadInfoResponse GetPicUploadInfo(int picUploadId)
        {
            TopPicMoveService.Domain = AppConfig.GetConfig("AppConfig", "SvrUrl", "PicMove");
            return TopPicMoveService.GetPicUploadInfo(picUploadId);
        }
    }
}
