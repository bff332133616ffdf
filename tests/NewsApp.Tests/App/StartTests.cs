/*
 * Drives full app launches and background agent runs on a stubbed phone to check start-up side
 * effects: theme brushes, the URI mapper, the settings version upgrade, scheduling or removal of
 * the periodic agent, and the primary live tile. Each test starts from TestSupport.FreshPhone, so
 * settings, tiles and scheduled actions begin empty. Asynchronous outcomes are polled with
 * Stubs.PhoneDevice.WaitFor. ShowsTheHeroHeadline is the shared check that the tile's wide back
 * face holds the hero feed headline.
 */
using System.Windows.Media;
using BackgroundServices;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using ValmeTec.Phone.Common.ViewModels;
using ValmeTec.Phone.NewsApp;
using Xunit;

namespace NewsApp.Tests.App
{
    public class StartTests
    {
        /// <summary>
        /// Name under which the agent is scheduled and looked up through
        /// ScheduledActionService.Find.
        /// </summary>
        private const string Agent = "NewsBackgroundAgent";

        /// <summary>
        /// Compared verbatim, entity text included.
        /// </summary>
        private const string Headline = "City council approves new riverside park &amp; bike lanes";

        private static bool ShowsTheHeroHeadline()
        {
            // The 'as' cast and '?.' turn cleared or non-flip tile data into false instead of an
            // exception, so the check can be polled.
            return (TestSupport.PrimaryTile.Data as FlipTileData)?.WideBackContent == Headline;
        }

        [Fact]
        public void FirstLaunchSetsTheThemeAndMapperWritesTheVersionAndSchedulesTheAgent()
        {
            TestSupport.FreshPhone();

            var app = TestSupport.Launch();

            Assert.Equal(Color.FromArgb(255, 172, 25, 61), ((SolidColorBrush)app.Resources["PhoneAccentBrush"]).Color);
            Assert.Equal(Color.FromArgb(255, 242, 242, 242), ((SolidColorBrush)app.Resources["PhoneBackgroundBrush"]).Color);
            Assert.IsType<NewsUriMapper>(app.RootFrame.UriMapper);
            // A fresh install ends at version 2.0 and leaves no cluster upgrade flag.
            Assert.Equal("2.0", TestSupport.Settings.GetValueOrDefault<string>("SettingsVersion", null));
            Assert.Null(TestSupport.Settings.GetValueOrDefault<object>("IsNewsClusterUpgradeNeeded", null));
            Assert.NotNull(ScheduledActionService.Find(Agent));
            // The agent market is stored in lowercase and, on the default fresh phone, reads
            // en-us.
            Assert.Equal("en-us", TestSupport.Settings.GetValueOrDefault<string>("AGENT-MARKET", null));
        }

        [Fact]
        public void LaunchRemovesADisabledAgentUnlessTheMarketChangedAndUpgradesVersionOneData()
        {
            TestSupport.FreshPhone();
            // Setup for an upgrade from version 1.0: first run done, agent disabled, an agent
            // already scheduled, and a stored market that differs from en-us only in case.
            TestSupport.Settings.CommitFREDone("NewsSources");
            TestSupport.Settings.AddOrUpdateValue("SettingsVersion", "1.0");
            TestSupport.Settings.AddOrUpdateValue("AGENT-DISABED", true);
            TestSupport.Settings.AddOrUpdateValue("AGENT-MARKET", "EN-US");
            new Platform.AgentManagement.ManagementService().ScheduleAsPeriodicTask(Agent, "agent");

            TestSupport.Launch();

            // The agent is removed, so the stored market is expected to match the current one
            // regardless of case.
            Assert.Null(ScheduledActionService.Find(Agent));
            // The upgrade runs asynchronously, so the version is polled until it reads 2.0.
            Assert.True(Stubs.PhoneDevice.WaitFor(() => AppUpgradeDone()));

            // A real market change makes launch reschedule the agent despite the disabled flag and
            // rewrite the stored market to the current one.
            TestSupport.Settings.AddOrUpdateValue("AGENT-MARKET", "en-gb");
            TestSupport.Launch();

            Assert.NotNull(ScheduledActionService.Find(Agent));
            Assert.Equal("en-us", TestSupport.Settings.GetValueOrDefault<string>("AGENT-MARKET", null));
        }

        private static bool AppUpgradeDone()
        {
            return TestSupport.Settings.GetValueOrDefault<string>("SettingsVersion", null) == "2.0";
        }

