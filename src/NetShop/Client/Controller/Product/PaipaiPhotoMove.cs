/*
 * Uploads one picture into a Paipai album folder, returns whether it succeeded and passes back the
 * new picture URL. A missing folder falls back to the root, large images are compressed first, and
 * on success the URL's sign parameter is replaced with the shop's. On failure, certain error
 * values either trigger a new album folder and one retry, or set urgentErrOccor with a message for
 * the user. Every failed call adds one to timeOut.
 */
using NetShop.Common;
using NetShop.OperateUtil;
using NetShop.OperateUtil.Paipai;
using System;
namespace NetShop.Client.Controller.Product
{
    public class PaipaiPhotoMove
    {
        private static NetShop.OperateUtil.UploadImageSpaceController _uploadImageSpaceController;
        /// <summary>
        /// Created on first access and then shared by all calls through the static field.
        /// </summary>
        private static NetShop.OperateUtil.UploadImageSpaceController ImageSpaceController
        {
            get
            {
                if (_uploadImageSpaceController == null)
                {
                    _uploadImageSpaceController = new NetShop.OperateUtil.UploadImageSpaceController();
                }
                return PaipaiPhotoMove._uploadImageSpaceController;
            }
        }
        /// <summary>
        /// newDirId returns the folder actually used, which differs from dirId only when a new
        /// album folder was created. timeOut is a running count that the caller keeps across calls.
        /// </summary>
        public static bool MovePhoto(int shopId, string dirId, byte[] picData, string pictureFullName, string shopSign, ref int timeOut, ref int notFind, out string newUrl, out bool urgentErrOccor, out string urgentErrInfo, out string newDirId)
        {
            newDirId = dirId;
            newUrl = string.Empty;
            urgentErrOccor = false;
            urgentErrInfo = string.Empty;
            // If the folder no longer exists the root folder name is used instead, while newDirId
            // still holds the original dirId.
            if (!PaipaiPhotoMove.ImageSpaceController.GetPaipaiImgSortExist(shopId, dirId))
            {
                dirId = "根目录";
            }
            PaipaiUploadPicture paipaiUploadPicture = new PaipaiUploadPicture();
            string errorMessage = string.Empty;
            string err_code = string.Empty;
            // Pictures over 734003.2 bytes are compressed down to that size before upload.
            if ((double)picData.Length > 734003.2)
            {
                picData = ImageCompress.CompressImageByData(picData, CommonUtil.DataConvert.ToLong(734003.2), newUrl);
            }
            bool flag = paipaiUploadPicture.UploadPicture(shopId, dirId, picData, pictureFullName, out newUrl, out err_code, out errorMessage);
            if (flag && !string.IsNullOrEmpty(newUrl))
            {
                // Any existing sign parameter is removed first, so the URL ends up with exactly
                // one sign parameter, carrying shopSign.
                newUrl = CommonUtil.UrlUtil.RemoveParmFromUrl(newUrl, "sign");
                newUrl = CommonUtil.UrlUtil.AddParmToUrl(newUrl, "sign", shopSign);
            }
            else
            {
                // For this one error value a new album folder is created and reported through
                // newDirId, and the upload is tried once more.
                if (errorMessage == "4293977293")
                {
                    dirId = paipaiUploadPicture.CreateNewAlbumDir(shopId);
                    newDirId = dirId;
                    if ((double)picData.Length > 734003.2)
                    {
                        picData = ImageCompress.CompressImageByData(picData, CommonUtil.DataConvert.ToLong(734003.2), newUrl);
                    }
                    flag = paipaiUploadPicture.UploadPicture(shopId, dirId, picData, pictureFullName, out newUrl, out err_code, out errorMessage);
                }
                // If the retry fails with the same value, the job is flagged urgent and the
                // message asks the user to switch to another album folder.
                if (errorMessage == "4293977293")
                {
                    urgentErrOccor = true;
                    urgentErrInfo = "当前拍拍相册文件夹的图片数目已达到最大值， 请更换拍拍相册的文件夹后再继续图片搬家。" + Environment.NewLine + "(您也可以到拍拍相册上去创建新的文件夹，然后单击图片搬家界面上的“刷新”按钮并选中新创建的文件夹)";
                    flag = false;
                }
                else
                {
                    // For this value the message asks the user to choose a folder rather than the
                    // root.
                    if (errorMessage == "4294960291")
                    {
                        urgentErrOccor = true;
                        urgentErrInfo = "请选择将图片搬家到拍拍相册的文件夹，而不是根目录中。" + Environment.NewLine + "(您可以到拍拍相册上去创建新的文件夹，然后单击图片搬家界面上的“刷新”按钮并选中新创建的文件夹)";
                        flag = false;
                    }
                    else
                    {
                        // For this value the message tells the user the album is full.
                        if (errorMessage == "4293977287")
                        {
                            urgentErrOccor = true;
                            urgentErrInfo = "您的拍拍相册已满。" + Environment.NewLine + "(您可以到拍拍相册上去删除未被引用的图片，或者扩容拍拍相册)";
                            flag = false;
                        }
                    }
                }
                if (!flag)
                {
                    timeOut++;
                }
            }
            return flag;
        }
    }
}
