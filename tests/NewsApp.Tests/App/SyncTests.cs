/*
 * Exercises roaming sync of user personalization: downloading a cloud document into local
 * settings, uploading local settings to it, and merging local and server data when sync is
 * enabled. The Cloud helper serializes a model with Json.NET into the isolated storage file that
 * the PersonalizationManager loads from and writes to, so that file acts as the cloud copy.
 * Resolver fetches the conflict resolver from the container for direct calls. Handlers on the
 * static ResolveComplete event are removed in finally so they cannot observe later tests.
 * OtherDomain is personalized data of a foreign kind, used to check that the resolver rejects it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Microsoft.Amp.PersonalDataPlatform.DataClient.News;
using Microsoft.Amp.PersonalDataPlatform.DataClient.News.DataModel.Internal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Platform.Storage;
using ValmeTec.Phone.Common;
using ValmeTec.Phone.Common.Utils;
using ValmeTec.Phone.NewsApp;
using ValmeTec.Phone.NewsApp.Personalization;
using Xunit;

namespace NewsApp.Tests.App
{
    public class SyncTests
    {
        private static IPersonalizedConflictResolver Resolver
        {
            // Resolved on each access; the registration tests show the container returns one
            // instance each time.
            get { return ApplicationRoot.Container.Resolve<IPersonalizedConflictResolver>(); }
        }

        private static CategoryDataModel Category(string id, bool deleted = false)
        {
            // Every category is made for the en-us market; deleted marks it as removed.
            return new CategoryDataModel { Identifier = id, Market = "en-us", Deleted = deleted };
        }

        private static string Cloud(NewsPersonalizedDataModel model)
        {
            var json = JsonConvert.SerializeObject(model);
            File.WriteAllText(IsolatedStorageFile.FullPath(PersonalizationManager.CloudDocument), json);
            // Returns the JSON it wrote, so the upload test can check that the file is left
            // unchanged.
            return json;
        }

        private class OtherDomain : IPersonalizedData
        {
        }

        [Fact]
        public void DownloadWritesTheCloudsCategoriesSourcesAndTopicsAndTellsWhatChanged()
        {
            TestSupport.FreshPhone();
            // Pre-stores metadata for the ledger source so the test can check that the download
            // keeps it.
            TestSupport.Settings.SetEntityValue(EntityTypes.DefaultSource, null, "ledger", null, new Dictionary<string, string> { { "ledger", "{\"id\":\"ledger\"}" } });
            var changes = new List<NewsPersonalizedConflictResolutionEventArgs>();
            NewsPersonalizedConflictResolver.ResolveCompleteHandler handler = (sender, e) => changes.Add(e);
            NewsPersonalizedConflictResolver.ResolveComplete += handler;
            try
            {
                // A document marked IsNew with one topic: the test expects no change event and no
                // topics written locally, but the synced-once flag set.
                Cloud(new NewsPersonalizedDataModel { IsNew = true, TopicList = new List<TopicDataModel> { new TopicDataModel { Identifier = "Mars" } } });
                ApplicationService.Container.Resolve<IPersonalizationManager>().LoadAsync().Wait();
                Assert.Empty(changes);
                Assert.Null(TestSupport.Settings.GetEntityValue(EntityTypes.Topics));
                Assert.True(TestSupport.Settings.GetValueOrDefault("IsRoamingDataSyncedOnce", false));

                // Second download: categories under upper-case EN-US with one deleted, one source
                // given by id and one by feed URL only, and the same topic.
                Cloud(new NewsPersonalizedDataModel
                {
                    PerMarketCategories = new List<CategoriesDataModel> { new CategoriesDataModel { Market = "EN-US", CategoryList = new List<CategoryDataModel> { Category("world"), Category("sports", true) } } },
                    SourceDefinitionList = new List<SourceDataModel> { new SourceDataModel { SourceId = "ledger" }, new SourceDataModel { FeedURI = "http://blog/feed" } },
                    TopicList = new List<TopicDataModel> { new TopicDataModel { Identifier = "Mars" } }
                });
                ApplicationService.Container.Resolve<IPersonalizationManager>().LoadAsync().Wait();
            }
            finally
            {
                NewsPersonalizedConflictResolver.ResolveComplete -= handler;
            }

            // Live categories go to Category and deleted ones to DefaultCategory, under the
            // lowercased market.
            Assert.Equal("world", TestSupport.Settings.GetEntityValue(EntityTypes.Category, "en-us"));
            Assert.Equal("sports", TestSupport.Settings.GetEntityValue(EntityTypes.DefaultCategory, "en-us"));
            // Sources are joined with '|', with the feed URL used where there is no SourceId; the
            // metadata stored for ledger survives.
            Assert.Equal("ledger|http://blog/feed", TestSupport.Settings.GetEntityValue(EntityTypes.DefaultSource));
            Assert.Equal("{\"id\":\"ledger\"}", TestSupport.Settings.GetEntityMetadata("ledger", EntityTypes.DefaultSource));
            Assert.Equal("Mars", TestSupport.Settings.GetEntityValue(EntityTypes.Topics));
            // Receiving sources ends the NewsSources first run.
            Assert.False(TestSupport.Settings.IsFRE("NewsSources"));
            // Only the second download raises ResolveComplete, exactly once, with all three change
            // flags set.
            var change = Assert.Single(changes);
            Assert.Equal((true, true, true), (change.CategoriesChanged, change.SourcesChanged, change.TopicsChanged));
            // ResolveToLocal rejects data of another domain with PersonalDataPlatformException.
            Assert.Throws<PersonalDataPlatformException>(() => Resolver.ResolveToLocal(new OtherDomain()));
        }

        [Fact]
        public void UploadSendsTheCloudsDataUntilTheFirstDownloadThenTheLocalData()
        {
            TestSupport.FreshPhone();
            TestSupport.Settings.SetEntityValue(EntityTypes.Category, "en-us", "world", new Dictionary<string, string> { { "world", JsonConvert.SerializeObject(Category("world")) } });
            TestSupport.Settings.SetEntityValue(EntityTypes.DefaultCategory, "en-us", "sports", new Dictionary<string, string> { { "sports", JsonConvert.SerializeObject(Category("sports", true)) } });
            TestSupport.Settings.SetEntityValue(EntityTypes.Topics, null, "Mars", new Dictionary<string, string> { { "Mars", "{\"Identifier\":\"Mars\"}" } });
            TestSupport.Settings.SetEntityValue(EntityTypes.DefaultSource, null, "ledger", new Dictionary<string, string> { { "ledger", "{\"SourceId\":\"ledger\"}" } });
            // The cloud file holds data other than the local data, so an unchanged file shows that
            // nothing was uploaded.
            var cloud = Cloud(new NewsPersonalizedDataModel { TopicList = new List<TopicDataModel> { new TopicDataModel { Identifier = "Football" } } });
            var personalization = ApplicationService.Container.Resolve<IPersonalizationManager>();

            // Before the first download (IsRoamingDataSyncedOnce unset), the update must leave the
            // cloud document as it was.
            personalization.ScheduleUpdateAsync(false).Wait();
            Assert.Equal(cloud, File.ReadAllText(IsolatedStorageFile.FullPath(PersonalizationManager.CloudDocument)));

            // Once marked as synced, the update writes the local data: per-market categories,
            // deleted ones included, in stored order, plus topics and sources.
            TestSupport.Settings.AddOrUpdateValue("IsRoamingDataSyncedOnce", true);
            personalization.ScheduleUpdateAsync(false).Wait();
            var uploaded = JsonConvert.DeserializeObject<NewsPersonalizedDataModel>(File.ReadAllText(IsolatedStorageFile.FullPath(PersonalizationManager.CloudDocument)));
            Assert.Equal(new[] { "world", "sports" }, uploaded.PerMarketCategories.Single(c => c.Market == "en-us").CategoryList.Select(c => c.Identifier));
            Assert.Equal("Mars", uploaded.TopicList.Single().Identifier);
            Assert.Equal("ledger", uploaded.SourceDefinitionList.Single().SourceId);

            // ResolveToDefaults clears local topics and categories and restarts the NewsSources
            // first run.
            Resolver.ResolveToDefaults();
            Assert.Null(TestSupport.Settings.GetEntityValue(EntityTypes.Topics));
            Assert.Null(TestSupport.Settings.GetEntityValue(EntityTypes.Category, "en-us"));
            Assert.True(TestSupport.Settings.IsFRE("NewsSources"));
            var remote = new NewsPersonalizedDataModel();
            // ResolveFromLocal is expected to return the very remote instance it was given.
            Assert.Same(remote, Resolver.ResolveFromLocal(remote));
        }

        [Fact]
        public void SyncEnabledMergesLocalAndServerItemsWithServerDeletionsWinning()
        {
            TestSupport.FreshPhone();
            // Local topics are mars and Elections; the server has Mars with an extra field, a
            // deleted elections, and a new Football.
            TestSupport.Settings.SetEntityValue(EntityTypes.Topics, null, "mars|Elections", new Dictionary<string, string> { { "mars", "{\"Identifier\":\"mars\"}" }, { "Elections", "{\"Identifier\":\"Elections\"}" } });
            TestSupport.Settings.SetEntityValue(EntityTypes.Category, "en-gb", "business", new Dictionary<string, string> { { "business", JsonConvert.SerializeObject(Category("business")) } });
            var server = new NewsPersonalizedDataModel
            {
                IsPersonalizationEnabled = true,
                TopicList = new List<TopicDataModel>
                {
                    new TopicDataModel { Identifier = "Mars", UnknownFields = new Dictionary<string, JToken> { { "color", "red" } } },
                    new TopicDataModel { Identifier = "elections", Deleted = true },
                    new TopicDataModel { Identifier = "Football" }
                },
                PerMarketCategories = new List<CategoriesDataModel>
                {
                    new CategoriesDataModel { Market = "de-de", CategoryList = new List<CategoryDataModel> { Category("sport") } },
                    new CategoriesDataModel { Market = "EN-GB", CategoryList = new List<CategoryDataModel> { Category("science") } }
                }
            };

            // Only the server model is passed; the local side comes from settings.
            var merged = (NewsPersonalizedDataModel)Resolver.ResolveSyncEnabledConflicts(null, null, server);

            Assert.True(merged.IsPersonalizationEnabled);
            // Matching ignores case: mars keeps its local spelling while taking the server's
            // unknown fields, the deleted server entry replaces Elections entirely, spelling
            // included, and server-only topics follow the local ones.
            Assert.Equal(new[] { "mars", "elections", "Football" }, merged.TopicList.Select(t => t.Identifier));
            Assert.Equal("red", (string)merged.TopicList[0].UnknownFields["color"]);
            Assert.True(merged.TopicList[1].IsDeleted());
            // Markets come out lowercased: local en-gb first, then server-only de-de, then an
            // added en-us entry with no categories.
            Assert.Equal(new[] { "en-gb", "de-de", "en-us" }, merged.PerMarketCategories.Select(c => c.Market));
            // Within a market, local categories come before server ones.
            Assert.Equal(new[] { "business", "science" }, merged.PerMarketCategories[0].CategoryList.Select(c => c.Identifier));
            Assert.Equal("sport", merged.PerMarketCategories[1].CategoryList.Single().Identifier);
            Assert.Empty(merged.PerMarketCategories[2].CategoryList);

            // With no server data, the merge still returns the local categories.
            var noServerData = (NewsPersonalizedDataModel)Resolver.ResolveSyncEnabledConflicts(null, null, null);
            Assert.Equal("business", noServerData.PerMarketCategories.Single(c => c.Market == "en-gb").CategoryList.Single().Identifier);
            // Foreign-domain server data throws InvalidDomainException here, a different exception
            // from the one ResolveToLocal throws.
            Assert.Throws<InvalidDomainException>(() => Resolver.ResolveSyncEnabledConflicts(null, null, new OtherDomain()));
        }
    }
}
