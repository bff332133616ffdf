/*
 * View model for a topic search box. Typed text is sent to the suggestions provider, and the names
 * that come back are shown as at most five Topic items. A chosen suggestion or entered text is
 * passed on to SearchResultSelected. The constructor wires three RelayCommands to
 * PopulatingSearchBox, EnterKeyTapped and SelectTopic. IsSearchResultsSet and
 * IsEmptySearchResultsSet are raised through SetProperty so the view can switch between results
 * and an empty state, and lastQuery is shared by overlapping lookups so that only the newest
 * query's results are applied. In add mode a selection also writes the topic into the stored
 * topics and schedules a personalization update.
 */
using ValmeTec.Phone.Common;
using ValmeTec.Phone.Common.Providers;
using ValmeTec.Phone.Controls;
using ValmeTec.Phone.NewsApp.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ValmeTec.Phone.NewsApp.Instrumentation;
using Microsoft.Practices.Mobile;
using ValmeTec.Phone.Common.Utils;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.Amp.PersonalDataPlatform.DataClient.News.DataModel.Shared;
using Newtonsoft.Json;
using ValmeTec.Phone.Common.Settings;

namespace ValmeTec.Phone.NewsApp.ViewModels
{
    public class TopicSearch : PanelBase
    {
        private IQuerySuggestionsProvider<string> provider;
        private INavigationService navigation;
        private bool isAddMode;
        private ObservableCollection<Topic> suggestions;
        private bool isSearchResultsSet;
        private bool isEmptySearchResultsSet;
        private bool isSelectedCycle = true;
        /// <summary>
        /// Query most recently passed to PopulatingSearchBox; it is checked after the await so that
        /// a slower, older lookup cannot overwrite newer results.
        /// </summary>
        private string lastQuery;

        /// <summary>
        /// With isAddMode set, a topic chosen or entered is also added to the followed topics.
        /// </summary>
        public TopicSearch(IQuerySuggestionsProvider<string> provider, INavigationService navigation, bool isAddMode)
            : base(true)
        {
            InstrumentationPanelType = PanelType.TopicsSearch.ToString();
            this.provider = provider;
            this.navigation = navigation;
            this.isAddMode = isAddMode;
            this.isSelectedCycle = true;
            // Starts empty so the view has a non-null collection to bind to before the first
            // query.
            Suggestions = new ObservableCollection<Topic>();
            this.isSearchResultsSet = false;
            PopulateSearchBox = new RelayCommand<string>(q => { PopulatingSearchBox(q); });
            TapEnterKey = new RelayCommand<string>(q => { EnterKeyTapped(q); });
            SelectSuggestion = new RelayCommand<object>(t => { SelectTopic(t); });
        }

        public ObservableCollection<Topic> Suggestions
        {
            get
            {
                return this.suggestions;
            }

            set
            {
                SetProperty(ref this.suggestions, value, "Suggestions");
            }
        }
        public RelayCommand<string> TapEnterKey { get; private set; }
        public RelayCommand<string> PopulateSearchBox { get; private set; }
        public RelayCommand<object> SelectSuggestion { get; private set; }
        public bool IsSearchResultsSet
        {
            get
            {
                return this.isSearchResultsSet;
            }

            set
            {
                SetProperty(ref this.isSearchResultsSet, value, "IsSearchResultsSet");
            }
        }
        public bool IsEmptySearchResultsSet
        {
            get
            {
                return this.isEmptySearchResultsSet;
            }

            set
            {
                SetProperty(ref this.isEmptySearchResultsSet, value, "IsEmptySearchResultsSet");
            }
        }

