using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Flurl.Http;
using Newtonsoft.Json;

using gardaNix.Common.Helpers;
using gardaNix.Common.Models;
using gardaNix.Common.Interfaces;

namespace gardaNix.Data.Remote
{
    public class RemoteServers : RemoteBase, IRemoteData.IRemoteServers
    {
        #region Common Headers 
        /// <summary>
        /// This hides the inherited Platform constant with the same value, so both spellings send
        /// "windows".
        /// </summary>
        protected const string Platform = "windows";
        #endregion

        #region URLS > Authenticate / Servers / Favorites / Sign-up / Change password
        private string AuthenticateUrl => $"{BaseUrl}/authenticate";
        private string GetserversUrl => $"{BaseUrl}/servers";

        private string FavoritesUrl => $"{BaseUrl}/favourites";

        private string SignUpUrl => $"{BaseUrl}/signup";

        private string ChangePwd => $"{BaseUrl}/change-password";
        #endregion
        /// <summary>
        /// Get the OS details for sending it in the header to keep a track of request from our users.
        /// </summary>
        /// <returns></returns>
        private string GetOSDetails()
        {
            try
            {
                // Any registry value that is missing is skipped when the string is built.
                using var osKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                var productName = osKey?.GetValue("ProductName")?.ToString();

                var displayVersion = osKey?.GetValue("DisplayVersion")?.ToString();

                var osBuild = osKey?.GetValue("CurrentBuild")?.ToString();

                // Without a product name the display version and build are not reported either.
                if (productName == null)
                {
                    return "Unidentified";
                }

                return GetDetailsString(productName, displayVersion, osBuild);
            }
            catch
            {

            }
            return "Unidentified";
        }

        /// <summary>
        /// Merget the os combine detail together
        /// </summary>
        /// <param name="productname"></param>
        /// <param name="disversion"></param>
        /// <param name="osbuild"></param>
        /// <returns></returns>
        private string GetDetailsString(string productname, string disversion, string osbuild)
        {
            var stringBuilder = new StringBuilder();

            if (productname != null)
            {
                stringBuilder.Append(productname).Append('_');
            }

            if (disversion != null)
            {
                stringBuilder.Append(disversion).Append('_');
            }

            if (osbuild != null)
            {
                stringBuilder.Append(osbuild);
            }

            // Trimming removes the trailing separator left when the build is missing, e.g.
            // "Windows 10 Pro_22H2_" becomes "Windows 10 Pro_22H2".
            return stringBuilder.ToString().Trim('_');
        }

        /// <summary>
        /// Gets the common headers.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetCommonHeaders()
        {
            // GetOSDetails reads the registry again on every call, once per request that uses
            // these headers.
            var headers = new Dictionary<string, string>()
            {
                {PlatformKey, Platform},
                {"X-PLATFORM-TOKEN", Constants.PlatformToken},
                {"X-Application-Build-Number", BuildNumber},
                { "X-PLATFORM-Build-Number", GetOSDetails()}
            };
            return headers;
        }

        /// <summary>
        /// Gets the servers list from the servers.
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<ResponseRoot<List<ServerGroup>>> GetServers(string token)
        {
            try
            {
                // The dev flag is sent as a query string; this call sends no platform headers.
                return await (GetserversUrl + "?dev=1").WithOAuthBearerToken(token).GetJsonAsync<ResponseRoot<List<ServerGroup>>>();
            }
            catch
            {

            }
            // Errors and failed parsing both return null, so callers cannot tell a network failure
            // from an empty result.
            return default;
        }

        /// <summary>
        /// Toggles the favorite.
        /// </summary>
        /// <param name="token">The auththentication token.</param>
        /// <param name="serverId">The server id</param>
        /// <returns></returns>
        public async Task<dynamic> ToggleFavorite(string token, int serverId)
        {
            try
            {
                // The server id is posted as a JSON body with a single serverId field.
                return await (FavoritesUrl ?? "").WithOAuthBearerToken(token).WithHeaders(GetCommonHeaders()).PostJsonAsync(new { serverId }).ReceiveJson<ResponseRoot<dynamic>>();
            }
            catch
            {

            }
            return default;
        }

        /// <summary>
        /// sign ups the user on the mentioned ep.
        /// </summary>
        /// <param name="email">The email.</param>
        /// <param name="password">The password.</param>
        /// <param name="name">The user's name.</param>
        /// <returns></returns>
        public async Task<ResponseRoot<dynamic>> SignUpUser(string email, string password, string name)
        {
            try
            {
                // No token or platform headers are sent for sign-up.
                return await (SignUpUrl ?? "").PostJsonAsync(new { name, email, password }).ReceiveJson<ResponseRoot<dynamic>>();
            }
            catch
            {

            }
            return default;
        }

        /// <summary>
        /// Chnage the password.
        /// </summary>
        /// <param name="currentpassword"></param>
        /// <param name="newpassword"></param>
        /// <param name="confirmpassword"></param>
        /// <returns></returns>
        public async Task<ResponseRoot<dynamic>> ChnagePassword(string currentpassword, string newpassword, string confirmpassword)
        {
            try
            {
                // The token is taken from local user data rather than passed in, so it must
                // already be stored before this call.
                var localUserData = IoC.Get<ILocalData.ILocalUserData>();
                // The field names current_password, password and password_confirmation form the
                // request body the service expects.
                return await (ChangePwd ?? "").WithOAuthBearerToken(localUserData.GetToken()).PostJsonAsync(new { current_password = currentpassword, password = newpassword, password_confirmation = confirmpassword }).ReceiveJson<ResponseRoot<dynamic>>();
            }
            catch
            {

            }
            return default;
        }

        /// <summary>
        /// The build number is fixed from the app version when the instance is created.
        /// </summary>
        protected string BuildNumber = Constants.AppVersion.ToString();

        #region Remote Calls 
        /// <summary>
        /// Authenticates user request for the server to get the bearer token.
        /// </summary>
        /// <param name="platformToken">The platform token for this application.</param>
        /// <param name="email">The email id used by the end user.</param>
        /// <param name="password">The password fed by the end user.</param>
        /// <param name="osDetails">The details of the operating system.</param>
        /// <returns></returns>
        public async Task<ResponseRoot<UserData>> AuthenticateAndGetSevers(string platformToken, string email, string password, string osDetails)
        {
            // The platformToken argument is not used; the platform token comes from the common
            // headers instead.
            try
            {
                // Credentials travel in the JSON body along with the platform name, the OS details
                // passed in, and the dev flag.
                return await AuthenticateUrl.WithHeaders(GetCommonHeaders()).PostJsonAsync(new { email, password, platform = Platform, platform_details = osDetails, dev = 1 }).ReceiveJson<ResponseRoot<UserData>>();
            }
            catch
            {

            }
            return default;
        }
        #endregion
    }
}
