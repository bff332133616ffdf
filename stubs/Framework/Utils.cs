// Stand-ins for the maker's utilities: entity types, markets and globalization, the app's
// configuration file, page url templates, commands and the personal data model factories.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Amp.PersonalDataPlatform.DataClient.News.DataModel.Internal;
using Microsoft.Amp.PersonalDataPlatform.DataClient.News.DataModel.Shared;
using Newtonsoft.Json.Linq;

namespace ValmeTec.Phone.Common.Utils
{
    /// <summary>The topics panel, the upgrade and the sync share one store for topics, one for sources and one for categories.</summary>
    public enum EntityTypes
    {
        Topic,
        Topics = Topic,
        DefaultTopic = Topic,
        Source,
        DefaultSource = Source,
        Category,
        Categories = Category,
        DefaultCategory,
        Providers,
        BingNewsTopic
    }

    [Flags]
    public enum NetworkOptions
    {
        None = 0,
        SkipCache = 1
    }

    public enum PageType
    {
        SearchResults
    }

    public static class GlobalizationUtils
    {
        public static string GetCMSMarketOverride() { return Platform.Globalization.Marketization.GetCurrentMarket(); }

        public static string GetAutosuggestMarketOverride() { return Platform.Globalization.Marketization.GetCurrentMarket(); }

        public static string GetSourcesFeedMarketOverride() { return Platform.Globalization.Marketization.GetCurrentMarket(); }
    }

    /// <summary>The framework's page urls; each takes exactly the placeholders its callers fill.</summary>
    public static class UrlUtils
    {
        public const string MultiNewsPageUrl = "/ValmeTec.Phone.Pages;component/Views/MultiNews.xaml?query={0}&title={1}&providerId={2}&entityType={3}&market={4}&partnerCode={5}&sectionId={6}&hash={7}";

        public const string NewsPageUrl = "/ValmeTec.Phone.Pages;component/Views/News.xaml?query={0}&title={1}&providerId={2}&entityType={3}&market={4}&partnerCode={5}&sectionId={6}&hash={7}";

        public const string PartnerPanoPageUrl = "/ValmeTec.Phone.Pages;component/Views/PartnerPano.xaml?id={0}&market={1}&partnerCode={2}";

        public const string NYTBlogsPageUrl = "/ValmeTec.Phone.Pages;component/Views/PartnerPano.xaml?id=newssource_more_nytimes_com&sectionId=NYTPremium_Blogs";

        public static string GetAppPageUrl(PageType pageType)
        {
            return "/ValmeTec.Phone.Pages;component/Views/SearchResults.xaml?query={0}&title={1}&providerId={2}&taxonomy={3}&assetType={4}&hash={5}";
        }
    }

    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;

        public RelayCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) { return true; }

        public void Execute(object parameter) { execute(parameter); }
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> execute;

        public RelayCommand(Action<T> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) { return true; }

        public void Execute(object parameter) { execute((T)parameter); }
    }

    /// <summary>A command whose availability is set from outside.</summary>
    public class DelegateExecuteCommand : ICommand
    {
        private readonly Action execute;
        private bool canExecuteValue = true;

        public DelegateExecuteCommand(Action execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecuteValue
        {
            get { return canExecuteValue; }
            set
            {
                canExecuteValue = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool CanExecute(object parameter) { return CanExecuteValue; }

        public void Execute(object parameter) { execute(); }
    }

    public static class PersonalizationUtils
    {
        public static CategoryDataModel CreateCategoryDataModel(string id, string market, string controlType, DateTime? createdTime = null, DateTime? modifiedTime = null)
        {
            return new CategoryDataModel { Identifier = id, Market = market, ControlType = controlType, CreatedTime = createdTime, ModifiedTime = modifiedTime };
        }

        public static TopicDataModel CreateTopicDataModel(string id, NewsTopicType topicType, DateTime createdTime, string market = null)
        {
            return new TopicDataModel { Identifier = id, TopicType = topicType, CreatedTime = createdTime, Market = market };
        }

        public static SourceDataModel CreateSourceDataModel(string sourceId, string title, string market, string feedUri, string sourceType, DateTime? createdTime, DateTime? modifiedTime)
        {
            return new SourceDataModel { SourceId = sourceId, Title = title, Market = market, FeedURI = feedUri, SourceType = sourceType, CreatedTime = createdTime, ModifiedTime = modifiedTime };
        }
    }
}

namespace Platform.Globalization
{
    public static class Marketization
    {
        /// <summary>The phone's region (PHONE_REGION, else the current culture; the invariant culture counts as en-US), lower case.</summary>
        public static string GetCurrentMarket()
        {
            var region = Environment.GetEnvironmentVariable("PHONE_REGION");
            if (string.IsNullOrEmpty(region))
            {
                region = string.IsNullOrEmpty(CultureInfo.CurrentCulture.Name) ? "en-US" : CultureInfo.CurrentCulture.Name;
            }

            return region.ToLowerInvariant();
        }
    }

    public static class MarketFlowDirection
    {
        public static FlowDirection GetFlowDirection(string market)
        {
            return new CultureInfo(market).TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }
    }
}

namespace Platform.Configuration
{
    /// <summary>
    /// The app's configuration file, AppConfig.json beside the program: custom values, features per
    /// market and a url template per data source; "{server}" in a template is the setting "server"
    /// (NEWS_FEED_SERVER overrides it).
    /// </summary>
    public static class ConfigurationManager
    {
        private static readonly Lazy<JObject> File = new Lazy<JObject>(() => JObject.Parse(System.IO.File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "AppConfig.json"))));

        public static CustomValues Custom { get; } = new CustomValues();

        public static JObject Values { get { return File.Value; } }

        public static string Server
        {
            get
            {
                var server = Environment.GetEnvironmentVariable("NEWS_FEED_SERVER");
                return string.IsNullOrEmpty(server) ? (string)Values["server"] : server;
            }
        }

        public class CustomValues
        {
            public int GetInt32(string name) { return (int)Values["custom"][name]; }

            public string GetString(string name) { return (string)Values["custom"][name]; }
        }
    }
}

namespace Platform.Utilities
{
    public static class Globalization
    {
        /// <summary>The current market's features, else the default ones.</summary>
        public static bool IsFeatureEnabled(string feature)
        {
            var features = Platform.Configuration.ConfigurationManager.Values["features"];
            var market = features[Platform.Globalization.Marketization.GetCurrentMarket()] ?? features["default"];
            return market.Values<string>().Contains(feature);
        }
    }
}

namespace ValmeTec.Phone.Common.Networking
{
    /// <summary>The url of a data source: its template in the configuration file with the values filled in.</summary>
    public class QueryService
    {
        private readonly string dataSourceId;

        public QueryService(string dataSourceId)
        {
            this.dataSourceId = dataSourceId;
        }

        public string GetUrl(IDictionary<string, string> values)
        {
            var url = (string)Platform.Configuration.ConfigurationManager.Values["dataSources"][dataSourceId];
            if (url == null)
            {
                throw new KeyNotFoundException("No data source " + dataSourceId);
            }

            url = url.Replace("{server}", Platform.Configuration.ConfigurationManager.Server.TrimEnd('/'));
            foreach (var value in values)
            {
                url = url.Replace("{" + value.Key + "}", Uri.EscapeDataString(value.Value ?? string.Empty));
            }

            return url;
        }
    }
}

namespace Platform.Networking
{
    public class NetworkManager
    {
        public static NetworkManager Instance { get; } = new NetworkManager();

        public bool IsNetworkAvailable { get { return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable(); } }
    }
}
