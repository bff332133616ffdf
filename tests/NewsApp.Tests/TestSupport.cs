using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Shell;
using Microsoft.Practices.Mobile.ContainerModel;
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

        private static readonly RoamingCloud Cloud = new RoamingCloud();

        /// <summary>The roaming-settings cloud as the app reaches it here: the stand-in's, with the work the app started on it kept.</summary>
        private class RoamingCloud : IPersonalizationManager
        {
            private readonly PersonalizationManager cloud = new PersonalizationManager();

            private readonly List<Task> work = new List<Task>();

            public Task LoadAsync()
            {
                return Keep(cloud.LoadAsync());
            }

            public Task ScheduleUpdateAsync(bool forceUpload)
            {
                return Keep(cloud.ScheduleUpdateAsync(forceUpload));
            }

            public Task WaitForAnyPendingServerSync()
            {
                return cloud.WaitForAnyPendingServerSync();
            }

            /// <summary>Waits until the work the app started has ended, failed or not.</summary>
            public void WaitForWork()
            {
                Task[] started;
                lock (work)
                {
                    started = work.ToArray();
                    work.Clear();
                }

                Task.WhenAll(started).ContinueWith(all => { }).Wait();
            }

            private Task Keep(Task task)
            {
                lock (work)
                {
                    work.Add(task);
                }

                return task;
            }
        }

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

        /// <summary>
        /// A phone that has not run the app: no settings, no scheduled agent, a primary tile with no data. Nothing of an
        /// earlier run of the app in this process goes on: its roaming syncs have ended, its pages no longer listen for
        /// a sync, and its settings change handlers went with its settings manager.
        /// </summary>
        public static void FreshPhone(string region = "en-us")
        {
            Cloud.WaitForWork();
            typeof(NewsPersonalizedConflictResolver).GetField("ResolveComplete", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            ApplicationRoot.Container.Register<ISettingsManager>(c => new SettingsManager()).ReusedWithin(ReuseScope.Hierarchy);
            ApplicationRoot.Container.Register<IPersonalizationManager>(c => Cloud);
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

        /// <summary>
        /// Launches the app and waits for the launch's work in the background: it updates the primary tile, and it
        /// stores the market in lower case once it has scheduled or removed the agent.
        /// </summary>
        public static ValmeTec.Phone.NewsApp.App Launch()
        {
            PrimaryTile.Update(null);
            // The launch compares the stored market without case, so upper case changes nothing it decides, and its
            // own write of the market then shows that it has ended.
            var market = Settings.GetValueOrDefault<string>("AGENT-MARKET", null);
            if (market != null)
            {
                Settings.AddOrUpdateValue("AGENT-MARKET", market.ToUpperInvariant());
            }

            var app = PhoneDevice.Launch<ValmeTec.Phone.NewsApp.App>();
            Assert.True(PhoneDevice.WaitFor(() => Settings.GetValueOrDefault<string>("AGENT-MARKET", null) == Platform.Globalization.Marketization.GetCurrentMarket() && PrimaryTile.Data != null));
            return app;
        }
    }
}
