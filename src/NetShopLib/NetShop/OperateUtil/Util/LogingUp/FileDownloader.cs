using System;
using System.IO;
using NetShopEngine;

namespace NetShop.OperateUtil.Util.LogingUp
{
    /// <summary>
    /// Saves a remote file to disk.
    /// </summary>
    public static class FileDownloader
    {
        /// <summary>
        /// Downloads url to saveFile, making its folder. A failed download is logged and leaves
        /// no file behind.
        /// </summary>
        public static void DownloadFile(string url, string saveFile)
        {
            try
            {
                byte[] data = PlatformApi.SendBytes("GET", url, null, null);
                string dir = Path.GetDirectoryName(saveFile);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                File.WriteAllBytes(saveFile, data);
            }
            catch (Exception ex)
            {
                ExceptionLog.WriteLog(ex, "下载文件失败 " + url);
            }
        }
    }
}
