using System;
using NetShopEngine;

namespace CommonUtil
{
    /// <summary>
    /// The error log under the name some files use; it writes to NetShopEngine.ExceptionLog.
    /// </summary>
    public static class Log
    {
        public static void WriteLog(Exception ex)
        {
            ExceptionLog.WriteLog(ex);
        }

        public static void WriteLog(string errInfo)
        {
            ExceptionLog.WriteLog(errInfo);
        }
    }
}
