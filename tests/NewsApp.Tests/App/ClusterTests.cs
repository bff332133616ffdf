/*
 * These tests cover three things: the home clusters, the ordered category list the app stores for
 * each market, and the pages the framework builds from the app's providers. Each of these is
 * resolved from ApplicationRoot.Container. Every test begins with TestSupport.FreshPhone, so
 * settings stored by an earlier test are not seen. The asserts read the stored settings after the
 * NewsCluster provider has been read for en-us.
 */
using System.Linq;
using Microsoft.Amp.PersonalDataPlatform.DataClient.News.DataModel.Internal;
using Newtonsoft.Json;
using ValmeTec.Phone.Common.Providers;
using ValmeTec.Phone.Common.Utils;
using ValmeTec.Phone.Common.ViewModels;
using ValmeTec.Phone.NewsApp;
using ValmeTec.Phone.NewsApp.Resources;
using Xunit;

namespace NewsApp.Tests.App
{
    public class ClusterTests
    {
        private static string[] HomeClusterTitles()
        {
            // Result blocks on the provider's task, so a fault in the provider reaches the test as
            // an AggregateException.
            var provider = ApplicationRoot.Container.ResolveNamed<IItemsProvider<EntityListPanel>, string>("NewsCluster", "en-us");
            return provider.GetItemsAsync(NetworkOptions.None).Result.Select(panel => panel.Title).ToArray();
        }

        [Fact]
        public void WithNothingStoredTheDefaultClustersSurroundTheFeedsCategories()
        {
            TestSupport.FreshPhone();

            // Only the four feed categories come back as panels. The hero, TempCluster, MySources
            // and NextSteps entries stay in the stored list, each with its own data model.
            Assert.Equal(new[] { "World", "Technology", "Business", "Sports" }, HomeClusterTitles());
            Assert.Equal("hero|TempCluster|world|MySources|technology|business|sports|NextSteps", TestSupport.Settings.GetEntityValue(EntityTypes.Categories, "en-us"));
            Assert.Equal("NewsApp.Controls.HeroControl", JsonConvert.DeserializeObject<CategoryDataModel>(TestSupport.Settings.GetEntityDataModel("hero", EntityTypes.Categories, "en-us")).ControlType);
            Assert.Equal("NewsJS.Personalization.MySourcesControl", JsonConvert.DeserializeObject<CategoryDataModel>(TestSupport.Settings.GetEntityDataModel("MySources", EntityTypes.Categories, "en-us")).ControlType);
            Assert.NotNull(TestSupport.Settings.GetEntityDataModel("NextSteps", EntityTypes.Categories, "en-us"));
        }

        [Fact]
        public void AfterAnUpgradeStoredTitlesBecomeIdsAndAFailedMigrationDropsBothLists()
        {
            TestSupport.FreshPhone();
            TestSupport.Settings.AddOrUpdateValue("IsNewsClusterUpgradeNeeded", true);
            TestSupport.Settings.SetEntityValue(EntityTypes.Categories, "en-us", "Sports|World|Local", null);
            TestSupport.Settings.SetEntityValue(EntityTypes.Providers, "en-us", "technology|Daily Wire", null);

            // The stored titles Sports and World name known categories, so they become their ids.
            // Local matches no category, so it is kept as it was and gives no panel. The providers
            // list is left unchanged.
            Assert.Equal(new[] { "Sports", "World" }, HomeClusterTitles());
            Assert.Equal("sports|world|Local", TestSupport.Settings.GetEntityValue(EntityTypes.Categories, "en-us"));
            Assert.Equal("technology|Daily Wire", TestSupport.Settings.GetEntityValue(EntityTypes.Providers, "en-us"));
            Assert.Equal("world", JsonConvert.DeserializeObject<CategoryDataModel>(TestSupport.Settings.GetEntityDataModel("world", EntityTypes.Categories, "en-us")).Identifier);
            Assert.False(TestSupport.Settings.TryGetValue("IsNewsClusterUpgradeNeeded", out bool _));

            TestSupport.Settings.AddOrUpdateValue("IsNewsClusterUpgradeNeeded", true);
            // Once World becomes world, this list holds world twice. The test expects this to
            // count as a failed migration, which falls back to the default clusters and removes
            // the providers list.
            TestSupport.Settings.SetEntityValue(EntityTypes.Categories, "en-us", "World|world", null);

            Assert.Equal(4, HomeClusterTitles().Length);
            Assert.Null(TestSupport.Settings.GetEntityValue(EntityTypes.Providers, "en-us"));
            Assert.StartsWith("hero|TempCluster|world|MySources", TestSupport.Settings.GetEntityValue(EntityTypes.Categories, "en-us"));
            Assert.False(TestSupport.Settings.TryGetValue("IsNewsClusterUpgradeNeeded", out bool _));
        }

        [Fact]
        public void PagesTheFrameworkBuildsFromTheAppsProviders()
        {
            TestSupport.FreshPhone();

            // MultiNews for en-us shows the same four categories as the home clusters.
            var multiNews = ApplicationRoot.Container.ResolveNamed<ICompositePageMetadataProvider, string>("MultiNews", "en-us").GetMetadataAsync().Result;
            Assert.Equal(AppResources.TitleHeadlines, multiNews.Title);
            Assert.Equal(new[] { "World", "Technology", "Business", "Sports" }, multiNews.Panels.Select(panel => panel.Title));
            Assert.Equal(5, ((EntityListPanel)multiNews.Panels[0]).Items.Count);

            var settings = ApplicationRoot.Container.Resolve<ISettingsPanelsProvider>().GetMetadataAsync().Result;
            Assert.Equal(new[] { "Options", "Permissions", "About", "Account" }, settings.Panels.Select(panel => panel.Title));

            var fre = ApplicationRoot.Container.Resolve<IFREProvider>();
            Assert.Equal(AppResources.FREWelcomeText, fre.WelcomeText);
            Assert.True(fre.HasMoreSettings);
        }
    }
}
