/*
 * Wraps remote update calls: app update checks use the stored session token, while upgrade data
 * can be requested with a token supplied by the caller.
 */
using gardaNix.Common.Interfaces.IDataFetcher;
using gardaNix.Common.Interfaces.ILocalData;
using gardaNix.Common.Interfaces.IRemoteData;
using gardaNix.Common.Models;
using System.Threading.Tasks;

namespace gardaNix.BLL
{
    public class UpdateFetcher : BaseBLL, IUpdateFetcher
    {
        private IRemoteUpdates Updates { get; set; }
        private ILocalUserData LocalUserData { get; set; }

        public UpdateFetcher(IRemoteUpdates updates, ILocalUserData localUserData)
        {
            Updates = updates;
            LocalUserData = localUserData;
        }

        public async Task<AppUpdate> FetchUpdates()
            => await Updates.FetchUpdates(LocalUserData.GetToken());

        /// <summary>
        /// Takes the token explicitly so it can run during sign-in before a token is stored; a null
        /// response yields null.
        /// </summary>
        public async Task<UpgradeData> FetchUpgradeData(string token)
        {
            var apiResponse = await Updates.FetchUpgradeData(token);

            return apiResponse?.Data;
        }
    }
}
