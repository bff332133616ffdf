/*
 * Shows the user's followed topics as a grouped list in which each group previews a few news items
 * and can be reordered, deleted, pinned or unpinned. LoadAsync asks the topics provider for topic
 * names, builds one TopicsListPanel per topic, loads items for only the first MaxTopicsToExpand of
 * them, then wraps every list in an EntityGroup with a tile manager and context menu actions and
 * publishes the result through EntityGroups. ReorderModeChanged decides which app bar commands can
 * run; leaving reorder mode writes the current group order to settings through PersistItems and
 * reloads the panel. Deleting a group also persists at once. Navigating to the topic search page
 * sets canTopicsChange so that OnReturn refreshes one time.
 */
using ValmeTec.Phone.Common;
using ValmeTec.Phone.Common.Instrumentation;
using ValmeTec.Phone.Common.Models;
using ValmeTec.Phone.Common.Providers;
using ValmeTec.Phone.Common.Settings;
using ValmeTec.Phone.Common.Tile;
using ValmeTec.Phone.Common.Utils;
using ValmeTec.Phone.Common.ViewModels;
using ValmeTec.Phone.Controls;
using ValmeTec.Phone.NewsApp.Providers;
using ValmeTec.Phone.NewsApp.Resources;
using Microsoft.Phone.Shell;
using Newtonsoft.Json;
using Platform.Configuration;
using Platform.Globalization;
using Platform.Networking;
using Microsoft.Amp.PersonalDataPlatform.DataClient.News.DataModel.Internal;
using Microsoft.Amp.PersonalDataPlatform.DataClient.News.DataModel.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace ValmeTec.Phone.NewsApp.ViewModels
{
    public class TopicsGroupedListPanels : PanelBase, IVirtualized, IReorderablePanel
    {
        /// <summary>
        /// Backing field for EntityGroups; the order of this collection is the order PersistItems
        /// saves.
        /// </summary>
        ObservableCollection<EntityGroup> entityGroups;
        bool isReorderEnabled;
        private ApplicationBarMode appBarMode;
        bool isContextMenuEnabled = false;
        private ITopicsPanelProvider topicsProvider;
        private ISettingsManager settingsManager;
        private INavigationService navigation;
        /// <summary>
        /// One panel per topic from the last successful provider call, matched to groups by title
        /// when a group is deleted.
        /// </summary>
        private List<TopicsListPanel> entityLists = new List<TopicsListPanel>();
        /// <summary>
        /// Ids of deleted topics are appended here by DeleteItemMethod.
        /// </summary>
        private List<String> removedItems;
        /// <summary>
        /// Read from configuration in the constructor; only the first this many topics get their
        /// items loaded in LoadAsync.
        /// </summary>
        private int maxTopicsToExpand;
        /// <summary>
        /// Set when the user goes to the topic search page, so OnReturn knows the topic set may
        /// differ and refreshes once.
        /// </summary>
        private bool canTopicsChange = false;

        /// <summary>
        /// Gets or sets a value indicating whether the panel is virtualized.
        /// </summary>
        public bool IsVirtualized { get; set; }

        /// <summary>
        /// Factory that simply forwards both arguments to the public constructor.
        /// </summary>
        public static TopicsGroupedListPanels Create(ITopicsPanelProvider topicsProvider, 
            bool isContextMenuEnabled = false)
        {
            return new TopicsGroupedListPanels(topicsProvider, isContextMenuEnabled);
        }

        public ObservableCollection<EntityGroup> EntityGroups
        {
            get
            {
                return entityGroups;
            }
            set
            {
                SetProperty(ref entityGroups, value, () => EntityGroups);
            }
        }

        /// <summary>
        /// Determines whether this instance is in edit mode.
        /// </summary>
        public bool IsReorderEnabled
        {
            get
            {
                return this.isReorderEnabled;
            }
            set
            {
                // Skips SetProperty when the value is unchanged.
                if (this.isReorderEnabled != value)
                {
                    SetProperty(ref this.isReorderEnabled, value, () => IsReorderEnabled);
                }
            }
        }


        public ApplicationBarMode AppBarMode
        {
            get { return this.appBarMode; }
            set { SetProperty(ref this.appBarMode, value, () => AppBarMode); }
        }
        /// <summary>
        /// Enables or disables the context menu
        /// </summary>
        public bool IsContextMenuEnabled
        {
            get
            { 
                return isContextMenuEnabled;
            }
            set
            {
                SetProperty(ref isContextMenuEnabled, value, () => IsContextMenuEnabled);
            }
        }

        /// <summary>
        /// Private backing property for SelectedItem; the public setter adds the command updates.
        /// </summary>
        private EntityGroup selectedItem { get; set; }

        /// <summary>
        /// Gets or sets the selected item. When this value is changed, deleteFromAppBarCommand.CanExecute
        /// is reevaluated
        /// </summary>
        /// <value>The selected item.</value>
        public EntityGroup SelectedItem
        {
            get { return this.selectedItem; }
            set
            {
                selectedItem = value;
                // Command states are only recomputed in reorder mode; outside it
                // ReorderModeChanged keeps delete, pin and unpin disabled.
                if (selectedItem != null && IsReorderEnabled)
                {
                    if (selectedItem.TileManager != null)
                    {
                        // Exactly one of pin and unpin is enabled: a pinned page can only be
                        // unpinned, an unpinned one only pinned.
                        bool pinned = selectedItem.TileManager.IsPagePinned();
                        //Invert the pinned state. Always
                        UnpinAppBarCommand.CanExecuteValue = pinned;
                        PinAppBarCommand.CanExecuteValue = !pinned;
                        DeleteAppBarCommand.CanExecuteValue = true;
                    }
                    else
                    {
                        // A group without a tile manager cannot be pinned, unpinned or deleted
                        // from the app bar.
                        UnpinAppBarCommand.CanExecuteValue = false;
                        PinAppBarCommand.CanExecuteValue = false;
                        DeleteAppBarCommand.CanExecuteValue = false;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the toggle reorder mode command.
        /// </summary>
        /// <value>The toggle reorder mode command.</value>
        public RelayCommand ToggleReorderMode { get; private set; }

        /// <summary>
        /// Gets the reorder command.
        /// </summary>
        /// <value>The reorder command.</value>
        public DelegateExecuteCommand ReorderAppBarCommand { get; private set; }

        /// <summary>
        /// Gets the add command.
        /// </summary>
        /// <value>The add command.</value>
        public DelegateExecuteCommand AddAppBarCommand { get; private set; }

        /// <summary>
        /// Gets the reorder mode changed command.
        /// </summary>
        /// <value>The reorder mode changed command.</value>
        public RelayCommand<bool> ReorderModeChangedCommand { get; private set; }

        /// <summary>
        /// Gets the delete from app bar command.
        /// </summary>
        /// <value>The delete from app bar command.</value>
        public DelegateExecuteCommand DeleteAppBarCommand { get; private set; }

        /// <summary>
        /// Gets the pin from app bar command.
        /// </summary>
        /// <value>The pin from app bar command.</value>
        public DelegateExecuteCommand PinAppBarCommand { get; private set; }

        /// <summary>
        /// Gets the unpin from app bar command.
        /// </summary>
        /// <value>The unpin from app bar command.</value>
        public DelegateExecuteCommand UnpinAppBarCommand { get; private set; }
        /// <summary>
        /// Gets the search from app bar command.
        /// </summary>
        /// <value>The search from app bar command.</value>
        public DelegateExecuteCommand SearchAppBarCommand { get; private set; }

        public TopicsGroupedListPanels(ITopicsPanelProvider topicsProvider, bool isContextMenuEnabled = false)
            : base(true)
        {
            // With no provider the panel goes straight to Error and the rest of the setup,
            // including the commands and EntityGroups, is skipped.
            if (topicsProvider == null)
            {
                this.State = PanelState.Error;
                return;
            }

            this.IsVirtualized = true;
            this.topicsProvider = topicsProvider;
            this.settingsManager = ApplicationService.Container.Resolve<ISettingsManager>();
            this.navigation = ApplicationService.Container.Resolve<INavigationService>();

            Title = AppResources.TitleTopics;
            EntityGroups = new ObservableCollection<EntityGroup>();
            this.removedItems = new List<string>();
            this.IsReorderEnabled = false;
            // A missing or small value limits how many topics load their preview items in
            // LoadAsync.
            maxTopicsToExpand = ConfigurationManager.Custom.GetInt32("MaxTopicsToExpand");

            ToggleReorderMode = new RelayCommand((o) => ToggleReorder());
            ReorderAppBarCommand = new DelegateExecuteCommand(AppBarReorder_Click);
            // Reorder stays disabled until LoadAsync has produced at least one group.
            ReorderAppBarCommand.CanExecuteValue = false;
            AddAppBarCommand = new DelegateExecuteCommand(AppBarAdd_Click);
            ReorderModeChangedCommand = new RelayCommand<bool>((reorder) => ReorderModeChanged(reorder));

            DeleteAppBarCommand = new DelegateExecuteCommand(AppBarDelete_Click);
            DeleteAppBarCommand.CanExecuteValue = false;
            SearchAppBarCommand = new DelegateExecuteCommand(AppBarSearch_Click);

            // Logs the click and uploads instrumentation immediately before pinning whatever
            // SelectedItem currently holds.
            PinAppBarCommand = new DelegateExecuteCommand(() =>
            {
                ApplicationService.InstrumentationService.LogUserAction(
                   "App-Bar", string.Format(CultureInfo.InvariantCulture, "{0} Button PinItem", Title), "Click", 0);
                Common.ApplicationService.InstrumentationService.UploadNow();
                PinItemMethod(SelectedItem);
            });
            // Mirror of the pin command: log, upload, then unpin SelectedItem.
            UnpinAppBarCommand = new DelegateExecuteCommand(() =>
            {
                ApplicationService.InstrumentationService.LogUserAction(
                   "App-Bar", string.Format(CultureInfo.InvariantCulture, "{0} Button UnPinItem", Title), "Click", 0);
                Common.ApplicationService.InstrumentationService.UploadNow();
                UnpinItemMethod(SelectedItem);
            });
            // Pin and unpin start disabled; they are enabled only in reorder mode once a group
            // with a tile manager is selected.
            PinAppBarCommand.CanExecuteValue = false;
            UnpinAppBarCommand.CanExecuteValue = false;

            IsContextMenuEnabled = isContextMenuEnabled;
        }


        private void UnpinItemMethod(EntityGroup group)
        {
            // Does nothing for a null group or one without a tile manager, which is the case when
            // the tile manager could not be resolved in LoadAsync.
            if (group != null && group.TileManager != null)
            {
                // The group's pin state changes only when UnpinPage reports success; on failure
                // the commands are left as they were.
                if (group.TileManager.UnpinPage())
                {
                    group.UpdatePinState(false);
                    // The app bar commands are only flipped in reorder mode, matching
                    // SelectedItem, where they are live.
                    if (IsReorderEnabled)
                    {
                        UnpinAppBarCommand.CanExecuteValue = false;
                        PinAppBarCommand.CanExecuteValue = true;
                    }
                }
            }
        }

        private void PinItemMethod(EntityGroup group)
        {
            if (group != null && group.TileManager != null)
            {
                // Same flow as UnpinItemMethod with the states reversed.
                if (group.TileManager.PinPage())
                {
                    group.UpdatePinState(true);
                    if (IsReorderEnabled)
                    {
                        UnpinAppBarCommand.CanExecuteValue = true;
                        PinAppBarCommand.CanExecuteValue = false;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the item method.
        /// </summary>
        /// <param name="item">The item.</param>
        private void DeleteItemMethod(EntityGroup item)
        {
            // Finds the topic panel whose title equals the group title ignoring case; if none
            // matches, the group stays in the list and nothing is saved.
            var selectedEntityList = entityLists.Where(e => e.Title.Equals(item.Title, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
            if (selectedEntityList != null)
            {
                // Removing from EntityGroups before PersistItems is what drops the topic from the
                // saved list, since PersistItems writes whatever EntityGroups holds.
                EntityGroups.Remove(item);
                removedItems.Add(selectedEntityList.Id);
                PersistItems();
            }
        }

        /// <summary>
        /// Loads the topics into the panel.
        /// </summary>
        public override async void PanelLoad()
        {
            // The wrapper runs LoadDefaultAsync, which may read cached data; a load that ends
            // Normal but produced no groups becomes Empty.
            await NetworkPanelLoadWrapper(LoadDefaultAsync);
            if (State == PanelState.Normal)
            {
                if (EntityGroups.Count == 0)
                {
                    State = PanelState.Empty;
                }
            }
        }

        /// <summary>
        /// Reloads the topics into the panel, skipping the cache.
        /// </summary>
        public override async void PanelRefresh()
        {
            // Clears the groups first so stale topics are not shown while LoadAsyncIgnoreCache
            // fetches fresh ones.
            State = PanelState.Loading;
            EntityGroups.Clear();
            await NetworkPanelRefreshWrapper(LoadAsyncIgnoreCache);
            if (State == PanelState.Normal)
            {
                if (EntityGroups.Count == 0)
                {
                    State = PanelState.Empty;
                }
            }
        }

        /// <summary>
        /// Called when the app is suspended.
        /// if the page is in edit mode then we need to save the state
        /// as intact and remove the edit mode
        /// </summary>
        public override void OnSuspend()
        {
            // Leaving reorder mode here goes through ReorderModeChanged, so the current order is
            // persisted before the app suspends.
            if (this.IsReorderEnabled)
            {
                ToggleReorder();
            }

            base.OnSuspend();
        }

        /// <summary>
        /// Called when [resume].
        ///</summary>
        public override void OnResume()
        {
            // Every resume reloads from the network, bypassing the cache.
            PanelRefresh();
        }

        /// <summary>
        /// Called when the page is navigated back to
        /// </summary>
        public override void OnReturn()
        {
            // Refreshes only after a visit to the search or add page, then clears the flag so
            // later returns do nothing.
            if (canTopicsChange)
            {
                PanelRefresh();
                canTopicsChange = false;
            }
        }

        protected virtual async Task LoadAsync(NetworkOptions networkOptions = NetworkOptions.None)
        {
            // The navigation service is passed through to the provider along with the cache
            // option.
            var topics = await topicsProvider.GetTopics(navigation, networkOptions);
            if (topics != null)
            {
                // entityLists is only replaced when the provider returns topics; on null the
                // previous list, empty before the first load, is reused by the loops below.
                entityLists = new List<TopicsListPanel>();
                foreach (var topic in topics)
                {
                    // Each topic gets its own named items provider keyed by the topic name.
                    var itemsProvider = ApplicationRoot.Container.ResolveNamed<IItemsProvider<EntityModel>, string>("BDITopicPreview", topic.Name);
                    entityLists.Add(new TopicsListPanel(itemsProvider, topic.Name, true));
                }
            }

            ObservableCollection<EntityGroup> observableEntityGroups = new ObservableCollection<EntityGroup>();
            // Only the first maxTopicsToExpand lists load items; with 5 topics and a value of 3,
            // lists 0 to 2 are loaded and lists 3 and 4 keep whatever items they already have.
            for (int i = 0; i < entityLists.Count && i < maxTopicsToExpand; i++)
            {
                // Ads are turned off on each list before it loads.
                entityLists[i].IsAdEnabled = false;
                try
                {
                    await entityLists[i].LoadItems();
                }
                catch (Exception)
                {
                    // A thrown load is mapped to Error when the network is up and
                    // NetworkUnavailable when it is down.
                    entityLists[i].State = NetworkManager.Instance.IsNetworkAvailable ? PanelState.Error : PanelState.NetworkUnavailable;
                }
                // Only Error lists get the placeholder; a NetworkUnavailable list keeps its items.
                if (entityLists[i].State == PanelState.Error)
                {
                    entityLists[i].Items.Clear();
                    // The placeholder item shows the topics error message and navigates to
                    // PanelRefreshCommand, so tapping it reloads the whole panel.
                    var entity = new EntityViewModel(new EntityModel() { Type = EntityType.Network }, null, null, null);
                    entity.Headline = AppResources.MessageErrorTopics;
                    entity.Type = NewsItemType.RegularNews;
                    entity.Navigate = PanelRefreshCommand;
                    entityLists[i].Items.Add(entity);
                }
            }

            // More than one topic shows 4 preview items per group, a single topic shows 8.
            var itemToTake = entityLists.Count > 1 ? 4 : 8;

            foreach (var entityList in entityLists)
            {
                string name = entityList.Title;
                Marketization.GetCurrentMarket();
                // Builds the relative page URI for the topic, with the URL-encoded title filled
                // into two slots of the format string.
                Uri uri = new Uri(
                    string.Format(CultureInfo.InvariantCulture, UrlUtils.MultiNewsPageUrl, WebUtility.UrlEncode(name), WebUtility.UrlEncode(name), "BDITopic",
                                                    EntityTypes.Topics, string.Empty, string.Empty, string.Empty, string.Empty),
                                                    UriKind.Relative);

                // TryResolve may yield no tile manager, in which case pin, unpin and delete stay
                // unavailable for this group.
                ITileManager tileManager = ApplicationService.Container.TryResolveNamed<ITileManager, string, Uri, EntityTypes>("News", entityList.Title, uri, EntityTypes.Topics);

                // Caps the preview at the list size: 10 items with 3 topics gives Min(10, 4) = 4,
                // while 5 items with one topic gives Min(5, 8) = 5.
                var itemsToTake = Math.Min(entityList.Items.Count(), itemToTake);
                var vmItems = new ObservableCollection<EntityViewModel>(entityList.Items.Take(itemsToTake));
                
                var entityGroup = new EntityGroup(entityList.Title, vmItems, entityList.ReadMore, tileManager, this.IsContextMenuEnabled);
                // Each group gets its own map from context menu key to handler; the keys must
                // match what SetContextMenuCommands expects.
                var contextMenuActions = new Dictionary<string, Action<EntityGroup>>();
                contextMenuActions["Delete"] = DeleteItemMethod;
                contextMenuActions["Pin"] = PinItemMethod;
                contextMenuActions["UnPin"] = UnpinItemMethod;
                entityGroup.SetContextMenuCommands(contextMenuActions);
                // Groups whose list ended in Error are flagged invalid.
                entityGroup.Valid = entityList.State != PanelState.Error;
                observableEntityGroups.Add(entityGroup);
            }

            // Replacing the whole collection at once publishes the new groups through one property
            // change.
            EntityGroups = observableEntityGroups;
            InstrumentationUtils.LogTopicsPreferences();
            // Reorder is offered only when not already reordering and at least one group exists.
            ReorderAppBarCommand.CanExecuteValue = !IsReorderEnabled && EntityGroups != null && EntityGroups.Count > 0;
        }

        virtual public void Realize()
        {
            // PanelLoad returns at its first await, so IsVirtualized becomes false before the load
            // finishes.
            this.PanelLoad();
            this.IsVirtualized = false;
        }

        virtual public void Virtualize()
        {
            // Drops the loaded groups; Realize loads them again.
            EntityGroups.Clear();
            this.IsVirtualized = true;
        }

        virtual public Task Prefetch()
        {
            return null;
        }

        private void ToggleReorder()
        {
            // After switching, a Normal panel with no groups is shown as Empty.
            ReorderModeChanged(!IsReorderEnabled);
            if (State == PanelState.Normal && EntityGroups.Count == 0)
            {
                this.State = PanelState.Empty;
            }
        }

        private void PersistItems()
        {
            // Builds the ordered topic titles and, for each one, its stored data model as a
            // string.
            ISettingsManager settingsManager = ApplicationRoot.Container.Resolve<ISettingsManager>();
            List<string> TopicNames = new List<string>();
            Dictionary<string, string> TopicsValue = new Dictionary<string, string>();
            foreach (var group in EntityGroups)
            {
                TopicNames.Add(group.Title);
                var topicValue = settingsManager.GetEntityDataModel(group.Title, EntityTypes.Topics, null);
                // A topic with no stored data model gets a new verbatim one stamped with the
                // current UTC time and serialized to JSON.
                if (string.IsNullOrEmpty(topicValue))
                {
                    var topicDataModel = PersonalizationUtils.CreateTopicDataModel(group.Title, NewsTopicType.Verbatim, DateTime.UtcNow);
                    topicValue = JsonConvert.SerializeObject(topicDataModel);
                }
                // Titles are dictionary keys, so two groups with the same title would make Add
                // throw.
                TopicsValue.Add(group.Title, topicValue);
            }

            var topics = Common.Settings.Settings.GetCollectionFromItems(TopicNames);
            // The personalization update and preference logging below run only when the settings
            // manager reports the stored value changed.
            bool valueChanged = settingsManager.SetEntityValue(EntityTypes.Topics, null, topics, TopicsValue, null);

            if (valueChanged)
            {
                var personalizationManager = ApplicationService.Container.Resolve<IPersonalizationManager>();
                personalizationManager.ScheduleUpdateAsync(false);
                InstrumentationUtils.LogTopicsPreferences();
            }
        }

        private void ReorderModeChanged(bool reorderEnabled)
        {
            IsReorderEnabled = reorderEnabled;

            // Reorder can only be turned on from normal mode and only when there are groups to
            // move.
            ReorderAppBarCommand.CanExecuteValue = !IsReorderEnabled
                && EntityGroups != null && EntityGroups.Count > 0;

            // Leaving reorder mode saves the new order first, then reloads so the panel reflects
            // what was saved.
            if (!IsReorderEnabled)
            {
                PersistItems();
                PanelLoad();
            }
            if (IsReorderEnabled)
            {
                // Adding topics is disabled while reordering.
                AddAppBarCommand.CanExecuteValue = false;
                // Same pin and delete availability rules as the SelectedItem setter, applied to
                // the item already selected when reorder mode starts.
                if (SelectedItem != null && SelectedItem.TileManager != null)
                {
                    bool pinned = SelectedItem.TileManager.IsPagePinned();
                    //Invert the pinned state. Always
                    UnpinAppBarCommand.CanExecuteValue = pinned;
                    PinAppBarCommand.CanExecuteValue = !pinned;
                    DeleteAppBarCommand.CanExecuteValue = true;
                }
                else
                {
                    UnpinAppBarCommand.CanExecuteValue = false;
                    PinAppBarCommand.CanExecuteValue = false;
                    DeleteAppBarCommand.CanExecuteValue = false;
                }
                // The app bar is fully shown while reordering and minimized otherwise.
                this.AppBarMode = ApplicationBarMode.Default;
            }
            else
            {
                // Outside reorder mode only Add stays enabled among these four commands.
                DeleteAppBarCommand.CanExecuteValue = false;
                UnpinAppBarCommand.CanExecuteValue = false;
                PinAppBarCommand.CanExecuteValue = false;
                AddAppBarCommand.CanExecuteValue = true;
                this.AppBarMode = ApplicationBarMode.Minimized;
            }
        }

        /// <summary>
        /// Appbar search button clicked
        /// </summary>
        private void AppBarSearch_Click()
        {
            ApplicationService.InstrumentationService.LogUserAction(
                   "App-Bar", string.Format(CultureInfo.InvariantCulture, "{0} Button Search", Title), "Click", 0);
            // Marks the topics as possibly changed so OnReturn refreshes after the search page
            // closes.
            this.canTopicsChange = true;
            this.navigation.Navigate("/Pages/TopicsSearch.xaml?mode=search", 
                "Navigation", false);
        }

        /// <summary>
        /// Appbar reorder button clicked
        /// </summary>
        private void AppBarReorder_Click()
        {
            ApplicationService.InstrumentationService.LogUserAction(
                "App-Bar", string.Format(CultureInfo.InvariantCulture, "{0} Button Reorder", Title), "Click", 0); 
            // Goes through ToggleReorderMode, so it flips the mode rather than only turning it on.
            ToggleReorderMode.Execute(null);
        }

        /// <summary>
        /// Appbar add button clicked
        /// </summary>
        private void AppBarAdd_Click()
        {
            ApplicationService.InstrumentationService.LogUserAction(
                "App-Bar", string.Format(CultureInfo.InvariantCulture, "{0} Button Add", Title), "Click", 0); 
            // Same as search: a return from the add page triggers one refresh.
            this.canTopicsChange = true;
            this.navigation.Navigate("/Pages/TopicsSearch.xaml?mode=add", 
                "/Add Topic", false);
        }

        /// <summary>
        /// Appabr delete button clicked
        /// </summary>
        private void AppBarDelete_Click()
        {
            ApplicationService.InstrumentationService.LogUserAction(
                "App-Bar", string.Format(CultureInfo.InvariantCulture, "{0} Button Delete", Title), "Click", 0); 
            // No selection means nothing is deleted; the click is still logged.
            if (SelectedItem != null)
            {
                DeleteItemMethod(SelectedItem);
            }
        }

        /// <summary>
        /// Loads with the default network options.
        /// </summary>
        /// <returns></returns>
        private Task LoadDefaultAsync()
        {
            // Normal load, which may be served from cache.
            return LoadAsync(NetworkOptions.None);
        }

        /// <summary>
        /// Loads the ignore cache.
        /// </summary>
        /// <returns></returns>
        private Task LoadAsyncIgnoreCache()
        {
            // Used by PanelRefresh so the reload bypasses the cache.
            return LoadAsync(NetworkOptions.SkipCache);
        }
    }
}
