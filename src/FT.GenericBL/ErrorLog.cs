using System;
using System.IO;

namespace FT.GenericBL
{
    /// <summary>
    /// Writes the program's log to ErrorLog_yyyyMMdd.txt beside the exe
    /// </summary>
    public static class ErrorLog
    {
        private static readonly object locker = new object();

        public static void WriteLog(string strFileName, string strMethodName, string strMessage)
        {
            try
            {
                lock (locker)
                {
                    File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ErrorLog_" + DateTime.Now.ToString("yyyyMMdd") + ".txt"),
                        DateTime.Now.ToString("dd/MMM/yyyy HH:mm:ss.fff") + " | " + strFileName + " | " + strMethodName + " | " + strMessage + Environment.NewLine);
                }
            }
            catch
            {
                // nothing left to log to
            }
        }

        /// <summary>
        /// Logs the exception's message, and its stack trace when strStackTraceStatus is ON
        /// </summary>
        public static void WriteLog(string strFileName, string strMethodName, string strStackTraceStatus, Exception ex)
        {
            WriteLog(strFileName, strMethodName, strStackTraceStatus == "ON" ? ex.ToString() : ex.GetType().Name + ": " + ex.Message);
        }
    }
}
