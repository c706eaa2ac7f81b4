using System;
using System.IO;

namespace Dorlavik.Logs
{
    public static class ErrorLog
    {
        private static readonly Object LogLock = new Object();

        /// <summary>
        /// Appends the message, with the time, to ErrorLog.txt beside the exe. It never throws.
        /// </summary>
        public static void CreateLogFile(String strMessage)
        {
            try
            {
                lock (LogLock)
                {
                    File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "ErrorLog.txt", DateTime.Now.ToString() + " " + strMessage + Environment.NewLine);
                }
            }
            catch
            {
            }
        }
    }
}
