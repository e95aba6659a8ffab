/*
 * Coordinates sign-in, server list retrieval and account calls between the remote API and the
 * local stores. Successful remote results are written through to the local server, user and
 * miscellaneous stores, so a later server fetch can fall back to that cached copy when the remote
 * call fails. Sign-in builds a platform token from the email and a timestamp and an OS description
 * from the registry, then on success pulls upgrade content with the fresh token before caching
 * everything. Sign-in exceptions become a response carrying only a message.
 */
using gardaNix.Common.Helpers;
using gardaNix.Common.Interfaces.IDataFetcher;
using gardaNix.Common.Interfaces.ILocalData;
using gardaNix.Common.Interfaces.IRemoteData;
using gardaNix.Common.Models;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using static gardaNix.Common.Helpers.Constants;
using static gardaNix.Common.Helpers.IoC;

namespace gardaNix.BLL
{
    public class ServersFetcher : BaseBLL, IServersFetcher
    {
        private IRemoteServers RemoteServers { get; set; }
        private ILocalServers LocalServers { get; set; }
        private ILocalMiscData LocalMiscData { get; set; }
        private ILocalUserData LocalUserData { get; set; }

        public ServersFetcher(IRemoteServers remoteServers, ILocalServers localServers, ILocalUserData localUserData, ILocalMiscData localMiscData)
        {
            RemoteServers = remoteServers;
            LocalServers = localServers;
            LocalUserData = localUserData;
            LocalMiscData = localMiscData;
        }

        /// <summary>
        /// Uses the session token stored by a previous successful sign-in.
        /// </summary>
        public async Task<object> ToggleFavorite(int serverId)
            => await RemoteServers.ToggleFavorite(LocalUserData.GetToken(), serverId);

        /// <summary>
        /// Sends a fixed source label identifying the desktop client alongside the credentials.
        /// </summary>
        public async Task<ResponseRoot<object>> SignUpUser(string email, string password)
            => await RemoteServers.SignUpUser(email, password, "FromDesktop");


        public async Task<ResponseRoot<object>> ChnagePassword(string currentpassword, string newpassword, string confirmpassword)
=> await RemoteServers.ChnagePassword(currentpassword, newpassword, confirmpassword);

        /// <summary>
        /// Returns the remote list when it succeeds and caches it; a null response or a false
        /// Status falls back to the locally stored copy instead.
        /// </summary>
        public async Task<ResponseRoot<List<ServerGroup>>> GetAllServers()
        {
            var serversData = await RemoteServers.GetServers(LocalUserData.GetToken());

            if (serversData == null || !serversData.Status)
                return GetLocalData();

            SetLocalData(serversData);
            return serversData;
        }

        /// <summary>
        /// Overwrites each cached piece with the remote values, then rebuilds the favorites list
        /// from the new groups so the two never disagree.
        /// </summary>
        private void SetLocalData(ResponseRoot<List<ServerGroup>> remoteServersData)
        {
            LocalServers.SetServerCollection(remoteServersData.Data);
            LocalMiscData.SetProductData(remoteServersData.Product);
            LocalMiscData.SetWireguardData(remoteServersData.WireguardData);
            LocalMiscData.SetEnabledProtocols(remoteServersData.EnabledProtocols);
            LocalMiscData.SetAvailableProtocols(remoteServersData.AvailableProtocols);
            SetFavorites(remoteServersData.Data);
        }

        /// <summary>
        /// Runs the same authentication call as sign-in but stores nothing locally; it still
        /// overwrites PlatformToken through PreparePlatformToken.
        /// </summary>
        public async Task<ResponseRoot<UserData>> CheckUpdatedPassword(string email, string password)
        {
            try
            {
                return await RemoteServers.AuthenticateAndGetSevers(PreparePlatformToken(email), email, password, GetOSDetails());
            }
            catch (Exception ex)
            {
                // An email without '@' makes PreparePlatformToken call Substring with length -1,
                // whose exception message says the length cannot be less than zero; that case is
                // reported as invalid credentials.
                return new ResponseRoot<UserData>
                {
                    Message = ex.Message.ToLower().Contains("cannot be less than zero") ? "Invalid credentials" : ex.Message
                };
            }
        }

        public async Task<ResponseRoot<UserData>> AuthenticateAndGetAllSevers(string email, string password)
        {
            try
            {
                var userData = await RemoteServers.AuthenticateAndGetSevers(PreparePlatformToken(email), email, password, GetOSDetails());
                // Recorded as soon as the call returns, whether or not authentication succeeded.
                Constants.Email = email;

                // A present UserInfo is what marks a successful sign-in here; anything else clears
                // the stored credentials below.
                if (userData?.Data?.UserInfo != null)
                {

                    // The new token is passed directly because it is only written to local storage
                    // in SetLocalData afterwards.
                    var updatedData = await Get<IUpdateFetcher>().FetchUpgradeData(userData.Data.Token);


                    // When upgrade data cannot be fetched, the fixed default content is cached
                    // instead.
                    SetLocalData(userData, password, updatedData ?? GetDummyUpgradeData());
                }
                else
                {
                    LocalUserData.SetUserInfo(null);
                    LocalUserData.SetToken(null);
                    LocalUserData.SetPassword(null);
                }

                return userData;
            }
            catch (Exception ex)
            {
                return new ResponseRoot<UserData>
                {
                    Message = ex.Message.ToLower().Contains("cannot be less than zero") ? "Invalid credentials" : ex.Message
                };
            }
        }