        /// <summary>
        /// Wraps each suggested name in a Topic with the navigation service and keeps the
        /// provider's order. A null reply from the provider gives an empty list, so callers can
        /// read Count without a null check.
        /// </summary>
        public async Task<List<Topic>> GetAutosuggestResults(string query)
        {
            List<string> topicNames = await provider.GetSuggestions(query, NetworkOptions.None);
            var filteredTopicNames = new List<Topic>();
            if (topicNames != null)
            {
                foreach (string name in topicNames)
                {
                    filteredTopicNames.Add(new Topic(name, navigation));
                }
            }
            return filteredTopicNames;
        }

        /// <summary>
        /// A null or empty query does nothing, which leaves the previous suggestions and both flags
        /// as they were.
        /// </summary>
        public async void PopulatingSearchBox(string query)
        {
            if (!string.IsNullOrEmpty(query))
            {
                // Cleared before the await so the old results are hidden while the new request
                // runs; the results of a query typed over before they came are dropped.
                this.IsSearchResultsSet = false;
                this.lastQuery = query;
                List<Topic> filterTopics = await this.GetAutosuggestResults(query);
                if (query != this.lastQuery)
                {
                    return;
                }

                // Keeps at most the first five results: 8 names give count 5 and GetRange(0, 5); 3
                // names keep all three; 0 names give an empty collection and set
                // IsEmptySearchResultsSet.
                int count = filterTopics.Count > 5 ? 5 : filterTopics.Count;
                filterTopics = filterTopics.GetRange(0, count);
                // A new collection is assigned rather than the old one being edited, so
                // SetProperty raises a change for the whole list.
                this.Suggestions = new ObservableCollection<Topic>(filterTopics);
                this.IsEmptySearchResultsSet = count == 0;
                this.IsSearchResultsSet = true;
            }
        }

        /// <summary>
        /// In add mode the topic is first added to the followed topics, stored as the topics panel
        /// stores them, and the personalization update is scheduled; either way it is then opened.
        /// </summary>
        private void SelectTopic(object selected)
        {
            // Enter passes a SearchInfo, which is unwrapped to its TermSelected, while a tapped
            // suggestion arrives as a Topic. Any other object gives null, which skips the add step
            // but is still passed on below.
            var topic = (selected is SearchInfo ? ((SearchInfo)selected).TermSelected : selected) as Topic;
            if (isAddMode && topic != null)
            {
                var settings = ApplicationService.Container.Resolve<ISettingsManager>();
                var topicNames = Common.Settings.Settings.GetItemsFromCollection(settings.GetEntityValue(EntityTypes.Topics)).ToList();
                // The duplicate check ignores case under the current culture, so if "sports" is
                // already followed, adding "Sports" writes nothing and schedules no update.
                if (!topicNames.Contains(topic.Name, StringComparer.CurrentCultureIgnoreCase))
                {
                    topicNames.Add(topic.Name);
                    var topicValue = JsonConvert.SerializeObject(PersonalizationUtils.CreateTopicDataModel(topic.Name, NewsTopicType.Verbatim, DateTime.UtcNow));
                    // Stores the whole updated name collection together with a dictionary that
                    // maps the new name to its serialized topic data model.
                    settings.SetEntityValue(EntityTypes.Topics, null, Common.Settings.Settings.GetCollectionFromItems(topicNames), new Dictionary<string, string> { { topic.Name, topicValue } }, null);
                    ApplicationService.Container.Resolve<IPersonalizationManager>().ScheduleUpdateAsync(false);
                }
            }

            // Receives the original argument, so a SearchInfo from Enter reaches it whole rather
            // than as its Topic.
            SearchResultSelected(selected);
        }

        public void EnterKeyTapped(string query)
        {
            // The SearchInfo is built before the check below, so a null or whitespace-only query
            // builds it and then drops it.
            SearchInfo info = new SearchInfo()
            {
                SearchSubmissionType = ValmeTec.Phone.Controls.SubmissionType.Enter,
                TermEntered = query,
                TermSelected = new Topic(query, navigation)
            };

            if (!string.IsNullOrWhiteSpace(query))
            {
                // Trigger search results trigger.
                SelectTopic(info);
            }
        }
    }
}
