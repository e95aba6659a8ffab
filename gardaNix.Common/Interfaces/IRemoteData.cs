using System.Collections.Generic;
using System.Threading.Tasks;
using gardaNix.Common.Models;

namespace gardaNix.Common.Interfaces.IRemoteData
{
    public interface IRemoteLocation
    {
        Task<ResponseRoot<Location>> FetchLocation(string token);
    }

    public interface IRemoteServers
    {
        Task<ResponseRoot<List<ServerGroup>>> GetServers(string token);
        Task<dynamic> ToggleFavorite(string token, int serverId);
        Task<ResponseRoot<dynamic>> SignUpUser(string email, string password, string name);
        Task<ResponseRoot<dynamic>> ChnagePassword(string currentpassword, string newpassword, string confirmpassword);
        Task<ResponseRoot<UserData>> AuthenticateAndGetSevers(string platformToken, string email, string password, string osDetails);
    }

    public interface IRemoteUpdates
    {
        Task<AppUpdate> FetchUpdates(string token);
        Task<ResponseRoot<UpgradeData>> FetchUpgradeData(string token);
        Task<List<string>> SendAlertToServer(string token, string dnsList, string typeDesc, string protocol, string appLogs);
        Task<List<string>> IsServerReachable(string dnsList, int timeoutSeconds);
    }
}
