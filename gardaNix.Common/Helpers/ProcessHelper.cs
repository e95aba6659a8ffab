using System;
using System.Diagnostics;
using System.ServiceProcess;
using gardaNix.Common.Enums;
using Microsoft.Win32;

namespace gardaNix.Common.Helpers
{
    public static class ProcessHelper
    {
        /// <summary>
        /// Opens a url or program through the shell; a failure is logged, not thrown.
        /// </summary>
        public static void Launch(string url, string args)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url, args) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        public static void ExecuteCommand(string exe, string args)
        {
            try
            {
                Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false, CreateNoWindow = true });
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        public static string GetOSName()
        {
            try
            {
                using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                var productName = key?.GetValue("ProductName")?.ToString();
                if (productName != null)
                {
                    return productName;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            return Environment.OSVersion.ToString();
        }

        /// <summary>
        /// The machine's id from the registry, or the machine name where it has none.
        /// </summary>
        public static string GetUniqueId()
        {
            try
            {
                var machineGuid = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography")?.GetValue("MachineGuid")?.ToString();
                if (machineGuid != null)
                {
                    return machineGuid;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            return Environment.MachineName;
        }

        /// <summary>
        /// Stops the service when it runs, then starts it. Every error is logged, since callers run
        /// this where an exception would end the program.
        /// </summary>
        public static void RestartService(string serviceName)
        {
            try
            {
                using (var service = new ServiceController(serviceName))
                {
                    if (service.Status != ServiceControllerStatus.Stopped)
                    {
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(10));
                    }
                    service.Start();
                    service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        public static void SendCommandToService(string serviceName, ServiceCommand command)
        {
            try
            {
                using (var service = new ServiceController(serviceName))
                {
                    service.ExecuteCommand((int)command);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }
    }
}
