using System;
using System.IO;
using System.Reflection;

namespace gardaNix.Common.Helpers
{
    public static class Constants
    {
        public const string AppCenterKey = "APPCENTER_SECRET_PLACEHOLDER";

        public const string ServiceName = "gardaNixService";

        /// <summary>
        /// The running program's executable.
        /// </summary>
        public static string AppPath => (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location;

        public static Version AppVersion => typeof(Constants).Assembly.GetName().Version;

        /// <summary>
        /// The service writes the port of its hub here; the client reads it to connect.
        /// </summary>
        public static string ServicePortFilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "gardaNix", "service.port");

        public static string Email { get; set; }

        public static string PlatformToken { get; set; }

        public static string sortItem { get; set; } = "Alphabetically";
    }
}
