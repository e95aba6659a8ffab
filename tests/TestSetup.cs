using System;
using System.IO;
using System.Reflection;
using gardaNix.Data.Local;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace gardaNix.Tests
{
    /// <summary>
    /// Points the program's per-user files at a folder of the test run's own, and starts the
    /// local settings afresh.
    /// </summary>
    public static class TestSetup
    {
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "gardaNix-tests-" + Guid.NewGuid().ToString("N"));

        static TestSetup()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
        }

        public static string StorageFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "gardaNix", "localdata.xml");

        public static void FreshStorage()
        {
            File.Delete(StorageFile);
            NewStart();
        }

        /// <summary>
        /// Forgets the settings held in memory, as a new start of the program would.
        /// </summary>
        public static void NewStart()
            => typeof(StorageBase).GetProperty("Settings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }
}
