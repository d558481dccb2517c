/*
 * Appends error lines, each prefixed with the local time as yyyy-MM-dd HH:mm:ss, to a UTF-8 text
 * file beside the program; the overloads for an exception format it first and send it through the
 * string overload.
 */
using System;
using System.IO;
using System.Text;
using CommonUtil;

namespace NetShopEngine
{
    /// <summary>
    /// Appends errors to ErrorLog.txt in the program's folder.
    /// </summary>
    public static class ExceptionLog
    {
        private static readonly object sync = new object();

        public static string LogFile
        {
            get { return Path.Combine(AppConfig.CurrentDomainDirectory, "ErrorLog.txt"); }
        }

        public static void WriteLog(string errInfo)
        {
            // An IOException, such as the file being held open elsewhere, is dropped and that line
            // is lost.
            try
            {
                lock (sync)
                {
                    File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + errInfo + Environment.NewLine, Encoding.UTF8);
                }
            }
            catch (IOException)
            {
            }
        }

        public static void WriteLog(Exception ex)
        {
            WriteLog(Convert.ToString(ex));
        }

        public static void WriteLog(Exception ex, string errorHead)
        {
            WriteLog(errorHead + " " + ex);
        }
    }
}
