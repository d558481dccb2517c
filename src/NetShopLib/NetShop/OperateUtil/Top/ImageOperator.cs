using System;
using System.IO;
using CommonUtil;
using NetShopEngine;

namespace NetShop.OperateUtil.Top
{
    /// <summary>
    /// Brings a product's local picture to the platform: a copy is kept in the program's folder
    /// (Images\{platform}\{shopId}\{itemId}\) and the picture is sent to the platform's picture
    /// space (files/{shopId}/{itemId}/{name}).
    /// </summary>
    public class ImageOperator
    {
        /// <summary>
        /// Sends the picture at localPath and returns the path of its copy, relative to the
        /// program's folder.
        /// </summary>
        public string TransPicture(string localPath, int shopId, int itemId, ImageType imageType, TransPictureType transPictureType)
        {
            SysInfoEnum sys = SysInfoEnum.QQBuy;
            string site = SysInfoGetter.GetSysNameByEnum(sys);
            string name = Path.GetFileName(localPath.Replace('\\', '/'));
            string relative = "Images\\" + site + "\\" + shopId + "\\" + itemId + "\\" + name;
            string copy = Path.Combine(AppConfig.CurrentDomainDirectory, "Images", site, shopId.ToString(), itemId.ToString(), name);
            byte[] data = File.ReadAllBytes(localPath);
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            if (!string.Equals(Path.GetFullPath(copy), Path.GetFullPath(localPath.Replace('\\', Path.DirectorySeparatorChar)), StringComparison.OrdinalIgnoreCase))
            {
                File.WriteAllBytes(copy, data);
            }
            PlatformApi.SendBytes("POST", PlatformApi.SiteUrl(site) + "files/" + shopId + "/" + itemId + "/" + Uri.EscapeDataString(name), data, "application/octet-stream");
            return relative;
        }
    }
}
