// Stand-ins for the maker's providers: the feed clients fetch their data source's url from the
// news-server stand-in and compute their items from what comes back; the others keep what they
// are given.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Resources;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ValmeTec.Phone.Common.Models;
using ValmeTec.Phone.Common.Settings;
using ValmeTec.Phone.Common.Utils;
using ValmeTec.Phone.Common.ViewModels;

namespace ValmeTec.Phone.Common.Providers
{
    public interface IItemsProvider<T>
    {
        Task<IList<T>> GetItemsAsync(NetworkOptions networkOptions);
    }

    public interface IModelProvider<T>
    {
        Task<T> GetModelAsync(NetworkOptions networkOptions);
    }

    public interface IQuerySuggestionsProvider<T>
    {
        Task<List<T>> GetSuggestions(string query, NetworkOptions networkOptions);
    }

    public interface IFREProvider
    {
        string WelcomeText { get; }
        bool HasMoreSettings { get; }
    }

    public interface ISettingsPanelsProvider : ICompositePageMetadataProvider
    {
    }

    public interface IPermissionsProvider
    {
    }

    public interface IAboutProvider
    {
    }

    public interface IRetailModeProvider
    {
    }

    public interface IAdProvider
    {
    }

    public interface IAdService
    {
    }

    /// <summary>A data source of the configuration file, by its id.</summary>
    public class NetworkInfo
    {
        public NetworkInfo(string dataSourceId)
        {
            DataSourceId = dataSourceId;
        }

        public string DataSourceId { get; private set; }

        /// <summary>Fetches the data source's url for the market (and query) and parses the JSON it gives.</summary>
        public async Task<JToken> FetchAsync(string market, string query = null)
        {
            var url = new Networking.QueryService(DataSourceId).GetUrl(new Dictionary<string, string> { { "market", market ?? Platform.Globalization.Marketization.GetCurrentMarket() }, { "query", query } });
            using (var client = new HttpClient())
            {
                return JToken.Parse(await client.GetStringAsync(url));
            }
        }
    }

    public class AboutProvider : IAboutProvider
    {
        public AboutProvider(string title) { Title = title; }

        public string Title { get; private set; }
    }

    public class PermissionsProvider : IPermissionsProvider
    {
    }

    public class RetailModeProvider : IRetailModeProvider
    {
        public RetailModeProvider(ResourceManager resourceManager) { ResourceManager = resourceManager; }

        public ResourceManager ResourceManager { get; private set; }
    }

    public class AdProvider : IAdProvider
    {
        public AdProvider(NetworkInfo networkInfo, string market) { NetworkInfo = networkInfo; }

        public NetworkInfo NetworkInfo { get; private set; }
    }

    public class AdService : IAdService
    {
        public AdService(IAdProvider adProvider) { AdProvider = adProvider; }

        public IAdProvider AdProvider { get; private set; }
    }

    /// <summary>A page of the panels of an entity panels provider.</summary>
    public class EntityPanelsToCompositePageProvider : ICompositePageMetadataProvider
    {
        public EntityPanelsToCompositePageProvider(IItemsProvider<EntityListPanel> panelsProvider, string title)
        {
            PanelsProvider = panelsProvider;
            Title = title;
        }

        public IItemsProvider<EntityListPanel> PanelsProvider { get; private set; }
        public string Title { get; private set; }

        public async Task<CompositePageMetadata> GetMetadataAsync()
        {
            var panels = await PanelsProvider.GetItemsAsync(NetworkOptions.None);
            return new CompositePageMetadata { Title = Title, Panels = panels.Cast<IPanelViewModel>().ToList() };
        }
    }

    /// <summary>A settings page panel: options, permissions, about or account.</summary>
    public class SettingsPanel : PanelBase
    {
        public SettingsPanel(string title) : base(false)
        {
            Title = title;
        }
    }

    public abstract class CommonSettingsPanelsProvider : ISettingsPanelsProvider
    {
        public abstract Task<CompositePageMetadata> GetMetadataAsync();

        protected IPanelViewModel GetOptionsPanel() { return new SettingsPanel("Options"); }

