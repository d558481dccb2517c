using System;
using Microsoft.Win32;

namespace CommonText
{
    /// <summary>
    /// Facts about the web browser of this computer.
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
    }
}
