/*
 * Builds the app's dependency-injection container by taking the shared application container and
 * adding news-specific registrations to it. The build runs when the static Container field is
 * initialized. Named NetworkInfo entries map short keys to data source names. Provider
 * registrations resolve those entries by key, and many also take a market string at resolve time.
 * Each factory is a lambda, so nothing is constructed until a caller resolves it. That lets a
 * registration refer to entries added later, and lets the two public panel builders read the
 * Container field after it has been assigned.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Practices.Mobile.ContainerModel;
using ValmeTec.Phone.Common;
using ValmeTec.Phone.Common.Models;
using ValmeTec.Phone.Common.Providers;
using ValmeTec.Phone.Common.Providers.BedrockProviders;
using ValmeTec.Phone.Common.Providers.Decorators;
using ValmeTec.Phone.Common.Providers.BdiProviders;
using ValmeTec.Phone.Common.Utils;
using ValmeTec.Phone.Common.ViewModels;
using ValmeTec.Phone.Common.Tile;
using ValmeTec.Phone.NewsApp.Providers;
using ValmeTec.Phone.NewsApp.Resources;
using Microsoft.Amp.PersonalDataPlatform.DataClient.News;
using Platform.Configuration;

namespace ValmeTec.Phone.NewsApp
{
    public static class ApplicationRoot
    {
        /// <summary>
        /// Registers content providers. Most take a market string supplied at resolve time, as in
        /// c.Resolve&lt;SourcesListProvider, string&gt;(mkt), and pass it along with a NetworkInfo
        /// looked up by key.
        /// </summary>
        private static void RegisterProviders(Container container)
        {
            container.Register<IBingDailyPanelProvider>((c) =>
            {
                
                return new BingDailyPanelsProvider();

            });

            // Market-specific region list. A separate parameterless registration further down
            // builds the same type with a null market.
            container.Register<RegionListProvider, string>((c, mkt) =>
            {
                
                return new RegionListProvider(c.ResolveNamed<NetworkInfo>("MarketSources"), mkt);

            });

            container.Register<SourcesListProvider, string>((c, mkt) =>
            {
                
                return new SourcesListProvider(c.ResolveNamed<NetworkInfo>("RSS"), mkt);

            });

            container.Register<SourcesUrlProvider, string>((c, mkt) =>
            {
                
                return new SourcesUrlProvider(c.ResolveNamed<NetworkInfo>("SourcesInfo"), mkt);

            });

            container.Register<PartnerListProvider, string>((c, mkt) =>
            {
                return new PartnerListProvider(c.ResolveNamed<NetworkInfo>("FeatureSources"), mkt);
            });

            // Built from whatever ITopicsPanelProvider resolves to at the moment this is resolved,
            // and titled with the localized topics label.
            container.Register<NewsTopicPanelsProvider>((c) =>
            {
                return new NewsTopicPanelsProvider(c.Resolve<ITopicsPanelProvider>(), AppResources.TitleTopics);
            });

            container.Register<RegionListProvider>((c) =>
            {
                
                return new RegionListProvider(c.ResolveNamed<NetworkInfo>("MarketSources"), null);

            });

            container.Register<IQuerySuggestionsProvider<string>>((c) =>
            {
                
                // The autosuggest market comes from a globalization override rather than from a
                // market argument like the other registrations.
                return new BingQuerySuggestionsProvider(GlobalizationUtils.GetAutosuggestMarketOverride());

            });

            // The caller passes the NetworkInfo, so this one registration can serve any feed.
            container.Register<IModelProvider<HeroModel>, NetworkInfo>((c, info) =>
            {
                return new HeroProvider(info, null);
            });

            // Named registration, so callers must resolve it by the Bedrock name. The caller
            // supplies id and mkt, while the feed is always TodayFeed.
            container.Register<IItemsProvider<EntityModel>, string, string>("Bedrock", (c, id, mkt) =>
            {
                
                return new EntityListProvider(c.ResolveNamed<NetworkInfo>("TodayFeed"), id, mkt);

            });

            container.Register<IItemsProvider<EntityModel>, NetworkInfo, string, string>((c, info, categoryId, mkt) =>
            {
                        return new EntityListProvider(info, categoryId, mkt);
            });

            // Merges the partner and RSS source lists over MarketSources, resolving each inner
            // provider with the same mkt.
            container.Register<IItemsProvider<SourceModel>, string>((c, mkt) =>
            {
                
                return new MergedSourceListProvider(c.ResolveNamed<NetworkInfo>("MarketSources"), c.Resolve<PartnerListProvider, string>(mkt), c.Resolve<SourcesListProvider, string>(mkt), mkt);

            });

            // Does the same merge over a caller-supplied feed, then wraps it in
            // SourceListPersistedProvider together with the region list for that market.
            container.Register<IItemsProvider<SourceModel>, NetworkInfo, string>((c, info, mkt) =>
            {
                return new SourceListPersistedProvider(new MergedSourceListProvider(info, c.Resolve<PartnerListProvider, string>(mkt), c.Resolve<SourcesListProvider, string>(mkt), mkt), c.Resolve<RegionListProvider, string>(mkt),  mkt);
            });

            container.Register<IItemsProvider<RegionSourceInfoModel>>((c) =>
            {
                
                // Delegates to the parameterless RegionListProvider registration, so region items
                // are built with a null market.
                return c.Resolve<RegionListProvider>();

            });

            container.Register<IItemsProvider<EntityModel>, string>("BDITopicPreview", (c, id) =>
            {
                
                // Builds its NetworkInfo directly instead of resolving it by key, and passes a
                // null market.
                return new BingNewsProvider(new NetworkInfo("NewsSearchPreview_2.0"), id, null);

            });

            container.Register<ITopicsPanelProvider>((c) =>
            {
                return new TopicsPanelProvider();
            });

            container.Register<IItemsProvider<EntityListPanel>, string>("NewsCluster", (c, mkt) =>
            {
                // Passing true selects the minimal feed with the per-category article cap, as
                // traced in GetBingDailyFilteredEntityPanelsProvider.
                return GetBingDailyEntityPanelsProvider(true, mkt);

            });

            container.Register<IRetailModeProvider>((c) =>
            {
                return new RetailModeProvider(AppResources.ResourceManager);
            });
        }
        /// <summary>
        /// Registers app-specific implementations of shared services and relabels the notification
        /// permission entry.
        /// </summary>
        private static void RegisterAppOverrides(Container container)
        {
            // Reused within the hierarchy, so resolves share one instance instead of running the
            // factory each time.
            container.Register<IFREProvider>((c) =>
            {
            
                return new NewsFREProvider();
            }).ReusedWithin(ReuseScope.Hierarchy);

            container.Register<string>("AppTitle", (c) => 
            {
                return AppResources.ApplicationTitle;
            }).ReusedWithin(ReuseScope.Hierarchy);

            // Unlike NewsCluster, this returns the filtered panels without the persisted-order
            // wrapper.
            container.Register<IItemsProvider<EntityListPanel>, string>("NewsClusterAllEntities", (c, mkt) =>
            {
                return GetBingDailyFilteredEntityPanelsProvider(true, mkt);
            });

            container.Register<ISettingsPanelsProvider>((c) =>
            {
                
                return new SettingsPanelsProvider();

            });

            container.Register<IPermissionsProvider>((c) =>
            {

                return new PermissionsProvider();

            });

            container.Register<IAboutProvider>((c) =>
            {
                
                return new AboutProvider(AppResources.ApplicationTitle);

            });

            // The as cast yields null if the entry is not a PermissionInfo, and the map is then
            // left unchanged. Otherwise the entry is replaced with a copy that keeps the id,
            // setting key, default value and type. The copy takes its label from the app's
            // resources, read through the delegate each time it is invoked.
            PermissionInfo notificationInfo = PermissionMap.keyToInfoMap[Permission.NotificationAllowed] as PermissionInfo;
            if (notificationInfo!=null)
                PermissionMap.keyToInfoMap[Permission.NotificationAllowed] = new PermissionInfo(notificationInfo.Id, notificationInfo.SettingKey, notificationInfo.DefaultValue,
                     () => { return AppResources.LabelNotificationService; }, notificationInfo.Type);
        }

        /// <summary>
        /// Registers composite-page, ad, tile and personalization services.
        /// </summary>
        private static void RegisterGobalServices(Container container)
        {
            container.Register<ICompositePageMetadataProvider, string>("MultiNews", (c, mkt) =>
            {
                // Uses the full feed (getMinData false) and wraps the panels in
                // AdEntityListProvider before turning them into a composite page titled with the
                // headlines label.
                return new EntityPanelsToCompositePageProvider(
                    new AdEntityListProvider(GetBingDailyEntityPanelsProvider(false, mkt)),
                    AppResources.TitleHeadlines);
            });

            // Resolves the NewsTopicPanelsProvider registration, so both names end up using the
            // same factory.
            container.Register<ICompositePageMetadataProvider>("BDITopic", (c) =>
            {
                return c.Resolve<NewsTopicPanelsProvider>();
            });

            container.Register<IAdService>((c) =>
            {
                // IAdProvider is registered just below. This works because the lambda runs only
                // when IAdService is resolved, by which time all groups have been registered.
                return new AdService(c.Resolve<IAdProvider>());
            }).ReusedWithin(ReuseScope.Hierarchy);

            container.Register<IAdProvider>((c) =>
            {
                return new AdProvider(c.ResolveNamed<NetworkInfo>("MinTodayFeed"), null);
            }).ReusedWithin(ReuseScope.Hierarchy);

            // The logo pair depends on entity type: Topic gets the Topic_110 and Topic_202 images,
            // and every other type gets the Source images.
            container.Register<ITileManager, string, Uri, EntityTypes>("News", (c, name, queryString, entityType) =>
            {
                return TileManagerFactory.CreateIconicTileManager(queryString, name, keepCount: false,
                    logoSource:  entityType == EntityTypes.Topic ? new Uri("Assets/Logos/Topic_110.png", UriKind.Relative) : new Uri("Assets/Logos/Source_110.png", UriKind.Relative), 
                                 wideLogoSource: entityType == EntityTypes.Topic ? new Uri("Assets/Logos/Topic_202.png", UriKind.Relative) : new Uri("Assets/Logos/Source_202.png", UriKind.Relative));
                    
            }); 

            container.Register<ITileManager, string, Uri>("GroupedEntityListPanels", (c, name, pinnedQueryString) =>
            {
                return TileManagerFactory.CreateIconicTileManager(pinnedQueryString, name, keepCount:false,
                    logoSource: new Uri("Assets/Logos/Category_110.png", UriKind.Relative),
                    wideLogoSource: new Uri("Assets/Logos/Category_202.png", UriKind.Relative));
            });

            // Uses the same source logos as a non-topic News tile, but goes through the mapped
            // variant of the tile factory.
            container.Register<ITileManager, string, Uri>("PartnerPano", (c, name, pinnedQueryString) =>
            {
                return TileManagerFactory.CreateMappedIconicTileManager(pinnedQueryString, name, keepCount: false,
                    logoSource: new Uri("Assets/Logos/Source_110.png", UriKind.Relative),
                    wideLogoSource: new Uri("Assets/Logos/Source_202.png", UriKind.Relative));
            });

            container.Register<Platform.Storage.IPersonalizedDataFactory>((c) =>
            {
                return new NewsPersonalizedDataFactory();
            }).ReusedWithin(ReuseScope.Hierarchy);

            container.Register<IPersonalizedConflictResolver>((c) =>
            {
                return new NewsPersonalizedConflictResolver();
            }).ReusedWithin(ReuseScope.Hierarchy);

        }

        /// <summary>
        /// Maps the short keys used throughout this class to the data source names handed to
        /// NetworkInfo.
        /// </summary>
        private static void RegisterNetworkInfo(Container container)
        {
            container.Register<NetworkInfo>("TodayFeed", (c) =>
            {
                return new NetworkInfo("MarketCMSTodayFeed3");
            });

            container.Register<NetworkInfo>("FeatureSources", (c) =>
            {
                return new NetworkInfo("FeaturedSourcesDataSource");
            });

            container.Register<NetworkInfo>("MarketSources", (c) =>
            {
                return new NetworkInfo("MarketSourcesData");
            });

            container.Register<NetworkInfo>("SourcesInfo", (c) =>
            {
                return new NetworkInfo("MarketSourcesInfoCMS2");
            });

            container.Register<NetworkInfo>("RSS", (c) =>
            {
                return new NetworkInfo("RSS");
            });

            container.Register<NetworkInfo>("MinTodayFeed", (c) =>
            {
                 return new NetworkInfo("MarketCMSTodayFeed3_adsTopNews");
            });

            container.Register<NetworkInfo>("HeroFeed", (c) =>
            {
                return new NetworkInfo("MarketCMSTodayFeed3_hero");
            });

            container.Register<NetworkInfo>("VideoFeed", (c) =>
            {
                return new NetworkInfo("TestVideoPanoFeed");
            });
        }

        /// <summary>
        /// Builds the panel pipeline. An EntityListPanelsProvider over the chosen feed is combined,
        /// in NewsClusterDefinitionsPanelsProvider, with cluster definitions from
        /// BingDailyClusterDefinitions for the same market. With getMinData true, the feed is
        /// MinTodayFeed and articleLimit is read from MaxArticlesPerCategory. With false, the full
        /// MarketCMSTodayFeed3 feed is used and articleLimit stays -1.
        /// </summary>
        public static IItemsProvider<EntityListPanel> GetBingDailyFilteredEntityPanelsProvider(bool getMinData, string market = null)
        {
            NetworkInfo initialDataNetInfo = null;
            int articleLimit = -1;

            if (getMinData)
            {
                // Reads the static Container, so this path must not run before InitializeContainer
                // has returned and its result has been assigned. The registration lambdas that
                // call this method only run at resolve time.
                initialDataNetInfo = Container.ResolveNamed<NetworkInfo>("MinTodayFeed");
                articleLimit = Platform.Configuration.ConfigurationManager.Custom.GetInt32("MaxArticlesPerCategory");
            }
            else
            {
                // Uses the same data source name as the TodayFeed key, but constructs it directly
                // rather than resolving it.
                initialDataNetInfo = new NetworkInfo("MarketCMSTodayFeed3");
            }

            EntityListPanelsProvider panelsProvider = new EntityListPanelsProvider(initialDataNetInfo, articleLimit, market);
            IItemsProvider<NewsClusterDefinition> newsClusterDefinitionsProvider = new NewsClusterDefinitionsProvider(new NetworkInfo("BingDailyClusterDefinitions"), market);
            NewsClusterDefinitionsPanelsProvider filteredPanelProvider = new NewsClusterDefinitionsPanelsProvider(panelsProvider, newsClusterDefinitionsProvider);

            return filteredPanelProvider;
        }

        /// <summary>
        /// Wraps the filtered panels in NewsClusterPersistedOrderWithDefaultsProvider. A null
        /// market is passed through unchanged.
        /// </summary>
        public static IItemsProvider<EntityListPanel> GetBingDailyEntityPanelsProvider(bool getMinData, string market = null)
        {
               IItemsProvider<EntityListPanel> filteredPanelProvider = GetBingDailyFilteredEntityPanelsProvider(getMinData, market);
               NewsClusterPersistedOrderWithDefaultsProvider filledOutPanelsProvider = new NewsClusterPersistedOrderWithDefaultsProvider(filteredPanelProvider);
               return filledOutPanelsProvider;
        }

        /// <summary>
        /// Assigned by a static field initializer. Any code reached from inside InitializeContainer
        /// that read this field would still see null.
        /// </summary>
        public static Container Container = InitializeContainer();

        /// <summary>
        /// NetworkInfo keys are registered first, then overrides, providers and global services.
        /// Because every factory is lazy, a registration may resolve keys that a later group adds.
        /// </summary>
        private static Container InitializeContainer()
        {
            // Starts from the shared application container, so these registrations are added to it
            // rather than to a fresh container.
            Container container = ValmeTec.Phone.Common.ApplicationService.GetApplicationContainer();
            RegisterNetworkInfo(container);
            RegisterAppOverrides(container);
            RegisterProviders(container);
            RegisterGobalServices(container);
            return container;
        }

    }
}
