/*
 * Extends the persisted cluster order with default entries and a one-time upgrade migration.
 * AddDefaultCategories inserts hero, temp, MySources and next-steps clusters into the caller's
 * order list, and their JSON data models into the caller's dictionary; both are changed in place
 * and not saved here. MigrateClustersForUpgrade runs only while the upgrade flag in settings is
 * true. It rewrites stored category and source titles into panel ids and stores fresh data models
 * for them, then clears the flag whether or not the rewrite succeeded.
 */
using System;
using System.Collections.Generic;
using ValmeTec.Phone.Common.Providers;
using ValmeTec.Phone.Common.Providers.BedrockProviders;
using Microsoft.Amp.PersonalDataPlatform.DataClient;
using Newtonsoft.Json;
using ValmeTec.Phone.NewsApp.Resources;
using Microsoft.Amp.PersonalDataPlatform.DataClient.News.DataModel.Internal;

namespace ValmeTec.Phone.NewsApp.Providers
{
    using ValmeTec.Phone.Common.Settings;
    using ValmeTec.Phone.Common.Utils;
    using ValmeTec.Phone.Common.ViewModels;
    using Common.Providers.Decorators;
    using Platform;

    internal class NewsClusterPersistedOrderWithDefaultsProvider : NewsClusterPersistedOrderProvider
    {
        const string HeroClusterId = "hero";
        const string MySourcesClusterId = "MySources";
        const string TempClusterId = "TempCluster";
        const string NextStepsClusterId = "NextSteps";

        public NewsClusterPersistedOrderWithDefaultsProvider(IItemsProvider<EntityListPanel> panelsProvider)
            : base(panelsProvider)
        {
        }

        /// <summary>
        /// Insertion order matters because each later insert at index 0 pushes earlier entries
        /// down. With categories [article, world] where article matches the article setting,
        /// MySources goes to index 1, giving [article, MySources, world]. Temp and then hero go to
        /// index 0, giving [hero, temp, article, MySources, world], and next steps is appended
        /// last.
        /// </summary>
        protected override bool AddDefaultCategories(NetworkOptions networkOptions, string currentMarket,
                                                    List<string> categories, Dictionary<string, string> categoriesDatamodel)
        {
            // Note this DOES NOT SAVE THE UPDATED LIST.  SAVING OF PANELS IS DONE ELSEWHERE

            // Add my sources cluster
            CategoryDataModel defaultCategory = PersonalizationUtils.CreateCategoryDataModel(
                MySourcesClusterId, currentMarket, "NewsJS.Personalization.MySourcesControl", DateTime.UtcNow);
            // Dictionary.Add throws if the identifier is already present, so a dictionary that
            // already holds one of these defaults makes this method fail.
            categoriesDatamodel.Add(defaultCategory.Identifier, JsonConvert.SerializeObject(defaultCategory));

            // Add my sources after the article panel
            int insertLocation = (categories.Count > 0 && string.Equals(categories[0], Platform.Configuration.ConfigurationManager.Custom.GetString("ArticleCategorySetting"), StringComparison.InvariantCultureIgnoreCase)) ? 1 : 0;
            categories.Insert(insertLocation, defaultCategory.Identifier);

            // Obtain persisted sources - necessary because we no longer populate MySources cluster
            // with the defaults.
            var sourcesProvider = new MergedSourceListProvider(
                new NetworkInfo("MarketSourcesData"),
                new PartnerListProvider(new NetworkInfo("FeaturedSourcesDataSource"), currentMarket),
                new SourcesListProvider(new NetworkInfo("RSS"), currentMarket), currentMarket);

            // The Wait below blocks this thread until the persisted sources are loaded or
            // refreshed; a faulted task surfaces there as an AggregateException.
            var persistedSources = new SourceListPersistedProvider(sourcesProvider, null, currentMarket);

            // get cached settings and refresh if possible
            persistedSources.GetPersistedSources(networkOptions).Wait();

            // Add temp cluster on top of home
            var tempCluster = PersonalizationUtils.CreateCategoryDataModel(
                TempClusterId, currentMarket, "NewsApp.Controls.TempClusterWrapper", DateTime.UtcNow);
            categoriesDatamodel.Add(tempCluster.Identifier, JsonConvert.SerializeObject(tempCluster));
            categories.Insert(0, tempCluster.Identifier);

            // Add hero cluster on top of everything
            var heroCluster = PersonalizationUtils.CreateCategoryDataModel(
                HeroClusterId, currentMarket, "NewsApp.Controls.HeroControl", DateTime.UtcNow);
            categoriesDatamodel.Add(heroCluster.Identifier, JsonConvert.SerializeObject(heroCluster));
            categories.Insert(0, heroCluster.Identifier);

            // Add temp cluster on bottom of home
            var tempClusterNextSteps = PersonalizationUtils.CreateCategoryDataModel(
                NextStepsClusterId, currentMarket, "NewsApp.Controls.TempClusterWrapper", DateTime.UtcNow);
            categoriesDatamodel.Add(tempClusterNextSteps.Identifier, JsonConvert.SerializeObject(tempClusterNextSteps));
            categories.Add(tempClusterNextSteps.Identifier);

            // Always returns true once all four defaults are inserted.
            return true;
        }

