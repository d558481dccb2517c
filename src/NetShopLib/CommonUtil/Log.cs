using System;

namespace CommonUtil
{
    /// <summary>
    /// The log of the utilities; it writes to the program's error log.
    /// </summary>
    public static class Log
    {
        public static void WriteLog(Exception ex)
        {
            NetShopEngine.ExceptionLog.WriteLog(ex);
        }

        public static void WriteLog(string errInfo)
        {
            NetShopEngine.ExceptionLog.WriteLog(errInfo);
        }

        /// <summary>
        /// Logs an error with a heading that tells what was being done.
        /// </summary>
        public static void ErrorHandler(string errorHead, Exception ex)
        {
            NetShopEngine.ExceptionLog.WriteLog(errorHead + ": " + ex);
        }
    }
}
