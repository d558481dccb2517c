/*
 * Uploads picture bytes to a folder through ZcmService.fileUPLoad. The new file's URL comes back
 * through newUrl and the service's result text is the return value.
 */
using NetShop.OperateUtil;
using Open.Zcm;
using System;
using System.Drawing.Imaging;
using System.Windows.Forms;
namespace NetShop.Client.Controller.Product
{
    public class ZcmPhotoMove
    {
        private NetShop.OperateUtil.UploadImageSpaceController _uploadImageSpaceController;
        private NetShop.OperateUtil.UploadImageSpaceController ImageSpaceController
        {
            get
            {
                if (_uploadImageSpaceController == null)
                {
                    _uploadImageSpaceController = new NetShop.OperateUtil.UploadImageSpaceController();
                }
                return _uploadImageSpaceController;
            }
        }
        /// <summary>
        /// newUrl stays empty until the service returns, and if fileUPLoad throws, the exception
        /// reaches the caller.
        /// </summary>
        public static string MovePhoto(string path, string pictureFullName, byte[] data, out string newUrl)
        {
            newUrl = string.Empty;
            if (!string.IsNullOrEmpty(path) && path.IndexOf('/') > 0)
            {
                path.Substring(path.IndexOf('/') + 1);
            }
            string result = string.Empty;
            newUrl = ZcmService.fileUPLoad(path, pictureFullName, data, out result);
            return result;
        }
    }
}
