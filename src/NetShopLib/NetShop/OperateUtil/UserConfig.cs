using NetShop.Client.Service;

namespace NetShop.OperateUtil
{
    /// <summary>
    /// The per-user settings (sys_userConfig) for code that has no service at hand; it hands on to
    /// BaseService.
    /// </summary>
    public static class UserConfig
    {
        public static string GetUserConfig(string sectionGroup, string section, string configKey, string defaultConfigValue, string userName)
        {
            return new BaseService().GetUserConfig(sectionGroup, section, configKey, defaultConfigValue, userName);
        }

        /// <summary>
        /// The setting of the signed-in user.
        /// </summary>
        public static string GetUserConfig(string sectionGroup, string section, string configKey, string defaultConfigValue)
        {
            return new BaseService().GetUserConfig(sectionGroup, section, configKey, defaultConfigValue);
        }
    }
}
