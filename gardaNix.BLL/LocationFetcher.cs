/*
 * Fetches the user's current location from the remote service using the stored session token and
 * hands back only the payload.
 */
using gardaNix.Common.Interfaces.IDataFetcher;
using gardaNix.Common.Interfaces.ILocalData;
using gardaNix.Common.Interfaces.IRemoteData;
using gardaNix.Common.Models;
using System.Threading.Tasks;

namespace gardaNix.BLL
{
    public class LocationFetcher : BaseBLL, ILocationFetcher
    {
        private IRemoteLocation RemoteLocation { get; set; }
        private ILocalUserData LocalUserData { get; set; }

        public LocationFetcher(IRemoteLocation remoteLocation, ILocalUserData localUserData)
        {
            RemoteLocation = remoteLocation;
            LocalUserData = localUserData;
        }

        public async Task<Location> FetchLocation()
        {
            var apiResponse = await RemoteLocation.FetchLocation(LocalUserData.GetToken());

            // A null response yields null rather than throwing; otherwise the Data inside the
            // envelope is returned.
            return apiResponse?.Data;
        }
    }
}
