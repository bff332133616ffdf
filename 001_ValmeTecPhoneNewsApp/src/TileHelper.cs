/*
 * Registers a periodic background agent under a fixed task name and then, on a background task,
 * sets up the live tile or removes the agent again. When the HeroPanel feature is on, it builds
 * the hero feed URL for the current market, stores the tile URL, the tile title and a "not
 * disabled" flag in the settings under BackgroundServiceConstants keys, and creates the primary
 * tile. When the feature is off, it calls RemovePeriodicTask. That method sets the disable flag,
 * removes the task and resets the primary tile to a flip template.
 */
namespace ValmeTec.Phone.NewsApp
{
    using Platform;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Platform.AgentManagement;
    using BackgroundServices;
    using BackgroundServices.TileManagement;
    using ValmeTec.Phone.Common.Settings;
    using ValmeTec.Phone.Common.Utils;
    using ValmeTec.Phone.Common.Networking;
    using ValmeTec.Phone.NewsApp.Resources;

    public class TileHelper
    {
        /// <summary>
        /// Both scheduling and removal use this one name, so the agent that InitializePeriodicTask
        /// schedules is the one that RemovePeriodicTask removes.
        /// </summary>
        private static string taskName = "NewsBackgroundAgent";

        public static void InitializePeriodicTask(bool startNow = false)
        {
            ManagementService msvc = new ManagementService();

            // Scheduling happens synchronously before the feature check, so with HeroPanel off the
            // task is scheduled first and then removed inside the background work.
            msvc.ScheduleAsPeriodicTask(taskName, "Background Agent for Bing News App");

            // The work is not awaited: InitializePeriodicTask returns before any setting is
            // written or the tile exists.
            Task.Run(async () =>
            {
                if (!startNow)
                {
                    // Unless startNow is true, the work waits 5000 ms (five seconds) before
                    // reading the market and settings.
                    await Task.Delay(5000);
                }
                string market = GlobalizationUtils.GetCMSMarketOverride();

                ISettingsManager settings = ApplicationRoot.Container.Resolve<ISettingsManager>();

                if (Platform.Utilities.Globalization.IsFeatureEnabled("HeroPanel"))
                {
                    string preview = "";
                    QueryService Hero = new QueryService("MarketCMSTodayFeed3_hero");
                    string source = Hero.GetUrl(
                          new Dictionary<string, string> {
                                { "market", market },
                                { "Market", market },
                                { "previewparams", preview },
                                { "previewString", ""}
                          }
                    );  

                    // The URL, the title and the cleared disable flag are stored before tile
                    // creation, so they persist even if creating the tile throws.
                    settings.AddOrUpdateValue(BackgroundServiceConstants.LiveTileUrlSettingName, source);
                    settings.AddOrUpdateValue(BackgroundServiceConstants.AppTileSettingName, AppResources.ApplicationTitle);
                    settings.AddOrUpdateValue(BackgroundServiceConstants.DisableAgentSettingName, false);

                    try
                    {
                        HeroTileUpdateDataProvider dataProvider = new HeroTileUpdateDataProvider(AppResources.ApplicationTitle, "NewsBack.png", source, false, System.Windows.Media.Color.FromArgb(255, 172, 25, 61));

                        dataProvider.CreatePrimaryTile();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
                else
                {
                    RemovePeriodicTask();
                }
            });
        }

        /// <summary>
        /// Callable on its own as well as from the feature-off path.
        /// </summary>
        public static void RemovePeriodicTask()
        {
            ISettingsManager settings = ApplicationRoot.Container.Resolve<ISettingsManager>();
            // The disable flag is written before the task is removed, which is the reverse of the
            // false value stored by InitializePeriodicTask.
            settings.AddOrUpdateValue(BackgroundServiceConstants.DisableAgentSettingName, true);

            ManagementService msvc = new ManagementService();
            msvc.Remove(taskName);
            TileUpdateHelper.SetDefaultTile(TileConfigConstants.PrimaryTileId, TileTemplateType.FLIP);
        }
    }
}
