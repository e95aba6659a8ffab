// Stand-in for the Microsoft.AppCenter, Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes
// packages, which no registry here serves. It holds only the members AppCenterManager calls and keeps
// their state in memory; nothing is sent anywhere.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public enum LogLevel { Verbose }

    public static class AppCenter
    {
        private static bool enabled = true;
        private static string appSecret;

        public static LogLevel LogLevel { get; set; }

        internal static string UserId { get; private set; }

        public static void Start(string secret, params Type[] services)
        {
            if (string.IsNullOrEmpty(secret))
            {
                throw new ArgumentException("An app secret is needed to start.", nameof(secret));
            }
            appSecret = secret;
        }

        public static void SetUserId(string userId) => UserId = userId;

        public static Task<bool> IsEnabledAsync() => Task.FromResult(appSecret != null && enabled);

        public static Task SetEnabledAsync(bool enable)
        {
            enabled = enable;
            return Task.FromResult(0);
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        internal static bool Enabled { get; private set; } = true;

        public static Task SetEnabledAsync(bool enable)
        {
            Enabled = enable;
            return Task.FromResult(0);
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        private static readonly List<Exception> trackedErrors = new List<Exception>();
        private static bool enabled = true;

        public static Task SetEnabledAsync(bool enable)
        {
            enabled = enable;
            return Task.FromResult(0);
        }

        public static void TrackError(Exception exception)
        {
            if (enabled)
            {
                lock (trackedErrors)
                {
                    trackedErrors.Add(exception);
                }
            }
        }
    }
}
