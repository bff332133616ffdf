using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Shell;
using Platform.AgentManagement;
using Stubs;
using ValmeTec.Phone.Common;
using ValmeTec.Phone.Common.Settings;
using ValmeTec.Phone.NewsApp;
using Stubs.FeedServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NewsApp.Tests
{
    /// <summary>A fresh phone store for each run of the tests, and the news-server stand-in on a free port.</summary>
    public static class TestSupport
    {
        private static FeedServer server;

        /// <summary>A fresh store, the US market, and the app's feeds on the news-server stand-in.</summary>
        [ModuleInitializer]
        public static void StartPhone()
        {
            Environment.SetEnvironmentVariable("PHONE_ISOSTORE", Path.Combine(Path.GetTempPath(), "newsapp-tests-" + Guid.NewGuid().ToString("N")));
            Environment.SetEnvironmentVariable("PHONE_REGION", "en-us");
            server = FeedServer.Start(FreePort());
            Environment.SetEnvironmentVariable("NEWS_FEED_SERVER", server.BaseUrl);
        }

        public static string FeedUrl(string path)
        {
            return server.BaseUrl + path;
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

        public static ISettingsManager Settings
        {
            get { return ApplicationRoot.Container.Resolve<ISettingsManager>(); }
        }

        /// <summary>A phone that has not run the app: no settings, no scheduled agent, a primary tile with no data.</summary>
        public static void FreshPhone(string region = "en-us")
        {
            Environment.SetEnvironmentVariable("PHONE_REGION", region);
            IsolatedStorageSettings.ApplicationSettings.Clear();
            IsolatedStorageSettings.ApplicationSettings.Save();
            File.Delete(IsolatedStorageFile.FullPath(PersonalizationManager.CloudDocument));
            new ManagementService().Remove("NewsBackgroundAgent");
            PrimaryTile.Update(null);
        }

        /// <summary>Launches the app with its agent disabled (no live tile work in the background) and opens the page.</summary>
        public static object OpenPage(string uri)
        {
            Settings.AddOrUpdateValue("AGENT-DISABED", true);
            Settings.AddOrUpdateValue("AGENT-MARKET", Platform.Globalization.Marketization.GetCurrentMarket());
            return PhoneDevice.Navigate(Launch(), uri);
        }

        /// <summary>Launches the app and waits for the launch's work in the background (it ends with the primary tile updated).</summary>
        public static ValmeTec.Phone.NewsApp.App Launch()
        {
            PrimaryTile.Update(null);
            var app = PhoneDevice.Launch<ValmeTec.Phone.NewsApp.App>();
            Assert.True(PhoneDevice.WaitFor(() => Settings.GetValueOrDefault<string>("AGENT-MARKET", null) != null && PrimaryTile.Data != null));
            return app;
        }
    }
}