        [Fact]
        public void LiveTileFollowsTheHeroFeatureAndTheTilesPermission()
        {
            TestSupport.FreshPhone();
            TestSupport.Launch();
            // Clears the tile so the later poll only sees data written during this test.
            TestSupport.PrimaryTile.Update(null);

            TileHelper.InitializePeriodicTask(true);

            Assert.True(Stubs.PhoneDevice.WaitFor(ShowsTheHeroHeadline));
            Assert.NotNull(ScheduledActionService.Find(Agent));
            // The agent settings record the hero feed URL for the current market, the app tile
            // name and a cleared disabled flag.
            Assert.Equal(TestSupport.FeedUrl("hero.json?market=en-us"), TestSupport.Settings.GetValueOrDefault<string>("AGENT-LIVETILEURL", null));
            Assert.Equal("News", TestSupport.Settings.GetValueOrDefault<string>("AGENT-APPTTILE", null));
            Assert.False(TestSupport.Settings.GetValueOrDefault("AGENT-DISABED", true));

            // Turning the tiles permission off takes effect on the settings write itself: the
            // agent goes, the disabled flag is set, and the tile falls back to its static medium
            // image.
            TestSupport.Settings.AddOrUpdateValue(Permission.PermissionTiles, false);

            Assert.Null(ScheduledActionService.Find(Agent));
            Assert.True(TestSupport.Settings.GetValueOrDefault("AGENT-DISABED", false));
            Assert.Equal("/Assets/Tiles/FlipCycleTileMedium.png", ((FlipTileData)TestSupport.PrimaryTile.Data).BackgroundImage.OriginalString);

            // Turning it back on restores the agent and, after a while, the hero headline.
            TestSupport.Settings.AddOrUpdateValue(Permission.PermissionTiles, true);
            Assert.NotNull(ScheduledActionService.Find(Agent));
            Assert.True(Stubs.PhoneDevice.WaitFor(ShowsTheHeroHeadline));
        }

        [Fact]
        public void LiveTileIsResetAndTheAgentRemovedInAMarketWithoutTheHeroPanel()
        {
            // In a market whose feed has no hero panel, the test expects the disabled flag, a
            // reset tile with empty back text, and no agent, even though one was scheduled
            // beforehand.
            TestSupport.FreshPhone("de-de");
            new Platform.AgentManagement.ManagementService().ScheduleAsPeriodicTask(Agent, "agent");

            TileHelper.InitializePeriodicTask(true);

            Assert.True(Stubs.PhoneDevice.WaitFor(() => TestSupport.Settings.GetValueOrDefault("AGENT-DISABED", false)));
            Assert.True(Stubs.PhoneDevice.WaitFor(() => TestSupport.PrimaryTile.Data != null));
            Assert.Null(ScheduledActionService.Find(Agent));
            Assert.Equal(string.Empty, ((FlipTileData)TestSupport.PrimaryTile.Data).WideBackContent);
        }

        [Fact]
        public void AgentRebuildsThePrimaryTileFromTheStoredUrlUnlessDisabled()
        {
            TestSupport.FreshPhone();
            // Seeds only the agent's own settings, without any launch, so the agent must rebuild
            // the tile from the stored URL alone.
            TestSupport.Settings.AddOrUpdateValue(BackgroundServiceConstants.LiveTileUrlSettingName, TestSupport.FeedUrl("hero.json"));
            TestSupport.Settings.AddOrUpdateValue(BackgroundServiceConstants.AppTileSettingName, "News");
            TestSupport.Settings.AddOrUpdateValue(BackgroundServiceConstants.DisableAgentSettingName, false);
            new Platform.AgentManagement.ManagementService().ScheduleAsPeriodicTask(Agent, "agent");

            // LaunchForTest runs the agent at once; LastLaunch.Wait blocks until that run ends, so
            // no polling is needed.
            ScheduledActionService.LaunchForTest(Agent, System.TimeSpan.Zero);
            ScheduledActionService.LastLaunch.Wait();

            Assert.True(ShowsTheHeroHeadline());

            // With the disabled flag on, the agent run must leave the cleared tile untouched.
            TestSupport.PrimaryTile.Update(null);
            TestSupport.Settings.AddOrUpdateValue(BackgroundServiceConstants.DisableAgentSettingName, true);
            ScheduledActionService.LaunchForTest(Agent, System.TimeSpan.Zero);
            ScheduledActionService.LastLaunch.Wait();

            Assert.Null(TestSupport.PrimaryTile.Data);
        }
    }
}
