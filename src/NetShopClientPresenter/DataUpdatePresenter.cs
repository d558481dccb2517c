/*
 * Runs a one-time data migration after the client is updated. It reads the last installed version
 * from updateConfig.xml in the configured update folder and turns the dotted version into a
 * number. If that number is at most 15104, it runs the service's 15104 update once and marks it
 * done in the user config under a key equal to that version number. A failed version read yields
 * null and skips the update.
 */
using System;
using NetShopClientIView;
using NetShopClientService;
using CommonUtil;
namespace NetShopClientPresenter
{
    public class DataUpdatePresenter : BasePresenter
    {
        private IDataUpdateView view;
        private DataUpdateService service;
        public DataUpdatePresenter(IDataUpdateView view)
        {
            this.view = view;
            service = new DataUpdateService();
        }
        
        public void OnUpdate()
        {
            // LastVersion returns "0.00.00" when updateConfig.xml is absent or has no lastVer
            // node, and returns null only when reading it throws. A null or empty value skips the
            // update entirely.
            string ver = LastVersion;
            if (!string.IsNullOrEmpty(ver))
            {
                
                // Removing the dots turns, for example, "1.51.04" into "15104", which the
                // comparison below then treats as a number.
                ver = ver.Replace(".", "");
                int verInt = DataConvert.ToInt(ver);
                if (verInt <= 15104)
                {
                    // The done-flag key is the version number itself. So versions "1.50.00" and
                    // "1.51.04" record separate flags, "15000" and "15104", and the update runs
                    // once for each such version.
                    string result = GetUserConfig("AppConfig", "DataUpdate", verInt.ToString(), "false");
                    if (result == "false")
                    {
                        service.UpdateData15104();
                        // The flag is written only after UpdateData15104 returns. If the update
                        // throws, the exception leaves OnUpdate uncaught and the flag stays
                        // "false", so the update is attempted again on the next call.
                        SetUserConfig("AppConfig", "DataUpdate", verInt.ToString(), "true");
                    }
                }
                
            }
        }

        private string LastVersion
        {
            get
            {

                 string defaultVer = "0.00.00";
                 try
                 {
                     // The update path is relative to the application's domain directory and is
                     // given a trailing backslash so the file name can be appended directly.
                     string updatePath = AppConfig.CurrentDomainDirectory + AppConfig.GetConfig("AppConfig", "Basic", "UpdatePath");
                     if (!updatePath.EndsWith("\\"))
                     {
                         updatePath += "\\";
                     }
                     string mainConfigFile = updatePath + "updateConfig.xml";

                     if (!System.IO.File.Exists(mainConfigFile))
                     {
                         return defaultVer;
                     }
                     XmlConfigUtil xmlHelper = new XmlConfigUtil(mainConfigFile);
                     System.Xml.XmlNode node = xmlHelper.GetSeletedNode("lastVer");
                   

                     if (node != null)
                     {
                         defaultVer = node.InnerText;
                     }
                     return defaultVer;
                 }
                 catch (Exception e)
                 {
                     NetShopEngine.ExceptionLog.WriteLog(e, "获取上一版本号失败");
                     return null;
                 }

            }
        }
    }
}
