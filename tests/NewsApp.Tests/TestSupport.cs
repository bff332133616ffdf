using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Microsoft.Phone.Shell;
using Stubs.FeedServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NewsApp.Tests
{
    /// <summary>A fresh phone store for each run of the tests, and the news-server stand-in on a free port.</summary>
    public static class TestSupport
    {
        private static readonly Lazy<FeedServer> Server = new Lazy<FeedServer>(() => FeedServer.Start(FreePort()));

        [ModuleInitializer]
        public static void UseFreshStore()
        {
            Environment.SetEnvironmentVariable("PHONE_ISOSTORE", Path.Combine(Path.GetTempPath(), "newsapp-tests-" + Guid.NewGuid().ToString("N")));
        }

        public static string FeedUrl(string path)
        {
            return Server.Value.BaseUrl + path;
        }

        /// <summary>A url on this machine where nothing listens.</summary>
        public static string UnreachableUrl(string path)
        {
            return "http://127.0.0.1:" + FreePort() + "/" + path;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static ShellTile PrimaryTile
        {
            get { return System.Linq.Enumerable.First(ShellTile.ActiveTiles); }
        }
    }
}
