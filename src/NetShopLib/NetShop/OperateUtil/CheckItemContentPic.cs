using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using DataUtil;
using NetShop.OperateUtil.Sszg;
using NetShopEngine;

namespace NetShop.OperateUtil
{
    /// <summary>
    /// Finds the pictures of a product description: its img tags and their sources.
    /// </summary>
    public static class CheckItemContentPic
    {
        private static readonly Regex ImgTag = new Regex(@"<img\b[^<>]*>", RegexOptions.IgnoreCase);
        private static readonly Regex Src = new Regex(@"\bsrc\s*=\s*(?:""(?<url>[^""]*)""|'(?<url>[^']*)'|(?<url>[^\s""'<>]+))", RegexOptions.IgnoreCase);

        /// <summary>
        /// Every img tag of the description, with or without a source.
        /// </summary>
        public static MatchCollection GetMatchPicPath(string content)
        {
            return ImgTag.Matches(content ?? string.Empty);
        }

        /// <summary>
        /// The sources of an img tag: the address (HTML-decoded) and the text that stands for it
        /// in the tag, which is what a replacement of the address must replace. Empty sources are
        /// left out.
        /// </summary>
        public static Dictionary<string, string> GetSourceUrlDic(string imgTag)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            foreach (Match m in Src.Matches(imgTag ?? string.Empty))
            {
                string text = m.Groups["url"].Value;
                string url = HttpUtility.HtmlDecode(text).Trim();
                if (url.Length > 0 && !dic.ContainsKey(url))
                {
                    dic.Add(url, text);
                }
            }
            return dic;
        }

        /// <summary>
        /// Whether the description holds pictures that must first be moved to the picture space of
        /// the shop's platform: for Taobao (1) and Paipai (2), a picture that the platform's host
        /// does not keep (under files/ of its address).
        /// </summary>
        public static bool NeedMovePhoto(string content, Entity shop)
        {
            SysInfoEnum sysInfo = SysInfoGetter.GetSysInfo(shop.GetInt("sysId"));
            if (sysInfo != SysInfoEnum.TAOBAO && sysInfo != SysInfoEnum.Paipai)
            {
                return false;
            }
            string own = PlatformApi.SiteUrl(SysInfoGetter.GetSysNameByEnum(sysInfo)) + "files/";
            foreach (Match tag in GetMatchPicPath(content))
            {
                foreach (string url in GetSourceUrlDic(tag.Value).Keys)
                {
                    if (!url.StartsWith(own, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Whether a picture must be moved to the picture host spaceType: true when the address (or,
        /// for a description, the address of any of its img tags) is not already on that host. The
        /// shop, its sign and the flag do not change the answer: a picture on the host counts as
        /// moved whoever put it there.
        /// </summary>
        public static bool CanMovePhoto(string content, int shopId, PhotoSpaceTypeEnum spaceType, string shopSign, bool ownSignOnly)
        {
            string own = PictureHost.FilesUrl(spaceType);
            foreach (string url in Sources(content))
            {
                if (!url.StartsWith(own, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// How many sources of the description's img tags must be moved to the picture host
        /// spaceType (a picture in several tags counts each time).
        /// </summary>
        public static int GetPhotoNumWhichCanMove(string content, PhotoSpaceTypeEnum spaceType, Entity shop, bool ownSignOnly)
        {
            int count = 0;
            foreach (Match tag in GetMatchPicPath(content))
            {
                foreach (string url in GetSourceUrlDic(tag.Value).Keys)
                {
                    if (CanMovePhoto(url, shop == null ? 0 : shop.GetInt("id"), spaceType, null, ownSignOnly))
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// The picture addresses of a description, or the address itself when it has no img tag.
        /// </summary>
        private static List<string> Sources(string content)
        {
            List<string> urls = new List<string>();
            MatchCollection tags = GetMatchPicPath(content);
            foreach (Match tag in tags)
            {
                urls.AddRange(GetSourceUrlDic(tag.Value).Keys);
            }
            if (tags.Count == 0 && !string.IsNullOrEmpty(content) && content.Trim().Length > 0)
            {
                urls.Add(content.Trim());
            }
            return urls;
        }
    }
}
