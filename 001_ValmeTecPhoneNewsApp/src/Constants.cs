/*
 * String keys and values for app settings, including the stored settings version that shows
 * whether the 1.0 to 2.0 upgrade has run.
 */
namespace ValmeTec.Phone.NewsApp
{
    public class Constants
    {
        public const string SettingsVersion = "SettingsVersion";

        public const string SettingsVersion1_0 = "1.0";

        public const string SettingsVersion2_0 = "2.0";

        public const string IsRoamingDataSyncedOnce = "IsRoamingDataSyncedOnce";
        
        public const string BingNewsCustomSourcesHiddenItems = "BingNewsCustomSourcesHiddenItems";

        public const string IsNewsClusterUpgradeNeeded = "IsNewsClusterUpgradeNeeded";
    }
}
