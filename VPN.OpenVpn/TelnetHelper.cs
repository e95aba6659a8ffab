/*
 * Chooses the local port for OpenVPN's management interface by checking ports from two fixed
 * ranges against active TCP listeners. The second range is tried only when the first yields no
 * port. 0 comes back when every port in both ranges is taken.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace VPN.OpenVpn
{
    static class TelnetHelper
    {
        private const string PortRange = "31749-31753";
        private const string FallBackPortRange = "9040-9049";
        internal static int GetAvailablePort()
        {
            //It searches for available port in main range (31749,31753) and if no free port is found then
            //it bind with port in the fall back port range (9040,9049)
            int port = GetAvailablePort(GetPortRangeList(PortRange));
            if (port == 0)
            {
                port = GetAvailablePort(GetPortRangeList(FallBackPortRange));
            }

            return port;
        }

        /// <summary>
        /// A port whose check throws is skipped rather than ending the search.
        /// </summary>
        private static int GetAvailablePort(IEnumerable<int> portList)
        {
            if (portList == null || !portList.Any())
            {
                return 0;
            }

            //Return first available port from given port list
            foreach (int port in portList)
            {
                try
                {
                    if (!IsPortBusy(port))
                    {
                        return port;
                    }
                }
                catch { }
            }
            return 0;
        }

        /// <summary>
        /// Compares only the port number against TCP listeners on every local address. A port that
        /// is free at this moment can still be taken before OpenVPN binds it.
        /// </summary>
        private static bool IsPortBusy(int port)
        {
            IPEndPoint[] endPoints = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();
            if (endPoints == null || endPoints.Length == 0)
            {
                return false;
            }

            for (int i = 0; i < endPoints.Length; i++)
            {
                if (endPoints[i].Port == port)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For example, "31749-31753" splits into 31749 and 31753 and gives Range(31749, 5), which
        /// is five ports, while "9040-9049" gives ten. If the end were below the start, the count
        /// would be clamped to 0 and the list would be empty.
        /// </summary>
        private static IEnumerable<int> GetPortRangeList(string portRange)
        {
            string[] range = portRange.Split(new char[] { '-', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int start = int.Parse(range.First().Trim(), CultureInfo.InvariantCulture);
            int end = int.Parse(range.Last().Trim(), CultureInfo.InvariantCulture);
            return Enumerable.Range(start, Math.Max(0, end - start + 1));
        }
    }
}
