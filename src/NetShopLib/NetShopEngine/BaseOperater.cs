using System.Data;

namespace NetShopEngine
{
    /// <summary>
    /// Does the remote work of an engine for one platform.
    /// </summary>
    public abstract class BaseOperater
    {
        protected BaseOperater(SysInfoEnum sysInfo)
        {
            SysInfo = sysInfo;
        }

        public SysInfoEnum SysInfo { get; private set; }

        /// <summary>
        /// The site name of the platform on the remote host.
        /// </summary>
        protected string Site
        {
            get { return SysInfoGetter.GetSysNameByEnum(SysInfo); }
        }

        public abstract DataSet Gather(SysInfoEnum sysInfo, string account, ContentTypeEnum contentType,
            DataOpeType dataOpeType, GatherConditionDictionary conditions);
    }
}
