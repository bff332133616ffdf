// Stand-in for the maker's personal data platform: the news domain's roaming data models (JSON
// POCOs; fields a model does not know are kept in UnknownFields), their contracts and exceptions.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Platform.Storage;

namespace Platform.Storage
{
    public interface IPersonalizedData
    {
    }

    /// <summary>Makes a domain's data model from its stored JSON, or a new one.</summary>
    public interface IPersonalizedDataFactory
    {
        IPersonalizedData Create(string storedData);
    }

    public enum PlatformExceptionCode
    {
        PersonalDataPlatformAppDataNotInitializedCorrectly
    }

    public class PersonalDataPlatformException : Exception
    {
        public PersonalDataPlatformException(PlatformExceptionCode code) : base(code.ToString())
        {
            Code = code;
        }

        public PlatformExceptionCode Code { get; private set; }
    }

    public class InvalidDomainException : Exception
    {
    }
}

namespace Microsoft.Amp.PersonalDataPlatform.DataClient.News
{
    public interface IPersonalizedConflictResolver
    {
        IPersonalizedData Resolve(IPersonalizedData fromState, IPersonalizedData lastSyncedState, IPersonalizedData targetState);
        IPersonalizedData ResolveSyncEnabledConflicts(IPersonalizedData cachedState, IPersonalizedData lastSyncState, IPersonalizedData serverState);
        IPersonalizedData ResolveFromLocal(IPersonalizedData remoteData);
        void ResolveToLocal(IPersonalizedData remoteData);
        void ResolveToDefaults();
    }

    public class NewsPersonalizedDataModel : IPersonalizedData
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> UnknownFields { get; set; }
        public bool IsNew { get; set; }
        public bool IsPersonalizationEnabled { get; set; }
        public List<DataModel.Internal.TopicDataModel> TopicList { get; set; }
        public List<DataModel.Internal.SourceDataModel> SourceDefinitionList { get; set; }
        public List<DataModel.Internal.CategoriesDataModel> PerMarketCategories { get; set; }
    }
}

namespace Microsoft.Amp.PersonalDataPlatform.DataClient.News.DataModel.Shared
{
    public enum NewsTopicType
    {
        Verbatim,
        BingNewsTopic
    }
}

namespace Microsoft.Amp.PersonalDataPlatform.DataClient.News.DataModel.Internal
{
    public interface INewsItemDataModel
    {
        IDictionary<string, JToken> UnknownFields { get; set; }

        bool IsDeleted();
    }

    public abstract class NewsItemDataModel : INewsItemDataModel
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> UnknownFields { get; set; }
        public string Market { get; set; }
        public DateTime? CreatedTime { get; set; }
        public DateTime? ModifiedTime { get; set; }
        public bool Deleted { get; set; }

        public bool IsDeleted() { return Deleted; }
    }

    public class TopicDataModel : NewsItemDataModel
    {
        public string Identifier { get; set; }
        public Shared.NewsTopicType TopicType { get; set; }
    }

    public class SourceDataModel : NewsItemDataModel
    {
        public string SourceId { get; set; }
        public string Title { get; set; }
        public string FeedURI { get; set; }
        public string SourceType { get; set; }
    }

    public class CategoryDataModel : NewsItemDataModel
    {
        public string Identifier { get; set; }
        public string ControlType { get; set; }
    }

    public class CategoriesDataModel
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> UnknownFields { get; set; }
        public string Market { get; set; }
        public List<CategoryDataModel> CategoryList { get; set; }
    }
}