        /// <summary>
        /// Caches the whole sign-in payload, including the password as given, for later token-based
        /// calls and offline server lists.
        /// </summary>
        private void SetLocalData(ResponseRoot<UserData> userData, string password, UpgradeData upgradeData)
        {
            LocalServers.SetServerCollection(userData.Data.ServerData);
            LocalUserData.SetUserInfo(userData.Data.UserInfo);
            LocalUserData.SetToken(userData.Data.Token);
            LocalUserData.SetPassword(password);
            LocalMiscData.SetProductData(userData.Data.Product);
            LocalMiscData.SetWireguardData(userData.Data.WireguardData);
            LocalMiscData.SetEnabledProtocols(userData.Data.EnabledProtocols);
            LocalMiscData.SetAvailableProtocols(userData.Data.AvailableProtocols);

            if (upgradeData != null)
                LocalMiscData.SetUpgradeData(upgradeData);

            SetFavorites(userData.Data.ServerData);
        }

        /// <summary>
        /// Flattens the servers marked IsFavourited across every group into one list, keeping group
        /// order; an empty group list stores an empty list.
        /// </summary>
        private void SetFavorites(List<ServerGroup> serverGroups)
        {
            var favoriteServers = new List<Server>();
            foreach (var item in serverGroups)
            {
                favoriteServers.AddRange(item.Servers.Where(x => x.IsFavourited));
            }
            LocalMiscData.SetFavorites(favoriteServers);
        }

        /// <summary>
        /// Rebuilds a response envelope from the cache; Status and Message are not filled in, only
        /// data and protocol settings.
        /// </summary>
        private ResponseRoot<List<ServerGroup>> GetLocalData()
        {
            return new ResponseRoot<List<ServerGroup>>
            {
                Data = LocalServers.GetServerCollection(),
                AvailableProtocols = LocalMiscData.GetAvailableProtocols(),
                EnabledProtocols = LocalMiscData.GetEnabledProtocols(),
                WireguardData = LocalMiscData.GetWireguardData(),
                Product = LocalMiscData.GetProductData()
            };
        }

        /// <summary>
        /// Reads the Windows version from the registry; a missing key or ProductName, or any read
        /// failure, gives "Unidentified".
        /// </summary>
        private string GetOSDetails()
        {
            try
            {
                using var info = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                string productName = info?.GetValue("ProductName")?.ToString();
                string disversion = info?.GetValue("DisplayVersion")?.ToString();
                string osbuild = info?.GetValue("CurrentBuild")?.ToString();

                return productName == null ? "Unidentified" : GetDetailsString(productName, disversion, osbuild);
            }
            catch
            {
                return "Unidentified";
            }
        }

        /// <summary>
        /// Joins the present parts with underscores and trims stray ones, so product P, display
        /// version D and a missing build give "P_D_" and then "P_D".
        /// </summary>
        private string GetDetailsString(string productname, string disversion, string osbuild)
        {
            var builder = new StringBuilder();

            if (productname != null)
                builder.Append(productname).Append('_');

            if (disversion != null)
                builder.Append(disversion).Append('_');

            if (osbuild != null)
                builder.Append(osbuild);

            return builder.ToString().Trim('_');
        }

        /// <summary>
        /// Takes the email part before '@', adds an underscore and the local time as unpadded month
        /// and day, four-digit year and 24-hour time, and stores the result in PlatformToken as
        /// well as returning it; a null email gives just the underscore and timestamp.
        /// </summary>
        private string PreparePlatformToken(string email)
            => PlatformToken = email?.Substring(0, email.IndexOf('@')) + "_" + DateTime.Now.ToString("MdyyyyHHmmss", CultureInfo.InvariantCulture);

        private UpgradeData GetDummyUpgradeData()
        {
            return new UpgradeData
            {
                UpgradeProtocolData = new UpgradeProtocolData { Wireguard = DummyUpgradeFeatureData },
                UpgradeServerData = DummyUpgradeFeatureData,
            };
        }

        /// <summary>
        /// Builds a fresh fixed upgrade offer on every read, used for both the server and Wireguard
        /// upgrade sections.
        /// </summary>
        UpgradeFeatureData DummyUpgradeFeatureData
        {
            get
            {
                return new UpgradeFeatureData
                {
                    Title = "Upgrade Your Account",
                    Text = "Feel the internet freedom with our 550 fastest servers in 60+ locations",
                    Url = "https://vendor.example/upgrade?t=UPGRADE_TOKEN_PLACEHOLDER",
                    Features = new AvailableFeatures
                    {
                        Title = "Enjoy the premium features",
                        List = new List<string>
                        {
                            "Get accessto 10 Gbps faster servers",
                            "Unlock more streaming servers",
                            "No cap on P2P servers",
                            "Get access to 40+ Countries, 70 Locations"
                        }
                    }
                };
            }
        }
    }
}
