using System;
using Microsoft.Win32;

namespace NetShop.Common
{
    /// <summary>
    /// Checks of this computer's settings.
    /// </summary>
    public static class AppUtil
    {
        /// <summary>
        /// True when the browser may open fewer connections to one server than given (the
        /// registry value MaxConnectionsPerServer of the user's Internet settings; missing means
        /// the browser's small default).
        /// </summary>
        public static bool NeedSpeedupIE(int minConnections)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings"))
                {
                    object value = key == null ? null : key.GetValue("MaxConnectionsPerServer");
                    return CommonUtil.DataConvert.ToInt(value) < minConnections;
                }
            }
            catch (Exception ex)
            {
                NetShopEngine.ExceptionLog.WriteLog(ex, "读取IE设置失败");
                return false;
            }
        }
    }
}
