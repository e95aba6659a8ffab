using System;
using System.Diagnostics;
using System.Linq;
using VPN.Common.Log;

namespace VPN.Common.Helpers
{
    public static class HelperMethods
    {
        /// <summary>
        /// Starts the program without a window and does not wait for it. The file name may come
        /// quoted; a program that can't be started is logged, not thrown.
        /// </summary>
        public static Process StartProcess(string fileName, string arguments)
        {
            try
            {
                Logger.Log($"{fileName} {arguments}");
                return Process.Start(new ProcessStartInfo(fileName.Trim('"'), arguments)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                });
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString());
                return null;
            }
        }

        public static bool IsProcessRunning(string processName) => Process.GetProcessesByName(processName).Any();

        public static void KillProcess(string processName)
        {
            foreach (var process in Process.GetProcessesByName(processName))
            {
                try
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
                catch (Exception ex)
                {
                    Logger.Log(ex.ToString());
                }
            }
        }
    }
}
