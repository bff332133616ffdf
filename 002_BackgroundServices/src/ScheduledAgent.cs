using System.IO.IsolatedStorage;
using System.Windows.Media;
using Microsoft.Phone.Scheduler;

namespace BackgroundServices
{
    /// <summary>
    /// The app's periodic background agent: unless the app disabled it, rebuilds the primary hero
    /// tile from the live tile url and title that the app stored.
    /// </summary>
    public class ScheduledAgent : ScheduledTaskAgent
    {
        protected override void OnInvoke(ScheduledTask task)
        {
            try
            {
                var settings = IsolatedStorageSettings.ApplicationSettings;
                bool disabled;
                string liveTileUrl;
                string appTileTitle;
                settings.TryGetValue(BackgroundServiceConstants.DisableAgentSettingName, out disabled);
                settings.TryGetValue(BackgroundServiceConstants.AppTileSettingName, out appTileTitle);
                if (!disabled && settings.TryGetValue(BackgroundServiceConstants.LiveTileUrlSettingName, out liveTileUrl))
                {
                    new HeroTileUpdateDataProvider(appTileTitle, "NewsBack.png", liveTileUrl, false, Color.FromArgb(255, 172, 25, 61)).CreatePrimaryTile();
                }
            }
            finally
            {
                NotifyComplete();
            }
        }
    }
}
