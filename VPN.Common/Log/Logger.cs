using System;
using System.IO;

namespace VPN.Common.Log
{
    /// <summary>
    /// The service side's log, beside the service's other files.
    /// </summary>
    public static class Logger
    {
        private static readonly object fileLock = new object();

        public static string LogFilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "gardaNix", "service.log");

        public static void Log(string message)
        {
            try
            {
                lock (fileLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                    File.AppendAllText(LogFilePath, $"{DateTime.Now:o} {message}{Environment.NewLine}");
                }
            }
            catch
            {
            }
        }
    }
}
