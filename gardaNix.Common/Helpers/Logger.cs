using System;
using System.IO;

namespace gardaNix.Common.Helpers
{
    public static class Logger
    {
        private static readonly object fileLock = new object();

        public static string LogFilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "gardaNix", "log.txt");

        /// <summary>
        /// Appends the exception with its time to the log file; a failure to write is ignored.
        /// </summary>
        public static void Log(Exception exception)
        {
            try
            {
                lock (fileLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                    File.AppendAllText(LogFilePath, $"{DateTime.Now:o} {exception}{Environment.NewLine}");
                }
            }
            catch
            {
            }
        }
    }
}
