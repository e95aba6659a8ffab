using System.Collections.Generic;
using gardaNix.Common.Models;

namespace gardaNix.Common.Interfaces.ILocalData
{
    public interface ILocalMiscData
    {
        List<string> GetAvailableProtocols();
        List<string> GetEnabledProtocols();
        Product GetProductData();
        WireguardData GetWireguardData();
        string GetSelectedProtocol();
        void SetAvailableProtocols(List<string> protocols);
        void SetEnabledProtocols(List<string> protocols);
        void SetProductData(Product product);
        void SetWireguardData(WireguardData wireguardData);
        void SetSelectedProtocol(string protocol);
        List<Server> GetFavorites();
        List<Server> GetRecents();
        void SetFavorites(List<Server> favorites);
        void SetRecents(List<Server> newRecents);
        bool GetSplitTunnellingStatus();
        List<TunnelingApp> GetSplitTunnelingApps();
        void SetSplitTunnellingStatus(bool status);
        void SetSplitTunnelingApps(params TunnelingApp[] apps);
        bool GetEnableAdBlock();
        void SetEnableAdBlock(bool enable);
        bool GetIKSStatus();
        void SetIKSStatus(bool enable);
        void SetUpgradeData(UpgradeData upgradeData);
        UpgradeData GetUpgradeData();
    }

    public interface ILocalServers
    {
        List<ServerGroup> GetServerCollection();
        void SetServerCollection(List<ServerGroup> serversCollection);
    }

    public interface ILocalUserData
    {
        void ClearAll();
        string GetPassword();
        string GetToken();
        UserInfo GetUserInfo();
        void SetPassword(string password);
        void SetToken(string token);
        void SetUserInfo(UserInfo userInfo);
    }
}
