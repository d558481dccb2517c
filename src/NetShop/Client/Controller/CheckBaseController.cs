/*
 * Collects machine facts for the computer check: the IE version from HtmlUtil, the processor count
 * and clock speeds from WMI Win32_Processor queries plus Environment.ProcessorCount, and any
 * registry value named by a full path string. The three methods keep no state, so one instance can
 * call them in any order. CheckComputerWayController uses only the IE version.
 */
using System;
using NetShop.Client.Service;
using DataUtil;
using NetShop.OperateUtil;
using CommonUtil;
using CommonText;
using NetShopEngine;
using NetShop.Client.DTO;
using System.Management;
using NetShop.Client.Controller.Properties;


namespace NetShop.Client.Controller
{
    public class CheckBaseController
    {
        /// <summary>
        /// 获得IE版本
        /// </summary>
        /// <returns></returns>
        public int GetIEVersion()
        {
            // Forwards to HtmlUtil.GetIEVersion. The computer check treats a result of 7 or less
            // as needing an upgrade.
            return HtmlUtil.GetIEVersion();
        }
        /// <summary>
        /// 获取CPU个数
        /// </summary>
        /// <param name="cpuCount"></param>
        /// <returns></returns>
        public void GetCpuInfo(ref int cpuCount, ref String[] mHz, ref int cpuProcessorCount)
        {
            // Every WMI failure is swallowed here. The ref arguments then keep the caller's
            // values, or whatever was assigned before the failing step, so callers should
            // initialise them first.
            try
            {
                ManagementClass cimobject1 = new ManagementClass("Win32_Processor");
                ManagementObjectCollection moc1 = cimobject1.GetInstances();
                //cpu总个数
                cpuCount = moc1.Count;
                // mHz is sized from the instance count of the first query but filled by a second
                // query.
                mHz = new String[moc1.Count];
                
                //得到cpu主频
                int rowIndex = 0;
                ManagementObjectSearcher Searcher = new ManagementObjectSearcher("select * from Win32_Processor");
                
                // Each processor row returned fills the next slot of mHz in order.
                foreach (ManagementObject MyObject in Searcher.Get())
                {
                    // CurrentClockSpeed is the Win32_Processor clock speed in MHz, kept here in
                    // string form.
                    mHz[rowIndex] = MyObject.Properties["CurrentClockSpeed"].Value.ToString();
                    rowIndex++;
                }
                cimobject1.Dispose();
                Searcher.Dispose();
                //逻辑cpu个数
                cpuProcessorCount = Environment.ProcessorCount;
            }
            catch
            { }
        }
        /// <summary>
        /// 读取注册表
        /// </summary>
        /// <param name="strRegPath">路径如：HKEY_CLASSES_ROOT\file\php</param>
        /// <param name="strName">项名如:iconfile</param>
        /// <returns>返回该项的值</returns>
        /// 
        public object GetRegValue(string strRegPath, string strName)
        {
            // The path is trimmed and loses one leading and one trailing backslash, then is split
            // at the first backslash into a hive name and a subkey path. For example,
            // "\HKEY_CURRENT_USER\Software\X\" gives root "HKEY_CURRENT_USER" and subkey
            // "Software\X".
            strRegPath = strRegPath.Trim();
            // Only an empty value name is rejected here; a null name passes this check.
            if (strName == "")
            {
                throw (new ArgumentNullException(strName, "键值不能为空!"));
            }

            if (strRegPath.StartsWith(@"\"))
            {
                strRegPath = strRegPath.Substring(1, strRegPath.Length - 1);
            }
            if (strRegPath.EndsWith(@"\"))
            {
                strRegPath = strRegPath.Substring(0, strRegPath.Length - 1);
            }

            object objValue;

            // If the path has no backslash, intPos is -1 and Substring throws before the registry
            // is touched.
            int intPos = strRegPath.IndexOf(@"\");
            // The hive name is upper-cased, so "hkey_users" matches the same as "HKEY_USERS"; the
            // subkey keeps its case.
            string strRoot = strRegPath.Substring(0, intPos).ToUpper();
            string strSubPath = strRegPath.Substring(intPos + 1, strRegPath.Length - intPos - 1);

            Microsoft.Win32.RegistryKey baseKey;
            // A root that is not in this list raises a plain Exception.
            switch (strRoot)
            {
                case "HKEY_CLASSES_ROOT":
                    baseKey = Microsoft.Win32.Registry.ClassesRoot;
                    break;
                case "HKEY_CURRENT_CONFIG":
                    baseKey = Microsoft.Win32.Registry.CurrentConfig;
                    break;
                case "HKEY_CURRENT_USER":
                    baseKey = Microsoft.Win32.Registry.CurrentUser;
                    break;
                case "HKEY_DYN_DATA":
                    baseKey = Microsoft.Win32.Registry.DynData;
                    break;
                case "HKEY_LOCAL_MACHINE":
                    baseKey = Microsoft.Win32.Registry.LocalMachine;
                    break;
                case "HKEY_PERFORMANCE_DATA":
                    baseKey = Microsoft.Win32.Registry.PerformanceData;
                    break;
                case "HKEY_USERS":
                    baseKey = Microsoft.Win32.Registry.Users;
                    break;
                default:
                    throw (new Exception("找不到路径!"));
            }
            // If the subkey is missing, OpenSubKey returns null and the GetValue call then throws,
            // and that exception reaches the caller. If only the value name is absent, the result
            // is null.
            try
            {
                Microsoft.Win32.RegistryKey stkeys = baseKey.OpenSubKey(strSubPath);
                objValue = stkeys.GetValue(strName);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            return objValue;
        }

    }
}