        protected IPanelViewModel GetPermissionsPanel() { return new SettingsPanel("Permissions"); }

        protected IPanelViewModel GetAboutPanel() { return new SettingsPanel("About"); }

        protected IPanelViewModel GetAccountPanel() { return new SettingsPanel("Account"); }
    }
}

namespace ValmeTec.Phone.Common.Pages
{
    public abstract class CommonFreProvider : Providers.IFREProvider
    {
        public virtual string WelcomeText { get { return string.Empty; } }

        public virtual bool HasMoreSettings { get { return false; } }
    }
}

namespace ValmeTec.Phone.Common.Providers.BedrockProviders
{
    /// <summary>A fixed list.</summary>
    public class ListProvider<T> : IItemsProvider<T>
    {
        private readonly IList<T> items;

        public ListProvider(IList<T> items)
        {
            this.items = items;
        }

        public Task<IList<T>> GetItemsAsync(NetworkOptions networkOptions) { return Task.FromResult(items); }
    }

    /// <summary>A market's data source: the base of the providers that only keep what they are given.</summary>
    public abstract class MarketDataProvider
    {
        protected MarketDataProvider(NetworkInfo networkInfo, string market)
        {
            NetworkInfo = networkInfo;
            Market = market;
        }

        public NetworkInfo NetworkInfo { get; private set; }
        public string Market { get; private set; }
    }

    /// <summary>The articles of one category of the today feed.</summary>
    public class EntityListProvider : MarketDataProvider, IItemsProvider<EntityModel>
    {
        public EntityListProvider(NetworkInfo networkInfo, string categoryId, string market) : base(networkInfo, market)
        {
            CategoryId = categoryId;
        }

        public string CategoryId { get; private set; }

        public async Task<IList<EntityModel>> GetItemsAsync(NetworkOptions networkOptions)
        {
            var categories = (await NetworkInfo.FetchAsync(Market))["categories"].ToObject<List<CategoryModel>>();
            var category = categories.FirstOrDefault(c => c.Id == CategoryId);
            return category == null ? new List<EntityModel>() : category.Articles;
        }
    }

    /// <summary>A panel per category of the today feed, each capped at the article limit (-1: no limit).</summary>
    public class EntityListPanelsProvider : MarketDataProvider, IItemsProvider<EntityListPanel>
    {
        public EntityListPanelsProvider(NetworkInfo networkInfo, int articleLimit, string market) : base(networkInfo, market)
        {
            ArticleLimit = articleLimit;
        }

        public int ArticleLimit { get; private set; }

        public async Task<IList<EntityListPanel>> GetItemsAsync(NetworkOptions networkOptions)
        {
            var panels = new List<EntityListPanel>();
            foreach (var category in (await NetworkInfo.FetchAsync(Market))["categories"].ToObject<List<CategoryModel>>())
            {
                var articles = ArticleLimit < 0 ? category.Articles : category.Articles.Take(ArticleLimit).ToList();
                var panel = new EntityListPanel(new ListProvider<EntityModel>(articles), category.Title) { Id = category.Id };
                await panel.GetItems(networkOptions);
                panels.Add(panel);
            }

            return panels;
        }
    }

    public class NewsClusterDefinitionsProvider : MarketDataProvider, IItemsProvider<NewsClusterDefinition>
    {
        public NewsClusterDefinitionsProvider(NetworkInfo networkInfo, string market) : base(networkInfo, market)
        {
        }

        public async Task<IList<NewsClusterDefinition>> GetItemsAsync(NetworkOptions networkOptions)
        {
            return (await NetworkInfo.FetchAsync(Market))["clusters"].ToObject<List<NewsClusterDefinition>>();
        }
    }

    /// <summary>The panels that the market's cluster definitions name, in their order.</summary>
    public class NewsClusterDefinitionsPanelsProvider : IItemsProvider<EntityListPanel>
    {
        public NewsClusterDefinitionsPanelsProvider(IItemsProvider<EntityListPanel> panelsProvider, IItemsProvider<NewsClusterDefinition> definitionsProvider)
        {
            PanelsProvider = panelsProvider;
            DefinitionsProvider = definitionsProvider;
        }

