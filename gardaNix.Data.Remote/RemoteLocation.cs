/*
 * Fetches location data from the API's IP utility endpoint with the user's token, and returns
 * default on any failure.
 */
using System;
using System.Threading.Tasks;

using gardaNix.Common.Interfaces;
using gardaNix.Common.Models;
using gardaNix.Common.Helpers;

namespace gardaNix.Data.Remote
{

    public class RemoteLocation : RemoteBase, IRemoteData.IRemoteLocation
    {
        #region URLS > Authentication, Location

        /// <summary>
        /// The property is rebuilt on each read, so the current local time in the query makes every
        /// request URL different.
        /// </summary>
        private string FetchLocationUrl => string.Format("{0}/utilities/ip?time={1}", BaseUrl, DateTime.Now);
        #endregion

        public async Task<ResponseRoot<Location>> FetchLocation(string token)
        {
            try
            {
                return await GetJsonAsync<ResponseRoot<Location>>(FetchLocationUrl, token);
            }
            catch
            {

            }
            return default;
        }

    }
}
