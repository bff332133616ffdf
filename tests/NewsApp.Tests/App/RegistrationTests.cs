/*
 * Checks that the application's dependency container wires each service to the expected concrete
 * provider with the expected data source, market and arguments. A single test resolves every
 * registration and casts each result to its concrete type, so it can read the fields the
 * registration should have set. Three helpers compare the shared pieces: a market provider's
 * source and market, a tile manager's page URI and logo paths, and the two inner providers of a
 * cluster provider. Each helper casts, so a registration bound to a different type fails with an
 * invalid cast rather than with an assertion.
 */
using System;
using Microsoft.Amp.PersonalDataPlatform.DataClient.News;
using Platform.Globalization;
using ValmeTec.Phone.Common;
using ValmeTec.Phone.Common.Models;
using ValmeTec.Phone.Common.Providers;
using ValmeTec.Phone.Common.Providers.BdiProviders;
using ValmeTec.Phone.Common.Providers.BedrockProviders;
using ValmeTec.Phone.Common.Providers.Decorators;
using ValmeTec.Phone.Common.Tile;
using ValmeTec.Phone.Common.Utils;
using ValmeTec.Phone.Common.ViewModels;
using ValmeTec.Phone.NewsApp;
using ValmeTec.Phone.NewsApp.Providers;
using ValmeTec.Phone.NewsApp.Resources;
using Xunit;

namespace NewsApp.Tests.App
{
    public class RegistrationTests
    {
        /// <summary>
        /// Compares the data source id from the provider's NetworkInfo and its Market; a null
        /// market means the provider was resolved without a market argument, as the parameterless
        /// RegionListProvider case expects.
        /// </summary>
        private static void AssertSource(MarketDataProvider provider, string dataSourceId, string market)
        {
            Assert.Equal(dataSourceId, provider.NetworkInfo.DataSourceId);
            Assert.Equal(market, provider.Market);
        }

        private static void AssertLogos(ITileManager manager, string pageUri, string logo)
        {
            // Casting to IconicTileManager makes a manager of any other kind throw.
            var tileManager = (IconicTileManager)manager;
            Assert.Equal(pageUri, tileManager.PageUri.OriginalString);
            // The logo name expands to two size variants, e.g. "Topic" must give
            // Assets/Logos/Topic_110.png and Assets/Logos/Topic_202.png.
            Assert.Equal("Assets/Logos/" + logo + "_110.png", tileManager.LogoSource.OriginalString);
            Assert.Equal("Assets/Logos/" + logo + "_202.png", tileManager.WideLogoSource.OriginalString);
        }

        /// <summary>The feed panels behind a cluster provider: the panels provider and the definitions provider.</summary>
        private static void AssertClusters(IItemsProvider<EntityListPanel> provider, string feed, int limit)
        {
            var filtered = (NewsClusterDefinitionsPanelsProvider)provider;
            var panels = (EntityListPanelsProvider)filtered.PanelsProvider;
            // Both inner providers are checked against en-gb, so only callers resolving with that
            // market can use this helper.
            AssertSource(panels, feed, "en-gb");
            Assert.Equal(limit, panels.ArticleLimit);
            // The definitions side reads the same cluster-definition source whatever feed the
            // panels use.
            AssertSource((NewsClusterDefinitionsProvider)filtered.DefinitionsProvider, "BingDailyClusterDefinitions", "en-gb");
        }

