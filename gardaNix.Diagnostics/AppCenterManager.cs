/*
 * Sets up App Center analytics and crash reporting for a user, and reports handled exceptions.
 * Initialize disables the SDK, starts it with the secret on a worker task, sets the user id, then
 * re-enables it; exceptions inside the private helpers are logged rather than thrown.
 */
using System;
using System.Threading.Tasks;
using gardaNix.Common.Helpers;
using gardaNix.Common.Interfaces.IDiagnostics;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace gardaNix.Diagnostics
{
    public class AppCenterManager : IAppCenterManager
    {
        public async Task Initialize(string secret, string userId)
        {
            await SetEnabledAsync(false);

            await Start(secret);

            AppCenter.SetUserId(userId);

            await SetEnabledAsync(true);
        }

        private static async Task<bool> Start(string secret)
        {
            try
            {
                // The SDK start runs on a task-pool thread; an exception in the lambda surfaces at
                // this await and is logged.
                await Task.Factory.StartNew(() =>
                {
                    AppCenter.Start(secret, typeof(Analytics), typeof(Crashes));

                    AppCenter.LogLevel = LogLevel.Verbose;
                });
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
            }
            // True when App Center is enabled after starting, false if the query threw; Initialize
            // ignores this result.
            return await IsEnabledAsync();
        }

        private static async Task<bool> IsEnabledAsync()
        {
            try
            {
                return await AppCenter.IsEnabledAsync();
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
            }
            return false;
        }

        private static async Task SetEnabledAsync(bool enabled)
        {
            try
            {
                // The calls are awaited in turn, so if one throws, the rest are skipped.
                await AppCenter.SetEnabledAsync(enabled);
                await Analytics.SetEnabledAsync(enabled);
                await Crashes.SetEnabledAsync(enabled);
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
            }
        }

        public void TrackError(Exception exception)
        {
            // Unlike the helpers, this has no try/catch, so SDK exceptions reach the caller.
            Crashes.TrackError(exception);
        }
    }
}
