using System;

namespace VPN.Common.Exceptions
{
    public class OpenVpnException : Exception
    {
        public OpenVpnException(string message) : base(message) { }
    }
}
