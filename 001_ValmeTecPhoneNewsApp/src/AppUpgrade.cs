/*
 * Migrates stored news settings from the 1.0 layout to the 2.0 layout. Upgrade sets the
 * cluster-upgrade flag, rewrites saved topics and sources into the new data models, and only then
 * writes the 2.0 version marker that IsAppUpgraded checks. Moving a source can change its id, so a
 * pinned tile that points at the old id gets a tile URI mapping to a rebuilt URI carrying the new
 * id. All state is shared through the ISettingsManager resolved from the application container.
 */
namespace ValmeTec.Phone.NewsApp
{
    using ValmeTec.Phone.Common;
    using ValmeTec.Phone.Common.Models;
    using ValmeTec.Phone.Common.Settings;
    using ValmeTec.Phone.Common.Tile;
    using ValmeTec.Phone.Common.Utils;
    using Microsoft.Amp.PersonalDataPlatform.DataClient.News.DataModel.Shared;
    using Platform.Globalization;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using Microsoft.Amp.PersonalDataPlatform.DataClient.News.DataModel.Internal;
    using Microsoft.Phone.Shell;
    internal class AppUpgrade
    {
        /// <summary>
        /// Query prefixes matched with StartsWith, so a parameter counts only when it begins with
        /// exactly this text: 'name=Foo' matches, 'sourcename=Foo' does not.
        /// </summary>
        private const string SourceNameParam = "name=";

        private const string SourceIdParam = "id=";

