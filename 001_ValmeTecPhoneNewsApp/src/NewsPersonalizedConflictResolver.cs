/*
 * Reconciles the news personalization kept in local settings (topics, sources and per-market
 * categories, each stored as JSON under an id collection) with the cloud copy of the same model.
 * With sync enabled, server items are merged into dictionaries loaded from local storage.
 * Otherwise the upload is built from local state, but only once a cloud result has been written
 * back. Writing back saves the cloud lists to settings, sets the IsRoamingDataSyncedOnce flag that
 * the upload path checks, and raises the static ResolveComplete event with what changed. Resetting
 * clears every store and removes that flag again.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using ValmeTec.Phone.NewsApp.Personalization;
using Microsoft.Amp.PersonalDataPlatform.DataClient.News;
using System.Linq;
using System.Windows;
using ValmeTec.Phone.Common;
using ValmeTec.Phone.Common.Settings;
using ValmeTec.Phone.Common.Utils;
using Microsoft.Amp.PersonalDataPlatform.DataClient.News.DataModel.Internal;
using Newtonsoft.Json;
using Platform;
using Platform.Globalization;
using Platform.Storage;
using Platform.Logging;
using CategoriesDataModel = Microsoft.Amp.PersonalDataPlatform.DataClient.News.DataModel.Internal.CategoriesDataModel;

namespace ValmeTec.Phone.NewsApp
{    
    /// <summary>
    /// All methods read and write storage through the ISettingsManager resolved from the container
    /// on each call, so instances hold no state of their own.
    /// </summary>
    public class NewsPersonalizedConflictResolver : IPersonalizedConflictResolver
    {
        public delegate void ResolveCompleteHandler(object sender, NewsPersonalizedConflictResolutionEventArgs e);
        /// <summary>
        /// Static, so subscribers hear completions from any instance; it is raised only at the end
        /// of ResolveToLocal, after every store has been written.
        /// </summary>
        public static event ResolveCompleteHandler ResolveComplete;
        private const string InvalidDomainErrorMessage = "Invalid Domain. News domain expected";

        /// <summary>
        /// Resolved once, when the type is first used, and shared by all instances.
        /// </summary>
        private static readonly ILoggingService logger = ApplicationService.Container.Resolve<ILoggingService, Type>(typeof(NewsPersonalizedConflictResolver));
        
        public IPersonalizedData Resolve(IPersonalizedData fromState, IPersonalizedData lastSyncedState, IPersonalizedData targetState)
        {
            // The generic three-way resolve keeps the first argument and ignores the other two
            // states.
            return fromState;
        }

        /// <summary>
        /// When the user enables sync on all the data, every local news item is merged with the server data to make sure
        /// the user is not losing selected items.
        /// Items deleted on the server take the server data.
        /// </summary>
        /// <param name="cachedState">data in the client</param>
        /// <param name="serverState">data in the server</param>
        /// <returns>The conflict-resolved data</returns>
        public IPersonalizedData ResolveSyncEnabledConflicts(IPersonalizedData cachedState, IPersonalizedData lastSyncState, IPersonalizedData serverState)
        {
            // A null server state is treated as an empty model, so every local item survives the
            // merge.
            NewsPersonalizedDataModel newSchemaToReturn = null;
            if (serverState == null)
            {
                newSchemaToReturn = new NewsPersonalizedDataModel();
            }
            else
            {
                newSchemaToReturn = serverState as NewsPersonalizedDataModel;
                // A server state of any other personalized-data type is logged, reported to
                // instrumentation and thrown rather than merged.
                if (newSchemaToReturn == null)                
                {
                    var exception = new InvalidDomainException();
                    logger.LogError(InvalidDomainErrorMessage);
                    ApplicationService.InstrumentationService.LogCodeError(InvalidDomainErrorMessage, exception);
                    throw exception;
                }
            }
            var settings = ApplicationService.Container.Resolve<ISettingsManager>();


            // Keys compare without case, so "World" locally and "world" on the server are the same
            // topic. Local entries are loaded first and server entries merged over them.
            var localTopicsDict = new Dictionary<string, TopicDataModel>(StringComparer.InvariantCultureIgnoreCase);
            // A null market reads the store that is not split by market.
            GetLocalDataModels(settings, EntityTypes.DefaultTopic, null, topic => topic.Identifier, localTopicsDict);
            // The merge changes localTopicsDict in place; that dictionary, not the server list,
            // becomes the returned TopicList.
            ResolveSyncEnabledConflictsPerDataModel(localTopicsDict, newSchemaToReturn.TopicList, topic => topic.Identifier);

            var localSourcesDict = new Dictionary<string, SourceDataModel>(StringComparer.InvariantCultureIgnoreCase);
            GetLocalDataModels(settings, EntityTypes.DefaultSource, null /*sources are not per market*/, source => source.SourceId, localSourcesDict);            
            ResolveSyncEnabledConflictsPerDataModel(localSourcesDict, newSchemaToReturn.SourceDefinitionList, source => source.SourceId);

            var localPerMarketCategories = new Dictionary<string, CategoriesDataModel>(StringComparer.InvariantCultureIgnoreCase);
            // A server model without PerMarketCategories has no cloud categories, and the local ones
            // are still merged. Markets compare without case, as in marketScope; ToDictionary
            // throws on a duplicate Market value.
            var cloudMarketsCategories = (newSchemaToReturn.PerMarketCategories ?? new List<CategoriesDataModel>()).ToDictionary(cdm => cdm.Market, cdm => cdm, StringComparer.InvariantCultureIgnoreCase);
            // The merged set covers the markets seen in local cluster keys, the cloud's markets
            // and the current market. For example, local key "newsCluster.en-us.5", cloud market
            // "fr-fr" and current market "en-GB" give three markets, each producing one
            // CategoriesDataModel.
            var currentMarket = Marketization.GetCurrentMarket();
            var marketScope = new HashSet<string>(GetCategoryMarkets(), StringComparer.InvariantCultureIgnoreCase);
            marketScope.UnionWith(cloudMarketsCategories.Keys);
            marketScope.Add(currentMarket);
            foreach (var market in marketScope)
            {
                // Category entries load first, then DefaultCategory entries with the same
                // identifier overwrite them in this dictionary.
                var localCategoriesDictForMarket = new Dictionary<string, CategoryDataModel>(StringComparer.InvariantCultureIgnoreCase);
                GetLocalDataModels(settings, EntityTypes.Category, market, category => category.Identifier, localCategoriesDictForMarket);
                GetLocalDataModels(settings, EntityTypes.DefaultCategory, market, category => category.Identifier, localCategoriesDictForMarket);
                CategoriesDataModel cloudMarketCategories;
                // Markets with no cloud entry keep only their local categories, and no merge runs
                // for them.
                if (cloudMarketsCategories.TryGetValue(market, out cloudMarketCategories))
                {
                    ResolveSyncEnabledConflictsPerDataModel(localCategoriesDictForMarket, cloudMarketCategories.CategoryList, category => category.Identifier);
                }
                // Every market in scope gets an entry, even when its list is empty. Each entry
                // takes the server model's top-level UnknownFields.
                localPerMarketCategories[market] = new CategoriesDataModel
                {
                    UnknownFields = newSchemaToReturn.UnknownFields,
                    Market = market,
                    CategoryList = localCategoriesDictForMarket.Values.ToList()
                };
            }

            // A new model is returned instead of the server instance. Its lists come from the
            // dictionaries' Values, so their order is not the server's order.
            return new NewsPersonalizedDataModel
            {
                UnknownFields = newSchemaToReturn.UnknownFields,
                IsNew = newSchemaToReturn.IsNew,
                IsPersonalizationEnabled = newSchemaToReturn.IsPersonalizationEnabled,
                TopicList = localTopicsDict.Values.ToList(),
                SourceDefinitionList = localSourcesDict.Values.ToList(),
                PerMarketCategories = localPerMarketCategories.Values.ToList()
            };
        }

        /// <summary>
        /// Reads settings keys directly from isolated storage, not through ISettingsManager, and
        /// collects the second dot-separated part of cluster and deleted-cluster keys.
        /// </summary>
        private static HashSet<string> GetCategoryMarkets()
        {
            // apps settings's keys:
            var settingsKeys = IsolatedStorageSettings.ApplicationSettings.Keys.OfType<string>().ToList();
            var marketScope = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

            // get markets from local clusters: cluster key format: {ENTITY}.{MARKET}.{ID} => {MARKET} = split('.')[1] 
            marketScope.UnionWith(settingsKeys.Where(x => x.StartsWith("newsCluster.")).Select(x => x.Split('.')[1]));
            // Both prefixes end in a dot, so Split always yields at least two parts and index 1
            // exists.
            marketScope.UnionWith(settingsKeys.Where(x => x.StartsWith("deletedNewsCluster.")).Select(x => x.Split('.')[1]));
            return marketScope;
        }

        /// <summary>
        /// Merges serverList into localItems in place. A key missing locally takes the server item,
        /// and a server item marked deleted replaces the local one. Otherwise the local item stays
        /// and takes only non-empty UnknownFields. The result is true only when keys were added,
        /// because a deleted-item swap keeps the count. For example, 3 local items and server items
        /// {new, deleted-existing} give 4 and true.
        /// </summary>
        private static bool ResolveSyncEnabledConflictsPerDataModel<T, K>(Dictionary<K, T> localItems, IList<T> serverList, Func<T, K> keyFunc) where T : INewsItemDataModel
        {
            var startCount = localItems.Count;

            // A null server list leaves localItems unchanged and returns false.
            if (null != serverList)
            {
                foreach (var item in serverList)
                {
                    // If the server list repeats a key, the second occurrence finds the first one
                    // already in the dictionary and follows the existing-item rules.
                    var key = keyFunc(item);
                    T localItem;

                    if (!localItems.TryGetValue(key, out localItem))
                    {
                        // did not exist locally
                        localItems[key] = item;
                    }
                    else if (item.IsDeleted())
                    {
                        // deleted on server take server. When setting this on the UI, will ignore deleted items.
                        localItems.Remove(key);
                        localItems.Add(key, item); // so that we persist the deleted item locally
                    }
                    else
                    {
                        // alert other developers that we are resetting the data locally with the new additional fields from the server
                        if (item.UnknownFields != null && item.UnknownFields.Count > 0)
                        {
                            // The local item keeps its own fields; only the server's extra unknown
                            // fields replace its own.
                            localItem.UnknownFields = item.UnknownFields;
                        }
                    }
                }
            }
                
            return startCount != localItems.Count;
        }

        /// <summary>
        /// Loads the id collection for the entity type and market, fetches each id's JSON, and
        /// skips blank entries. Each model is deserialized and stored under its generated key, so a
        /// later entry with the same key overwrites an earlier one.
        /// </summary>
        private static void GetLocalDataModels<T, K>(ISettingsManager settings, EntityTypes entityType, string market, Func<T, K> keyGenerator, Dictionary<K, T> dataModels) where T : INewsItemDataModel
        {
            var list = settings.GetEntityValue(entityType, market);
            var items = Settings.GetItemsFromCollection(list);
            foreach (var entity in items.Select(item => settings.GetEntityDataModel(item, entityType, market)))
            {
                if (!string.IsNullOrWhiteSpace(entity))
                {
                    T model = JsonConvert.DeserializeObject<T>(entity);
                    K key = keyGenerator(model);
                    dataModels[key] = model;
                }
            }
        }

        /// <summary>
        /// When the syncing is disabled, take all the local data and merge with the remote data if any exist. 
        /// 
        /// First we need to get the settings that are not getting synced from the server. Those settings will be 
        /// all loaded from the local state.
        /// 
        /// For the synced settings, we need to take the local data and send it to the cloud. After, if there are
        /// any other settings from the cloud that are not in the local cache, we must take them and save them 
        /// to the local cache.
        /// </summary>
        public IPersonalizedData ResolveFromLocal(IPersonalizedData remoteData)
        {
            // A null remoteData is allowed and becomes an empty model below. A non-null model of
            // another type is logged and thrown.
            var newSchemaToReturn = remoteData as NewsPersonalizedDataModel;
            if (remoteData != null && newSchemaToReturn == null)
            {
                var exception = new InvalidDomainException();
                logger.LogError(InvalidDomainErrorMessage);
                ApplicationService.InstrumentationService.LogCodeError(InvalidDomainErrorMessage, exception);
                throw exception;
            }
            if (newSchemaToReturn == null)
            {
                newSchemaToReturn = new NewsPersonalizedDataModel();
            }

            var settings = ApplicationService.Container.Resolve<ISettingsManager>();
            var currentMarket = Marketization.GetCurrentMarket();
            // Until ResolveToLocal has stored the cloud result at least once, the local state is
            // not uploaded.
            var isDataSyncedOnce = settings.GetValueOrDefault(Constants.IsRoamingDataSyncedOnce, false);
            if (!isDataSyncedOnce)
            {
                // Returns the argument as given, which may be null, not the empty model created
                // above.
                return remoteData;
            }

            
            // Category
            var categoryMarkets = settings.GetEntityValue(EntityTypes.Category, currentMarket);
            var categoryItems = Settings.GetItemsFromCollection(categoryMarkets);
            var categoryList = new List<CategoryDataModel>();
            foreach (var category in categoryItems.Select(item => settings.GetEntityDataModel(item, EntityTypes.Category, currentMarket)))
            {
                var model = JsonConvert.DeserializeObject<CategoryDataModel>(category);
                categoryList.Add(model);
            }
            // Default Category
            var defaultCategoryMarkets = settings.GetEntityValue(EntityTypes.DefaultCategory, currentMarket);
            var defaultCategoryItems = Settings.GetItemsFromCollection(defaultCategoryMarkets);
            // Default categories are appended after the regular ones without de-duplication, so an
            // identifier stored under both types appears twice.
            foreach (var category in defaultCategoryItems.Select(item => settings.GetEntityDataModel(item, EntityTypes.DefaultCategory, currentMarket)))
            {
                var model = JsonConvert.DeserializeObject<CategoryDataModel>(category);
                categoryList.Add(model);
            }
            // Reuses the remote entry for the current market if there is one, otherwise creates
            // and appends a new entry. Either way its CategoryList is replaced by the local list.
            var newCategoriesDataModel = getCategoriesForCurrentMarket(newSchemaToReturn, currentMarket);
            if (newCategoriesDataModel == null)
            {
                newCategoriesDataModel = new CategoriesDataModel() { Market = currentMarket };
                if (newSchemaToReturn.PerMarketCategories == null)
                {
                    newSchemaToReturn.PerMarketCategories = new List<CategoriesDataModel>();
                }
                newSchemaToReturn.PerMarketCategories.Add(newCategoriesDataModel);
            }
            newCategoriesDataModel.CategoryList = categoryList;

            // Source
            var sourceList = settings.GetEntityValue(EntityTypes.DefaultSource, null);
            var sourceItems = Settings.GetItemsFromCollection(sourceList);
            var sources = new List<SourceDataModel>();
            foreach (string sourceEntity in sourceItems)
            {
                string sourceDataModelEntity = settings.GetEntityDataModel(sourceEntity, EntityTypes.DefaultSource, null);
                SourceDataModel sourceModel = JsonConvert.DeserializeObject<SourceDataModel>(sourceDataModelEntity);
                sources.Add(sourceModel);
            }
            // The remote source list is replaced entirely by the local one, so sources that exist
            // only remotely are not in the returned model.
            newSchemaToReturn.SourceDefinitionList = sources;

            // Topic
            var topicList = settings.GetEntityValue(EntityTypes.DefaultTopic, null);
            var topicItems = Settings.GetItemsFromCollection(topicList);
            var topics = new List<TopicDataModel>();
            foreach (string topicEntity in topicItems)
            {
                string topicDataModelEntity = settings.GetEntityDataModel(topicEntity, EntityTypes.DefaultTopic, null);
                TopicDataModel topicModel = JsonConvert.DeserializeObject<TopicDataModel>(topicDataModelEntity);
                topics.Add(topicModel);
            }
            // Topics are replaced the same way as sources.
            newSchemaToReturn.TopicList = topics;


            return newSchemaToReturn;
        }

        /// <summary>
        /// Writes the data returned from the cloud to the local settings and raises ResolveComplete
        /// with the kinds of data that changed.
        /// </summary>
        public void ResolveToLocal(IPersonalizedData remoteData)
        {
            var newSchemaToReturn = remoteData as NewsPersonalizedDataModel;
            // A null or foreign model here throws a platform exception instead of the
            // InvalidDomainException used by the other paths.
            if (newSchemaToReturn == null)
            {
                throw new PersonalDataPlatformException(PlatformExceptionCode.PersonalDataPlatformAppDataNotInitializedCorrectly);
            }

            // update all the settings with the ones that got returned from the cloud.
            var settings = ApplicationService.Container.Resolve<ISettingsManager>();
            // The flag is stored before the early returns below, so even an empty or new cloud
            // model lets ResolveFromLocal build uploads from local data afterwards.
            settings.AddOrUpdateValue(Constants.IsRoamingDataSyncedOnce, true); // the Data sync has been done at least once, so store this flag

            // When all three lists are null or empty, nothing is written and ResolveComplete is
            // not raised.
            if ((newSchemaToReturn.PerMarketCategories == null || newSchemaToReturn.PerMarketCategories.Count == 0) 
                && (newSchemaToReturn.SourceDefinitionList == null || newSchemaToReturn.SourceDefinitionList.Count == 0)
                && (newSchemaToReturn.TopicList == null || newSchemaToReturn.TopicList.Count == 0))
            {
                // no channels changed: exiting
                return;
            }

            var currentMarket = Marketization.GetCurrentMarket();
            // A model marked new also leaves local settings untouched and raises no event.
            if (newSchemaToReturn.IsNew)
            {
                return;
            }

            // Categories
            List<string> categoryIdList = new List<string>();
            // Dictionary.Add throws if the cloud list repeats an identifier within the same group.
            Dictionary<string, string> categoryDict = new Dictionary<string, string>();
            List<string> defaultCategoryIdList = new List<string>();
            Dictionary<string, string> defaultCategoryDict = new Dictionary<string, string>();
            var newCategoriesDataModel = getCategoriesForCurrentMarket(newSchemaToReturn, currentMarket);
            // Only the current market's categories are written; other markets in the cloud model
            // are not stored here.
            if (newCategoriesDataModel != null && newCategoriesDataModel.CategoryList != null)
            {
                foreach (CategoryDataModel category in newCategoriesDataModel.CategoryList)
                {
                    // add to Default list if deleted. Otherwise regular list
                    if (!category.IsDeleted())
                    {
                        categoryIdList.Add(category.Identifier);
                        categoryDict.Add(category.Identifier, JsonConvert.SerializeObject(category));
                    }
                    else
                    {
                        // Deleted categories go to the DefaultCategory store rather than being
                        // dropped, so the deletion is kept locally.
                        defaultCategoryIdList.Add(category.Identifier);
                        defaultCategoryDict.Add(category.Identifier, JsonConvert.SerializeObject(category));
                    }
                }
            }

            // write to isolated storage
            var categoryCollection = Settings.GetCollectionFromItems(categoryIdList);
            // Both category stores are rewritten even when the list is empty, which clears them
            // for this market.
            var categoryChanged = settings.SetEntityValue(EntityTypes.Category, currentMarket, categoryCollection, categoryDict, null);
            var defaultCategoryCollecction = Settings.GetCollectionFromItems(defaultCategoryIdList);
            var defaultCategoryChanged = settings.SetEntityValue(EntityTypes.DefaultCategory, currentMarket, defaultCategoryCollecction, defaultCategoryDict, null);

            // Sources
            List<string> sourceIdList = new List<string>();
            Dictionary<string, string> sourceDict = new Dictionary<string, string>();
            //Updates Meta Data as well
            Dictionary<string, string> sourceMetaData = new Dictionary<string, string>();
            if (newSchemaToReturn.SourceDefinitionList != null)
            {
                foreach (SourceDataModel source in newSchemaToReturn.SourceDefinitionList)
                {
                    // Sources without a SourceId are stored under their FeedURI.
                    var id = source.SourceId ?? source.FeedURI;
                    sourceIdList.Add(id);
                    sourceDict.Add(id, JsonConvert.SerializeObject(source));
                    // Existing metadata is read before the write and passed back, so the rewrite
                    // of the source store keeps it.
                    string metadata = settings.GetEntityMetadata(id, EntityTypes.DefaultSource, null);

                    if (!string.IsNullOrEmpty(metadata))
                    {
                        sourceMetaData.Add(id, metadata);
                    }
                }
            }        

            // write to isolated storage
            var sourceCollection = Settings.GetCollectionFromItems(sourceIdList);
            var sourceChanged = settings.SetEntityValue(EntityTypes.DefaultSource, null, sourceCollection, sourceDict, sourceMetaData);

            // Called after the source write whether or not the sources changed.
            settings.CommitFREDone("NewsSources");

            // Topics
            List<string> topicIdList = new List<string>();
            Dictionary<string, string> topicDict = new Dictionary<string, string>();
            if (newSchemaToReturn.TopicList != null)
            {
                foreach (TopicDataModel topic in newSchemaToReturn.TopicList)
                {
                    topicIdList.Add(topic.Identifier);
                    topicDict.Add(topic.Identifier, JsonConvert.SerializeObject(topic));
                }
            }

            // write to isolated storage
            var topicCollection = Settings.GetCollectionFromItems(topicIdList);
            // Topics are stored without market scoping.
            var topicChanged = settings.SetEntityValue(EntityTypes.DefaultTopic, string.Empty, topicCollection, topicDict, null);

            // Categories count as changed if either category store changed.
            OnResolveComplete(categoryChanged || defaultCategoryChanged, sourceChanged, topicChanged);
        }

        private CategoriesDataModel getCategoriesForCurrentMarket(NewsPersonalizedDataModel model, string currentMarket)
        {
            if(model.PerMarketCategories == null)
            {
                return null;
            }

            // Markets match ordinal-ignoring-case, and the first matching entry is used.
            return model.PerMarketCategories.Where(c => c.Market.Equals(currentMarket, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        }

        /// <summary>
        /// Resets everything
        /// </summary>
        public void ResolveToDefaults()
        {
            // Resets the current market only; category stores for other markets are left in place.
            resetToDefaults();
        }

        private static void resetToDefaults(string market = null)
        {
            var setting = ApplicationRoot.Container.Resolve<ISettingsManager>();
            // An empty or null market falls back to the current market.
            var currentMarket = !string.IsNullOrEmpty(market) ? market : Marketization.GetCurrentMarket();

            //Market based default data
            resetEntity(EntityTypes.Category, setting, currentMarket);
            resetEntity(EntityTypes.DefaultCategory, setting, currentMarket);
            
            //Non Market data
            resetEntity(EntityTypes.DefaultSource, setting);
            resetEntity(EntityTypes.DefaultTopic, setting);
            setting.ResetFre("NewsSources");
            // Removing the flag makes ResolveFromLocal return remote data unchanged again until
            // the next ResolveToLocal.
            setting.Remove(Constants.IsRoamingDataSyncedOnce); 
            setting.Remove(Constants.BingNewsCustomSourcesHiddenItems); 
        }

        /// <summary>
        /// Writes an empty collection for the type and market, then removes that entity's settings
        /// key.
        /// </summary>
        private static void resetEntity(EntityTypes type, ISettingsManager settings, string market = null)
        {
            settings.SetEntityValue(type, market, string.Empty, null, null);
            settings.Remove(Settings.GetEntitySettingKey(type, market));
        }

        /// <summary>
        /// Does nothing when no handlers are subscribed. The sender is this instance, even though
        /// the event is static.
        /// </summary>
        private void OnResolveComplete(bool categoriesChanged, bool sourcesChanged, bool topicsChanged)
        {
            if (ResolveComplete != null)
            {
                var e = new NewsPersonalizedConflictResolutionEventArgs
                {
                    CategoriesChanged = categoriesChanged,
                    SourcesChanged = sourcesChanged,
                    TopicsChanged = topicsChanged
                };
                ResolveComplete(this, e);
            }
        }
    }
}