        public IItemsProvider<EntityListPanel> PanelsProvider { get; private set; }
        public IItemsProvider<NewsClusterDefinition> DefinitionsProvider { get; private set; }

        public async Task<IList<EntityListPanel>> GetItemsAsync(NetworkOptions networkOptions)
        {
            var panels = await PanelsProvider.GetItemsAsync(networkOptions);
            var definitions = await DefinitionsProvider.GetItemsAsync(networkOptions);
            return definitions.Select(definition => panels.FirstOrDefault(panel => panel.Id == definition.Id)).Where(panel => panel != null).ToList();
        }
    }

    public class HeroProvider : IModelProvider<HeroModel>
    {
        public HeroProvider(NetworkInfo networkInfo, string market)
        {
            NetworkInfo = networkInfo;
        }

        public NetworkInfo NetworkInfo { get; private set; }

        public async Task<HeroModel> GetModelAsync(NetworkOptions networkOptions)
        {
            return (await NetworkInfo.FetchAsync(null)).ToObject<HeroModel>();
        }
    }

    /// <summary>The market's sources.</summary>
    public class MergedSourceListProvider : MarketDataProvider, IItemsProvider<SourceModel>
    {
        public MergedSourceListProvider(NetworkInfo networkInfo, PartnerListProvider partners, SourcesListProvider rssSources, string market) : base(networkInfo, market)
        {
            Partners = partners;
            RssSources = rssSources;
        }

        public PartnerListProvider Partners { get; private set; }
        public SourcesListProvider RssSources { get; private set; }

        public async Task<IList<SourceModel>> GetItemsAsync(NetworkOptions networkOptions)
        {
            return (await NetworkInfo.FetchAsync(Market))["sources"].ToObject<List<SourceModel>>();
        }
    }

    /// <summary>The sources of its inner provider, kept in the settings for the market.</summary>
    public class SourceListPersistedProvider : IItemsProvider<SourceModel>
    {
        public SourceListPersistedProvider(IItemsProvider<SourceModel> sourcesProvider, RegionListProvider regions, string market)
        {
            SourcesProvider = sourcesProvider;
            Regions = regions;
            Market = market;
        }

        public IItemsProvider<SourceModel> SourcesProvider { get; private set; }
        public RegionListProvider Regions { get; private set; }
        public string Market { get; private set; }

        public Task<IList<SourceModel>> GetItemsAsync(NetworkOptions networkOptions)
        {
            return GetPersistedSources(networkOptions);
        }

        /// <summary>Fetches the sources and stores them; without a network, the stored ones.</summary>
        public async Task<IList<SourceModel>> GetPersistedSources(NetworkOptions networkOptions)
        {
            var settings = ApplicationService.Container.Resolve<ISettingsManager>();
            var key = "PersistedSources." + Market;
            try
            {
                var sources = await SourcesProvider.GetItemsAsync(networkOptions);
                settings.AddOrUpdateValue(key, Newtonsoft.Json.JsonConvert.SerializeObject(sources));
                return sources;
            }
            catch (HttpRequestException)
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<List<SourceModel>>(settings.GetValueOrDefault(key, "[]"));
            }
        }
    }

    public class PartnerListProvider : MarketDataProvider
    {
        public PartnerListProvider(NetworkInfo networkInfo, string market) : base(networkInfo, market) { }
    }

    public class SourcesListProvider : MarketDataProvider
    {
        public SourcesListProvider(NetworkInfo networkInfo, string market) : base(networkInfo, market) { }
    }

    public class SourcesUrlProvider : MarketDataProvider
    {
        public SourcesUrlProvider(NetworkInfo networkInfo, string market) : base(networkInfo, market) { }
    }

    public class RegionListProvider : MarketDataProvider, IItemsProvider<RegionSourceInfoModel>
    {
        public RegionListProvider(NetworkInfo networkInfo, string market) : base(networkInfo, market) { }

        public Task<IList<RegionSourceInfoModel>> GetItemsAsync(NetworkOptions networkOptions)
        {
            return Task.FromResult<IList<RegionSourceInfoModel>>(new List<RegionSourceInfoModel>());
        }
    }
}