        /// <summary>
        /// Returns true only when the stored version equals 2.0, ignoring case; a missing key reads
        /// as 1.0 and so returns false.
        /// </summary>
        public static bool IsAppUpgraded()
        {
            var settingsManager = ApplicationRoot.Container.Resolve<ISettingsManager>();
            var configId =
                settingsManager.GetValueOrDefault<string>(Constants.SettingsVersion, Constants.SettingsVersion1_0);

            if (configId.Equals(Constants.SettingsVersion2_0, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false without touching settings when no settings manager is registered. The
        /// version marker is written last, so if either migration throws, IsAppUpgraded keeps
        /// returning false.
        /// </summary>
        public static bool Upgrade()
        {
            var settingsManager = ApplicationRoot.Container.Resolve<ISettingsManager>();
            if (settingsManager == null)
            {
                return false;
            }

            settingsManager.AddOrUpdateValue(Constants.IsNewsClusterUpgradeNeeded, true);

            AppUpgrade.UpgradeTopics(settingsManager);

            AppUpgrade.UpgradeSources(settingsManager);

            // Mark this upgrade as done
            settingsManager.AddOrUpdateValue(Constants.SettingsVersion, Constants.SettingsVersion2_0);

            return true;
        }

        /// <summary>
        /// InsertSourceTileMapping registers a tile mapping from one source id to another while changing the source name field as well
        /// </summary>
        /// <param name="oldNavigationUri">Old navigation uri, contains both the old source name and id</param>
        /// <param name="newSourceId">New source id</param>
        internal static void InsertSourceTileMapping(string oldNavigationUri, string newSourceId)
        {
            // Exactly one '?' is required; a URI with no query, or with a second '?', gets no
            // mapping.
            string[] parts = oldNavigationUri.Split('?');
            if (parts.Length != 2)
            {
                return;
            }

            string baseUri = parts[0];
            string queryString = parts[1];
            string cmsMarketOverride = GlobalizationUtils.GetCMSMarketOverride();
            // The name is wrapped in percent-encoded direction marks, chosen by the flow direction
            // of the CMS market override.
            string sourceNameParamTemplate = MarketFlowDirection.GetFlowDirection(cmsMarketOverride) == System.Windows.FlowDirection.LeftToRight
                ? "%E2%80%8E{0}%E2%80%8E"
                : "%E2%80%8F{0}%E2%80%8F";

            string[] queryStringParts = queryString.Split('&');
            // Every parameter that starts with name= or id= is rewritten in place, keeping
            // parameter order; others pass through unchanged. Example in a left-to-right market:
            // '/P.xaml?name=Foo&id=a1' with new id 'b 2' becomes
            // '/P.xaml?name=%E2%80%8EFoo%E2%80%8E&id=b+2'.
            for (int i = 0; i < queryStringParts.Length; i++)
            {
                string queryStringPart = queryStringParts[i];
                if (queryStringPart.StartsWith(SourceNameParam))
                {
                    // Add LRM/RLM markers around the source name depending on the market's flow direction
                    string sourceName = queryStringPart.Substring(SourceNameParam.Length);
                    string sourceNameString = string.Format(sourceNameParamTemplate, sourceName);
                    queryStringParts[i] = SourceNameParam + sourceNameString;
                }
                else if (queryStringPart.StartsWith(SourceIdParam))
                {
                    queryStringParts[i] = SourceIdParam + WebUtility.UrlEncode(newSourceId);
                }
            }

            string newQueryString = string.Join("&", queryStringParts);
            string newNavigationUri = baseUri + "?" + newQueryString;
            // Keyed by the full original tile URI string, which is the form NewsUriMapper passes
            // when it looks up a mapping.
            TileMappingUtils.AddTileUriMapping(oldNavigationUri, newNavigationUri);
        }

        /// <summary>
        /// Upgrade stored topics to the new topic data model for the current market
        ///</summary>
        internal static void UpgradeTopics(ISettingsManager settingsManager)
        {
            string collection = settingsManager.GetEntityValue(EntityTypes.Topic);
            string[] items = Settings.GetItemsFromCollection(collection);
            string currentMarket = Marketization.GetCurrentMarket();

            Dictionary<string, string> metadata = new Dictionary<string, string>();

            // Each id gets a fresh topic model stamped with the current market and time. The
            // dictionary holds one entry per id, so a repeated id is stored once.
            foreach (string id in items)
            {
                TopicDataModel topicDataModel = PersonalizationUtils.CreateTopicDataModel(
                    id, NewsTopicType.BingNewsTopic, DateTime.UtcNow, null);
                topicDataModel.Market = currentMarket;
                string serializedMetadata = Newtonsoft.Json.JsonConvert.SerializeObject(topicDataModel);
                metadata[id] = serializedMetadata;
            }

            // The collection is rebuilt from the dictionary keys, so it lists exactly the ids that
            // received metadata.
            string collectionWithNewIds = Settings.GetCollectionFromItems(metadata.Keys);
            settingsManager.SetEntityValue(EntityTypes.Topic, currentMarket, collectionWithNewIds, metadata);
        }

        /// <summary>
        /// Upgrade stored sources to the new source data model and remap pinned source tiles
        ///</summary>
        internal static void UpgradeSources(ISettingsManager settingsManager)
        {
            if (settingsManager == null)
            {
                return;
            }

            string collection = settingsManager.GetEntityValue(EntityTypes.Source);
            // A missing source collection is treated as empty, which yields no items and saves an
            // empty collection.
            string[] items = Settings.GetItemsFromCollection(collection ?? string.Empty);

            List<string> ids = new List<string>();
            Dictionary<string, string> dataModelMetadata = new Dictionary<string, string>();
            Dictionary<string, string> structuredMetadata = new Dictionary<string, string>();

            foreach (string item in items)
            {
                // Any failure while loading or parsing one source's metadata drops only that
                // source from the result.
                try
                {
                    string sourceData = settingsManager.GetEntityMetadata(item, EntityTypes.Source);

                    SourceModel oldData = Newtonsoft.Json.JsonConvert.DeserializeObject<SourceModel>(sourceData);

                    if (oldData != null)
                    {
                        // Only News, Vertical and Publisher sources are carried over; any other
                        // type hits continue and is left out of the new collection and both maps.
                        switch (oldData.Type)
                        {
                            case SourceType.News:
                            case SourceType.Vertical:
                                {
                                    // For News and Vertical sources, the featured hash becomes the
                                    // new id and the old site id moves into Query. Example: Id
                                    // 'site1' with Featured_hash 'f9' becomes Id 'f9' and Query
                                    // 'site1', with no featured hash.
                                    string fname = oldData.Featured_hash;
                                    string oldSiteId = oldData.Id;
                                    oldData.Id = fname;
                                    oldData.Featured_hash = null;
                                    oldData.IsNotFeatured = false;
                                    oldData.Query = oldSiteId;
                                    // Finds the first pinned tile whose navigation URI contains
                                    // id= followed by the URL-encoded old site id, then maps that
                                    // tile to the new id.
                                    ShellTile tile = ShellTile.ActiveTiles.FirstOrDefault(t => t.NavigationUri.ToString().Contains(SourceIdParam + WebUtility.UrlEncode(oldSiteId)));
                                    if (tile != null)
                                    {
                                        InsertSourceTileMapping(tile.NavigationUri.ToString(), fname);
                                    }

                                    break;
                                }

                            // Publisher sources keep their id; only the featured fields are
                            // cleared.
                            case SourceType.Publisher:
                                {
                                    oldData.Featured_hash = null;
                                    oldData.IsNotFeatured = false;
                                    break;
                                }

                            default:
                                {
                                    continue;
                                }
                        }

                        // Built from the possibly changed id, with 'Partner' passed as a fixed
                        // value.
                        var upgradedDataModel = PersonalizationUtils.CreateSourceDataModel(oldData.Id, oldData.FeedName, oldData.Region, null, "Partner", DateTime.UtcNow, null);

                        // The id list and both metadata maps use the new id; for a repeated id,
                        // the maps keep the last entry.
                        ids.Add(oldData.Id);
                        dataModelMetadata[oldData.Id] = Newtonsoft.Json.JsonConvert.SerializeObject(upgradedDataModel);
                        structuredMetadata[oldData.Id] = Newtonsoft.Json.JsonConvert.SerializeObject(oldData);
                    }
                }
                catch (Exception)
                {
                }
            }

            // Saved once, after the loop, for the current market. Both the new data models and the
            // modified old models are stored as JSON.
            settingsManager.SetEntityValue(EntityTypes.Source, Marketization.GetCurrentMarket(), Settings.GetCollectionFromItems(ids), dataModelMetadata, structuredMetadata);
        }
    }
}