        /// <summary>
        /// Returns the upgrade flag as read from settings, or false when settings is null. A true
        /// result means a migration was attempted, even if it failed and the stored lists were
        /// removed.
        /// </summary>
        protected override bool MigrateClustersForUpgrade(IEnumerable<EntityListPanel> items, ISettingsManager settings)
        {
            bool isNewsClusterUpgradeNeeded = false;
            if (settings != null && settings.TryGetValue(Constants.IsNewsClusterUpgradeNeeded, out isNewsClusterUpgradeNeeded))
            {
                if (isNewsClusterUpgradeNeeded)
                {
                    var currentMarket = Platform.Globalization.Marketization.GetCurrentMarket();
                    try
                    {
                        string storedCategoriesValue = settings.GetEntityValue(EntityTypes.Categories, currentMarket);
                        string[] storedCategories = Common.Settings.Settings.GetItemsFromCollection(storedCategoriesValue);

                        string storedSourcesValue = settings.GetEntityValue(EntityTypes.Providers, currentMarket);
                        string[] storedSources = Common.Settings.Settings.GetItemsFromCollection(storedSourcesValue);

                        // Keyed by lower-cased panel title so stored titles match regardless of
                        // case. Two panels whose titles differ only by case make Add throw, which
                        // falls into the catch below.
                        Dictionary<string, EntityListPanel> panelTitleMap = new Dictionary<string, EntityListPanel>();
                        foreach (var item in items)
                        {
                            panelTitleMap.Add(item.Title.ToLowerInvariant(), item);
                        }

                        // Titles with a matching panel are replaced in place by that panel's Id,
                        // and entries with no match are kept as stored. For example, a stored
                        // "World" matches a panel titled "world" and becomes that panel's Id.
                        for (var i = 0; i < storedCategories.Length; ++i)
                        {
                            var storedCatTitle = storedCategories[i].ToLowerInvariant();
                            if (panelTitleMap.ContainsKey(storedCatTitle))
                            {
                                storedCategories[i] = panelTitleMap[storedCatTitle].Id;
                            }
                        }
                        for (var i = 0; i < storedSources.Length; ++i)
                        {
                            var storedSrcTitle = storedSources[i].ToLowerInvariant();
                            if (panelTitleMap.ContainsKey(storedSrcTitle))
                            {
                                storedSources[i] = panelTitleMap[storedSrcTitle].Id;
                            }
                        }

                        // Look up dictionaries
                        Dictionary<string, string> categoriesDatamodel = new Dictionary<string, string>();
                        // Each entry gets a data model keyed by its possibly rewritten value; a
                        // duplicate entry makes Add throw and sends control to the catch.
                        foreach (var category in storedCategories)
                        {
                            var curtime = DateTime.UtcNow;
                            var categoryDataModel = PersonalizationUtils.CreateCategoryDataModel(category, currentMarket, "NewsApp.Controls.CategoryControl", createdTime:curtime);
                            var serializedCategory = JsonConvert.SerializeObject(categoryDataModel);
                            categoriesDatamodel.Add(category, serializedCategory);
                            
                        }

                        Dictionary<string, string> sourcesDatamodel = new Dictionary<string, string>();
                        foreach (var source in storedSources)
                        {
                            var curtime = DateTime.UtcNow;
                            // Sources get a modified time where categories get a created time.
                            var sourceDataModel = PersonalizationUtils.CreateCategoryDataModel(source, currentMarket, "NewsApp.Controls.CategoryControl", modifiedTime:curtime);
                            var serializedSource = JsonConvert.SerializeObject(sourceDataModel);
                            sourcesDatamodel.Add(source, serializedSource);
                        }

                        // The lists are written back only after every step above succeeded, each
                        // with its data models.
                        settings.SetEntityValue(EntityTypes.Categories, currentMarket, Common.Settings.Settings.GetCollectionFromItems(storedCategories), categoriesDatamodel);
                        settings.SetEntityValue(EntityTypes.Providers, currentMarket, Common.Settings.Settings.GetCollectionFromItems(storedSources), sourcesDatamodel);
                    }
                    catch (Exception)
                    {
                        // On any failure both stored lists for the current market are removed, so
                        // a partially written result is not kept.
                        settings.Remove(Common.Settings.Settings.GetEntitySettingKey(EntityTypes.Categories, currentMarket));
                        settings.Remove(Common.Settings.Settings.GetEntitySettingKey(EntityTypes.Providers, currentMarket));
                    }
                    finally
                    {
                        // Clearing the flag in finally makes the migration run at most once each
                        // time the flag is set, on success or failure.
                        settings.Remove(Constants.IsNewsClusterUpgradeNeeded);
                    }
                }
            }

            return isNewsClusterUpgradeNeeded;
        }
    }
}
