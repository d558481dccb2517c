using System;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace CommonText
{
    /// <summary>
    /// HTML text helpers, and facts about the web browser of this computer.
    /// </summary>
    public static class HtmlUtil
    {
        /// <summary>
        /// The main version of Internet Explorer from the registry ("svcVersion" from IE 10 on,
        /// else "Version"); 0 when it is not installed.
        /// </summary>
        public static int GetIEVersion()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer"))
                {
                    if (key == null) return 0;
                    string version = Convert.ToString(key.GetValue("svcVersion") ?? key.GetValue("Version"));
                    if (string.IsNullOrEmpty(version)) return 0;
                    return CommonUtil.DataConvert.ToInt(version.Split('.')[0]);
                }
            }
            catch (Exception ex)
            {
                NetShopEngine.ExceptionLog.WriteLog(ex, "读取IE版本失败");
                return 0;
            }
        }

        /// <summary>
        /// The text with its HTML tags removed, e.g. "&lt;p&gt;棉&lt;b&gt;T恤&lt;/b&gt;&lt;/p&gt;" gives "棉T恤".
        /// </summary>
        public static string StripHtml(string html)
        {
            return html == null ? null : Regex.Replace(html, "<[^>]*>", string.Empty);
        }
    }
}
