/*
 * Uploads one picture for a shop to a Yupoo album and returns its new URL with the shop's sign
 * parameter. MovePhoto uses a new YupooUploadPicture per call, tries the upload at most twice, and
 * reports a full image space through the urgent error outputs instead of retrying.
 */
using System;
using CommonUtil;
using NetShop.OperateUtil.Yupoo;
using NetShop.OperateUtil;

namespace NetShop.Client.Controller.Product
{
    public class YupooPhotoMove
    {
        /// <summary>
        /// 图片搬家专用　图片上传控制器
        /// </summary>
        private static UploadImageSpaceController _uploadImageSpaceController;
        /// <summary>
        /// Created on first access and then reused for all later accesses through this static
        /// field.
        /// </summary>
        private static UploadImageSpaceController ImageSpaceController
        {
            get
            {
                if (null == _uploadImageSpaceController)
                {
                    _uploadImageSpaceController = new UploadImageSpaceController();
                }
                return _uploadImageSpaceController;
            }
        }

        /// <summary>
        /// 上传图片
        /// </summary>
        /// <param name="dirId"></param>
        /// <param name="picData"></param>
        /// <param name="pictureFullName"></param>
        /// <param name="newUrl"></param>
        public static bool MovePhoto(string dirId, byte[] picData, string pictureFullName, string shopSign, ref int timeOut, ref int notFind, out string newUrl, out bool urgentErrOccor, out string urgentErrInfo)
        {
            // All out values get defaults first, so the caller always gets an empty URL and no
            // urgent error when nothing else sets them.
            newUrl = string.Empty; //后续搬家操作需使用该参数，表示上传又拍图片的返回地址
            urgentErrOccor = false;
            urgentErrInfo = string.Empty;
            YupooUploadPicture uploader = new YupooUploadPicture();
            if (string.IsNullOrEmpty(dirId))
            {
                // With no directory given, the album comes from the uploader and this call uses it
                // as the target.
                dirId = uploader.GetYupooAblum();
            }

            string errCode = string.Empty;
            //上传图片，最多尝试2次

            //第一次
            bool isSucc = uploader.UploadPicture(dirId, pictureFullName, picData, pictureFullName, out newUrl, out errCode);
            // One retry for any failure except code "6"; the retry's result and outputs replace
            // those of the first try.
            if (!isSucc && errCode != "6")
            {
                //又拍图片空间满的错误没有必要重试，其它情况请保存重试
                //第二次
                isSucc = uploader.UploadPicture(dirId, pictureFullName, picData, pictureFullName, out newUrl, out errCode);
            }
            else if (errCode == "6")
            {
                // This branch looks only at the first attempt's code and does not retry; it sets
                // the urgent flag and message and leaves isSucc false.
                urgentErrOccor = true;
                urgentErrInfo = "当前又拍图片空间已满，请清理又拍图片空间的图片后再继续图片搬家。" + Environment.NewLine + "(您也可以到又拍图片官网上去订购VIP服务，升级图片空间容量。)";
            }

            // The URL is only rewritten after a successful upload with a non-empty address;
            // otherwise newUrl is returned as the uploader set it.
            if (isSucc && !string.IsNullOrEmpty(newUrl))
            {
                //去掉图片地址中的分享参数地址
                newUrl = UrlUtil.RemoveParmFromUrl(newUrl, "sign");

                //加入该店铺分享地址
                newUrl = UrlUtil.AddParmToUrl(newUrl, "sign", shopSign);
            }

            return isSucc;
        }
    }
}
