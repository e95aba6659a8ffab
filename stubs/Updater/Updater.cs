using System;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace Updater
{
    /// <summary>
    /// Stand-in for Updater.exe, the client's updater, a program of its own that these sources don't
    /// hold. SplashViewModel starts it with the update's Url: it downloads that file into the temp
    /// folder, says where, and starts it.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var url = new Uri(args[0]);
            var path = Path.Combine(Path.GetTempPath(), Path.GetFileName(url.LocalPath));
            using (var client = new WebClient())
            {
                client.DownloadFile(url, path);
            }
            Console.WriteLine($"Downloaded {url} to {path}");
            Process.Start(path);
        }
    }
}
