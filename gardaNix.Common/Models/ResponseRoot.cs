using System.Collections.Generic;

namespace gardaNix.Common.Models
{
    public class ResponseRoot<T>
    {
        public bool Status { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }
        public Product Product { get; set; }
        public WireguardData WireguardData { get; set; }
        public List<string> EnabledProtocols { get; set; }
        public List<string> AvailableProtocols { get; set; }
    }

    public class UserData
    {
        public UserInfo UserInfo { get; set; }
        public string Token { get; set; }
        public List<ServerGroup> ServerData { get; set; }
        public Product Product { get; set; }
        public WireguardData WireguardData { get; set; }
        public List<string> EnabledProtocols { get; set; }
        public List<string> AvailableProtocols { get; set; }
    }

    public class UserInfo
    {
        public string Email { get; set; }
    }

    /// <summary>
    /// The account's plan; a free plan waits out a countdown before each connection.
    /// </summary>
    public class Product
    {
        public string Name { get; set; }
        public bool IsFree { get; set; }
    }

    public class WireguardData
    {
        public string PrivateKey { get; set; }
        public string Address { get; set; }
        public string Dns { get; set; }
        public string AdBlockDns { get; set; }
    }

    public class Location
    {
        public string Ip { get; set; }
    }
}