namespace ValmeTec.Phone.Common.Providers.BdiProviders
{
    /// <summary>The news search's articles whose headline or snippet holds the query.</summary>
    public class BingNewsProvider : IItemsProvider<EntityModel>
    {
        public BingNewsProvider(NetworkInfo networkInfo, string query, string market)
        {
            NetworkInfo = networkInfo;
            Query = query;
            Market = market;
        }

        public NetworkInfo NetworkInfo { get; private set; }
        public string Query { get; private set; }
        public string Market { get; private set; }

        public async Task<IList<EntityModel>> GetItemsAsync(NetworkOptions networkOptions)
        {
            var articles = (await NetworkInfo.FetchAsync(Market, Query))["articles"].ToObject<List<EntityModel>>();
            return articles.Where(a => Holds(a.Headline) || Holds(a.Snippet)).ToList();
        }

        private bool Holds(string text)
        {
            return text != null && text.IndexOf(Query, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }
    }

    /// <summary>The topic names of the suggestion feed that start with the typed text.</summary>
    public class BingQuerySuggestionsProvider : IQuerySuggestionsProvider<string>
    {
        public BingQuerySuggestionsProvider(string market)
        {
            Market = market;
        }

        public string Market { get; private set; }

        public async Task<List<string>> GetSuggestions(string query, NetworkOptions networkOptions)
        {
            var topics = (await new NetworkInfo("BingQuerySuggestions").FetchAsync(Market, query))["topics"].ToObject<List<string>>();
            return topics.Where(topic => topic.StartsWith(query, StringComparison.CurrentCultureIgnoreCase)).ToList();
        }
    }
}

namespace ValmeTec.Phone.Common.Providers.Decorators
{
    /// <summary>The panels of its inner provider; ads are not rebuilt.</summary>
    public class AdEntityListProvider : IItemsProvider<EntityListPanel>
    {
        public AdEntityListProvider(IItemsProvider<EntityListPanel> panelsProvider)
        {
            PanelsProvider = panelsProvider;
        }

        public IItemsProvider<EntityListPanel> PanelsProvider { get; private set; }

        public Task<IList<EntityListPanel>> GetItemsAsync(NetworkOptions networkOptions)
        {
            return PanelsProvider.GetItemsAsync(networkOptions);
        }
    }

    /// <summary>
    /// The inner provider's panels in the order stored for the market's categories; with none stored,
    /// the defaults that AddDefaultCategories gives are stored first.
    /// </summary>
    public abstract class NewsClusterPersistedOrderProvider : IItemsProvider<EntityListPanel>
    {
        protected NewsClusterPersistedOrderProvider(IItemsProvider<EntityListPanel> panelsProvider)
        {
            PanelsProvider = panelsProvider;
        }

        public IItemsProvider<EntityListPanel> PanelsProvider { get; private set; }

        public async Task<IList<EntityListPanel>> GetItemsAsync(NetworkOptions networkOptions)
        {
            var panels = await PanelsProvider.GetItemsAsync(networkOptions);
            var settings = ApplicationService.Container.Resolve<ISettingsManager>();
            MigrateClustersForUpgrade(panels, settings);
            var market = Platform.Globalization.Marketization.GetCurrentMarket();
            var categories = Settings.Settings.GetItemsFromCollection(settings.GetEntityValue(EntityTypes.Categories, market)).ToList();
            if (categories.Count == 0)
            {
                var dataModels = new Dictionary<string, string>();
                categories.AddRange(panels.Select(panel => panel.Id));
                if (AddDefaultCategories(networkOptions, market, categories, dataModels))
                {
                    settings.SetEntityValue(EntityTypes.Categories, market, Settings.Settings.GetCollectionFromItems(categories), dataModels);
                }
            }

            return categories.Select(id => panels.FirstOrDefault(panel => panel.Id == id)).Where(panel => panel != null).ToList();
        }

        protected abstract bool AddDefaultCategories(NetworkOptions networkOptions, string currentMarket, List<string> categories, Dictionary<string, string> categoriesDatamodel);

        protected abstract bool MigrateClustersForUpgrade(IEnumerable<EntityListPanel> items, ISettingsManager settings);
    }
}