        [Fact]
        public void EveryRegistrationResolvesToItsProviderWithItsArguments()
        {
            var container = ApplicationRoot.Container;
            // ApplicationRoot and ApplicationService must hand out the same container instance;
            // otherwise registrations seen through one would be missing through the other.
            Assert.Same(ApplicationService.Container, container);

            // Each entry is name:dataSourceId, e.g. "RSS:RSS" resolves the NetworkInfo named RSS
            // and expects DataSourceId RSS; a name containing ':' would break the split.
            foreach (var entry in new[] { "TodayFeed:MarketCMSTodayFeed3", "FeatureSources:FeaturedSourcesDataSource", "MarketSources:MarketSourcesData", "SourcesInfo:MarketSourcesInfoCMS2", "RSS:RSS", "MinTodayFeed:MarketCMSTodayFeed3_adsTopNews", "HeroFeed:MarketCMSTodayFeed3_hero", "VideoFeed:TestVideoPanoFeed" })
            {
                Assert.Equal(entry.Split(':')[1], container.ResolveNamed<NetworkInfo>(entry.Split(':')[0]).DataSourceId);
            }

            // Compared by type name, so the concrete type need not be visible to the test.
            Assert.Equal("BingDailyPanelsProvider", container.Resolve<IBingDailyPanelProvider>().GetType().Name);
            AssertSource(container.Resolve<RegionListProvider, string>("en-gb"), "MarketSourcesData", "en-gb");
            // Without an argument the region list still uses the same source, but with no market.
            AssertSource(container.Resolve<RegionListProvider>(), "MarketSourcesData", null);
            Assert.IsType<RegionListProvider>(container.Resolve<IItemsProvider<RegionSourceInfoModel>>());
            AssertSource(container.Resolve<SourcesListProvider, string>("en-gb"), "RSS", "en-gb");
            AssertSource(container.Resolve<SourcesUrlProvider, string>("en-gb"), "MarketSourcesInfoCMS2", "en-gb");
            AssertSource(container.Resolve<PartnerListProvider, string>("en-gb"), "FeaturedSourcesDataSource", "en-gb");
            Assert.IsType<NewsTopicPanelsProvider>(container.Resolve<NewsTopicPanelsProvider>());
            Assert.IsType<NewsTopicPanelsProvider>(container.ResolveNamed<ICompositePageMetadataProvider>("BDITopic"));
            Assert.IsType<TopicsPanelProvider>(container.Resolve<ITopicsPanelProvider>());
            // The suggestions provider takes the market that is current at resolve time.
            Assert.Equal(Marketization.GetCurrentMarket(), ((BingQuerySuggestionsProvider)container.Resolve<IQuerySuggestionsProvider<string>>()).Market);

            var hero = new NetworkInfo("MarketCMSTodayFeed3_hero");
            // Assert.Same proves the hero provider keeps the NetworkInfo instance it is given
            // instead of building its own.
            Assert.Same(hero, ((HeroProvider)container.Resolve<IModelProvider<HeroModel>, NetworkInfo>(hero)).NetworkInfo);
            // Named resolutions take positional arguments, here category id then market; the
            // Bedrock registration supplies the feed source itself.
            var bedrock = (EntityListProvider)container.ResolveNamed<IItemsProvider<EntityModel>, string, string>("Bedrock", "world", "en-gb");
            AssertSource(bedrock, "MarketCMSTodayFeed3", "en-gb");
            Assert.Equal("world", bedrock.CategoryId);
            // Unnamed, the same service takes a NetworkInfo first, so the caller picks the feed.
            var videos = (EntityListProvider)container.Resolve<IItemsProvider<EntityModel>, NetworkInfo, string, string>(new NetworkInfo("TestVideoPanoFeed"), "videos", "en-gb");
            AssertSource(videos, "TestVideoPanoFeed", "en-gb");
            Assert.Equal("videos", videos.CategoryId);
            // The preview registration takes only the query; its source is fixed by the
            // registration.
            var preview = (BingNewsProvider)container.ResolveNamed<IItemsProvider<EntityModel>, string>("BDITopicPreview", "Mars");
            Assert.Equal(("NewsSearchPreview_2.0", "Mars"), (preview.NetworkInfo.DataSourceId, preview.Query));

            // With a market argument the source list is a merged provider whose partners and RSS
            // parts get the same market.
            var merged = (MergedSourceListProvider)container.Resolve<IItemsProvider<SourceModel>, string>("en-gb");
            AssertSource(merged, "MarketSourcesData", "en-gb");
            AssertSource(merged.Partners, "FeaturedSourcesDataSource", "en-gb");
            AssertSource(merged.RssSources, "RSS", "en-gb");
            // Adding a NetworkInfo gives a persisted wrapper around a merged provider plus a
            // region list, all on the given market.
            var persisted = (SourceListPersistedProvider)container.Resolve<IItemsProvider<SourceModel>, NetworkInfo, string>(new NetworkInfo("MarketSourcesData"), "en-gb");
            AssertSource((MergedSourceListProvider)persisted.SourcesProvider, "MarketSourcesData", "en-gb");
            AssertSource(persisted.Regions, "MarketSourcesData", "en-gb");

            var cluster = (NewsClusterPersistedOrderProvider)container.ResolveNamed<IItemsProvider<EntityListPanel>, string>("NewsCluster", "en-gb");
            // The type name is a subclass of NewsClusterPersistedOrderProvider, which is why the
            // cast above succeeds.
            Assert.Equal("NewsClusterPersistedOrderWithDefaultsProvider", cluster.GetType().Name);
            // The cluster panels read the ads top-news feed with an article limit of 4.
            AssertClusters(cluster.PanelsProvider, "MarketCMSTodayFeed3_adsTopNews", 4);
            AssertClusters(container.ResolveNamed<IItemsProvider<EntityListPanel>, string>("NewsClusterAllEntities", "en-gb"), "MarketCMSTodayFeed3_adsTopNews", 4);
            var multiNews = (EntityPanelsToCompositePageProvider)container.ResolveNamed<ICompositePageMetadataProvider, string>("MultiNews", "en-gb");
            Assert.Equal(AppResources.TitleHeadlines, multiNews.Title);
            // MultiNews wraps the cluster panels in an ad layer and a persisted-order layer; at
            // the bottom they use the plain feed and a limit of -1, unlike the 4 above.
            AssertClusters(((NewsClusterPersistedOrderProvider)((AdEntityListProvider)multiNews.PanelsProvider).PanelsProvider).PanelsProvider, "MarketCMSTodayFeed3", -1);

            Assert.Same(AppResources.ResourceManager, ((RetailModeProvider)container.Resolve<IRetailModeProvider>()).ResourceManager);
            Assert.IsType<NewsFREProvider>(container.Resolve<IFREProvider>());
            Assert.Equal("SettingsPanelsProvider", container.Resolve<ISettingsPanelsProvider>().GetType().Name);
            Assert.IsType<PermissionsProvider>(container.Resolve<IPermissionsProvider>());
            Assert.Equal("News", ((AboutProvider)container.Resolve<IAboutProvider>()).Title);
            Assert.Equal(AppResources.ApplicationTitle, container.ResolveNamed<string>("AppTitle"));
            Assert.Equal("MarketCMSTodayFeed3_adsTopNews", ((AdProvider)container.Resolve<IAdProvider>()).NetworkInfo.DataSourceId);
            // The ad service must hold the same ad provider instance that the container returns,
            // so the container keeps one instance of it.
            Assert.Same(container.Resolve<IAdProvider>(), ((AdService)container.Resolve<IAdService>()).AdProvider);
            // For these services, repeated resolutions return one instance, so any state they hold
            // is shared across the app.
            Assert.Same(container.Resolve<IFREProvider>(), container.Resolve<IFREProvider>());
            Assert.Same(container.Resolve<IAdService>(), container.Resolve<IAdService>());
            Assert.IsType<NewsPersonalizedDataFactory>(container.Resolve<Platform.Storage.IPersonalizedDataFactory>());
            Assert.Same(container.Resolve<Platform.Storage.IPersonalizedDataFactory>(), container.Resolve<Platform.Storage.IPersonalizedDataFactory>());
            Assert.IsType<NewsPersonalizedConflictResolver>(container.Resolve<IPersonalizedConflictResolver>());
            Assert.Same(container.Resolve<IPersonalizedConflictResolver>(), container.Resolve<IPersonalizedConflictResolver>());

            // Every tile manager gets the same relative page; only the logo name varies by
            // registration and entity type.
            var page = new Uri("/Topic.xaml", UriKind.Relative);
            // The News tile manager picks its logo from the EntityTypes argument: Topic gives the
            // Topic logo, Source the Source logo.
            AssertLogos(container.ResolveNamed<ITileManager, string, Uri, EntityTypes>("News", "Mars", page, EntityTypes.Topic), "/Topic.xaml", "Topic");
            AssertLogos(container.ResolveNamed<ITileManager, string, Uri, EntityTypes>("News", "Daily", page, EntityTypes.Source), "/Topic.xaml", "Source");
            // These registrations take no entity type and each uses a fixed logo.
            AssertLogos(container.ResolveNamed<ITileManager, string, Uri>("GroupedEntityListPanels", "World", page), "/Topic.xaml", "Category");
            AssertLogos(container.ResolveNamed<ITileManager, string, Uri>("PartnerPano", "Daily", page), "/Topic.xaml", "Source");

            // Checks the label text mapped to the notification permission.
            Assert.Equal("Breaking news alerts", PermissionMap.keyToInfoMap[Permission.NotificationAllowed].Label());
        }
    }
}
