/*
 * Appends timestamped messages to a log file under the machine-wide application data folder,
 * returning false instead of throwing.
 */
using System;
using System.IO;

namespace NetAffxDownloadTool
{
    public static class NetAffxLog
    {
        private const string logFile = @"Zensaro\Common\NetAffxDownloadTool.log";

        public static bool Log(string message)
        {
            try
            {

                string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), logFile);

                // Append mode keeps earlier entries; if the folder does not exist, StreamWriter
                // throws and Log returns false.
                using (StreamWriter logging = new StreamWriter(logPath, true))
                {

                    logging.WriteLine("Date: " + DateTime.Now.ToString() + ": " + message);

                }

                return true;

            }

            catch

            {

                return false;

            }

        }
    }
}
