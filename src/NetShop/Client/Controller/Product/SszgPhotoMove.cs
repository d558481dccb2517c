/*
 * Copies one picture into the picture space through a web service and reports how the copy went.
 * Local file URLs are read from disk and uploaded as bytes, and any other URL is passed to the
 * service to fetch. The XML reply is then sorted into a new URL on success, a timeout count, a
 * not-found count, or an urgent error that blocks every later picture. Callers keep the counters
 * across calls by passing them by ref. A single service instance is shared by all calls.
 */
using System;
using NetShop.OperateUtil.PhotoSpaceService;
using NetShop.OperateUtil;
using System.Xml;
using CommonUtil;

namespace NetShop.Client.Controller.Product
{
    public class SszgPhotoMove
    {

        /// <summary>
        /// Created on first use by MyPhotoService and then reused by every call.
        /// </summary>
        private static PhotoService _myPhotoService;

        /// <summary>
        /// 图片空间服务
        /// </summary>
        private static PhotoService MyPhotoService
        {
            get
            {
                if (_myPhotoService == null)
                {
                    _myPhotoService = WebServiceFactory.PhotoService;
                    // The timeout is set only once, when the instance is first created.
                    _myPhotoService.Timeout = 60000;
                }
                return _myPhotoService;
            }
        }
      /// <summary>
      /// Returns true and sets newUrl when the service reports success. On failure it adds one to
      /// exactly one counter. Exceptions during a network upload and timeout replies go to timeOut.
      /// Empty URLs, local read or upload exceptions and every other error reply go to notFind.
      /// Urgent errors also set urgentErrOccor and urgentErrInfo.
      /// </summary>
      public  static bool MovePhoto(string loginSequence, int directoryId, string sourceUrl, string pictureFullName, string fileExtension, ref int timeOut, ref int notFind, out string newUrl, out bool urgentErrOccor, out string urgentErrInfo)
        {
            //操作结果
            newUrl = string.Empty;
            urgentErrOccor = false;
            urgentErrInfo = string.Empty;
            // An empty URL is counted as not found without calling the service.
            if (string.IsNullOrEmpty(sourceUrl))
            {
                notFind = notFind + 1;
                return false;
            }
            XmlDocument result = new XmlDocument();
            if (sourceUrl.IndexOf("file:///", StringComparison.OrdinalIgnoreCase) >= 0
                || sourceUrl.IndexOf("file:\\\\", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                try
                {
                    Uri sourceFileUrl = new Uri(sourceUrl);
                    string filePath = sourceFileUrl.LocalPath;
                    byte[] bytArr = GetImageToByteArray(filePath);
                    result.LoadXml(MyPhotoService
                      .AddUserLocalPicture(loginSequence, directoryId, bytArr, pictureFullName, fileExtension));
                }
                catch (Exception exp)
                {
                    // Any exception here, whether from reading the file or from the upload, is
                    // counted as not found.
                    notFind = notFind + 1;
                    Log.WriteLog(exp);
                    return false;
                }
            }
            else
            {
                try
                {
                    result.LoadXml(MyPhotoService.AddNetPicture(loginSequence, directoryId, sourceUrl
                                                                , null));
                }
                catch (Exception exp)
                {
                    // Any exception from the network upload is counted as a timeout.
                    timeOut = timeOut + 1;
                    Log.WriteLog(exp);
                    return false;
                }
            }
            // Both nodes are read before the result is checked, so a reply lacking either one
            // throws out of this method.
            bool isSuccess = DataConvert.ToBoolean(result.SelectSingleNode("//isSuccess").InnerText);
            string error = DataConvert.ToString(result.SelectSingleNode("//error").InnerText);
            if (isSuccess)
            {
                newUrl = result.SelectSingleNode("//newPicUrl").InnerText;
            }
            else if (error.Contains("请求被中止: 请求已被取消")
                   || error.Contains("操作超时")
                   || error.IndexOf("Timeout", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                timeOut = timeOut + 1;
            }
            else
            {
                // These four errors are urgent because they stop every picture from moving. Each
                // one gets its own hint appended to the message, and the call is still counted in
                // notFind below.
                if (error.Contains("空间不足") || error.Contains("创建用户图片空间失败") || error.Contains("用户不存在") || error.Contains("图片分类不存在"))
                {
                    //需要紧急处理，所有图片都搬不了的问题
                    urgentErrOccor = true;
                    urgentErrInfo = error;
                    if (urgentErrInfo.Contains("空间不足"))
                    {
                        urgentErrInfo = urgentErrInfo + "，请扩容甩手掌柜图片空间";
                    }
                    else if (urgentErrInfo.Contains("创建用户图片空间失败"))
                    {
                        urgentErrInfo = urgentErrInfo + "，请联系客服解决问题";
                    }
                    else if (urgentErrInfo.Contains("用户不存在"))
                    {
                        urgentErrInfo = urgentErrInfo + "，请重新登录后，再进行搬家";
                    }
                    else if (urgentErrInfo.Contains("图片分类不存在"))
                    {
                        urgentErrInfo = urgentErrInfo + "，请更改或刷新图片空间分类";
                    }
                }
                notFind = notFind + 1;
            }
            // On failure newUrl stays empty.
            return isSuccess;
        }


        /// <summary>
        /// 取得某文件的byte[]
        /// </summary>
        /// <param name="fileName">文件绝对路径</param>
        /// <returns></returns>
        private static byte[] GetImageToByteArray(string fileName)
        {
            System.IO.FileStream fs = null;
            byte[] imgbytes = null;
            try
            {
                fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                int size = (int)fs.Length;
                imgbytes = new byte[size];
                fs.Read(imgbytes, 0, size);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
            return imgbytes;
        }
    }
}
