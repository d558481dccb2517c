using CommonUtil;

namespace NetShopEngine
{
    /// <summary>
    /// The shop platforms, by their id in sys_sysInfo. The local picture library is platform 0.
    /// </summary>
    public enum SysInfoEnum
    {
        Local = 0,
        TAOBAO = 1,
        Paipai = 2,
        AMAZON = 5,
        Amazon = AMAZON,
        Pinju = 6,
        QQBuy = 8
    }

    public static class SysInfoGetter
    {
        public static SysInfoEnum GetSysInfo(int sysId)
        {
            return (SysInfoEnum)sysId;
        }

        public static SysInfoEnum GetSysInfo(object sysId)
        {
            return (SysInfoEnum)DataConvert.ToInt(sysId);
        }

        /// <summary>
        /// The platform's name as the settings and the remote hosts know it: Taobao, Paipai, ...
        /// </summary>
        public static string GetSysNameByEnum(SysInfoEnum sysInfo)
        {
            switch (sysInfo)
            {
                case SysInfoEnum.TAOBAO: return "Taobao";
                case SysInfoEnum.Paipai: return "Paipai";
                case SysInfoEnum.AMAZON: return "Amazon";
                case SysInfoEnum.Pinju: return "Pinju";
                case SysInfoEnum.QQBuy: return "QQBuy";
                default: return "Local";
            }
        }
    }
}
