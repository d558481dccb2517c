// Stand-in for the client library Open.Zcm (the Zcm showroom albums), which no registry serves:
// the member the program calls, uploading to the Zcm host of the settings (AppConfig/Remote/Zcm)
// on stubs/PlatformServer.
using NetShop.OperateUtil;
using NetShop.OperateUtil.Sszg;

namespace Open.Zcm
{
    public static class ZcmService
    {
        /// <summary>
        /// Uploads the file into the album folder path and gives its address; result is "" when it
        /// was stored, else the host's message.
        /// </summary>
        public static string fileUPLoad(string path, string fileName, byte[] data, out string result)
        {
            string url;
            PictureHost.Upload(PictureHost.SiteUrl(PhotoSpaceTypeEnum.Zcm), path, fileName, data, out url, out result);
            return url;
        }
    }
}
