using System.Collections.Generic;
using System.Threading.Tasks;
using gardaNix.Common.Models;

namespace gardaNix.Common.Interfaces.IDataFetcher
{
    public interface ILocationFetcher
    {
        Task<Location> FetchLocation();
    }

    public interface IServersFetcher
    {
        Task<object> ToggleFavorite(int serverId);
        Task<ResponseRoot<object>> SignUpUser(string email, string password);
        Task<ResponseRoot<List<ServerGroup>>> GetAllServers();
        Task<ResponseRoot<UserData>> CheckUpdatedPassword(string email, string password);
        Task<ResponseRoot<UserData>> AuthenticateAndGetAllSevers(string email, string password);
    }

    public interface IUpdateFetcher
    {
        Task<AppUpdate> FetchUpdates();
        Task<UpgradeData> FetchUpgradeData(string token);
    }
}
