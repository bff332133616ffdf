// Stand-in for the maker's view models: panels that load from their providers, the composite page
// that holds them, the topic groups, the first-run page and the permissions the app relabels.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using ValmeTec.Phone.Common.Models;
using ValmeTec.Phone.Common.Providers;
using ValmeTec.Phone.Common.Settings;
using ValmeTec.Phone.Common.Tile;
using ValmeTec.Phone.Common.Utils;
using ValmeTec.Phone.Controls;

namespace ValmeTec.Phone.Common
{
    public enum PanelState
    {
        Loading,
        Normal,
        Empty,
        Error,
        NetworkUnavailable
    }

    public enum AdContext
    {
        None,
        VideoHub
    }

    public abstract class PanelBase : ViewModels.ViewModelBase, ViewModels.IPanelViewModel
    {
        private string title;
        private PanelState state;

        protected PanelBase(bool isRefreshable)
        {
            PanelRefreshCommand = new RelayCommand(o => PanelRefresh());
        }

        public delegate void StateChangedHandler(object sender, EventArgs e);

        public event StateChangedHandler StateChanged;

        public string Id { get; set; }

        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value, "Title"); }
        }

        public PanelState State
        {
            get { return state; }
            set
            {
                if (SetProperty(ref state, value, "State"))
                {
                    StateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public string InstrumentationPanelType { get; set; }

        /// <summary>The panels a page's model shows.</summary>
        public static PanelBase[] PanelsOf(object pageModel)
        {
            return (pageModel as ViewModels.PanelCompositePage)?.Panels.OfType<PanelBase>().ToArray()
                ?? new[] { (pageModel as ViewModels.PanelPage)?.Panel as PanelBase }.Where(panel => panel != null).ToArray();
        }

        public RelayCommand PanelRefreshCommand { get; private set; }

        /// <summary>A panel with nothing to load is shown as it is.</summary>
        public virtual void PanelLoad()
        {
            State = PanelState.Normal;
        }

        public virtual void PanelRefresh()
        {
            PanelLoad();
        }

        public virtual void OnSuspend()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnReturn()
        {
        }

        /// <summary>Loading, then Normal; Error, or NetworkUnavailable without a network, when the load throws.</summary>
        protected async Task NetworkPanelLoadWrapper(Func<Task> load)
        {
            State = PanelState.Loading;
            try
            {
                await load();
                State = PanelState.Normal;
            }
            catch (Exception)
            {
                State = Platform.Networking.NetworkManager.Instance.IsNetworkAvailable ? PanelState.Error : PanelState.NetworkUnavailable;
            }
        }

        protected Task NetworkPanelRefreshWrapper(Func<Task> load)
        {
            return NetworkPanelLoadWrapper(load);
        }

        /// <summary>Opens the selected item (a search's selected term, or the item itself) through its Navigate command.</summary>
        protected void SearchResultSelected(object selected)
        {
            var item = selected is SearchInfo ? ((SearchInfo)selected).TermSelected : selected;
            var navigate = item?.GetType().GetProperty("Navigate")?.GetValue(item) as ICommand;
            navigate?.Execute(null);
        }
    }
}

namespace ValmeTec.Phone.Common.ViewModels
{
    public enum NewsType
    {
        typed,
        Topic
    }

    public interface IPanelViewModel
    {
        string Title { get; }

        void PanelLoad();
    }

    public interface IReorderablePanel
    {
        bool IsReorderEnabled { get; set; }
    }

    public class CompositePageMetadata
    {
        public string Title { get; set; }
        public List<IPanelViewModel> Panels { get; set; }
    }

    public interface ICompositePageMetadataProvider
    {
        Task<CompositePageMetadata> GetMetadataAsync();
    }

    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }

        protected bool SetProperty<T>(ref T field, T value, Expression<Func<T>> property)
        {
            return SetProperty(ref field, value, ((MemberExpression)property.Body).Member.Name);
        }
    }

    public class EntityViewModel : ViewModelBase
    {
        public EntityViewModel(EntityModel model, INavigationService navigation, string panelTitle, string instrumentationText)
        {
            Model = model;
            Headline = model.Headline;
            Navigate = new RelayCommand(o => navigation?.Navigate(model.Url, panelTitle, false));
        }

        public EntityModel Model { get; private set; }
        public string Headline { get; set; }
        public NewsItemType Type { get; set; }
        public RelayCommand Navigate { get; set; }
    }

    /// <summary>A panel of articles that GetItems fills from its provider.</summary>
    public class EntityListPanel : PanelBase
    {
        public EntityListPanel(IItemsProvider<EntityModel> provider, string title, bool prefetch = false, NewsType newsType = NewsType.typed)
            : base(true)
        {
            Provider = provider;
            Title = title;
            Id = title;
            Items = new ObservableCollection<EntityViewModel>();
            ReadMore = new RelayCommand(o => { });
        }

        public IItemsProvider<EntityModel> Provider { get; private set; }
        public ObservableCollection<EntityViewModel> Items { get; private set; }
        public RelayCommand ReadMore { get; private set; }
        public bool IsAdEnabled { get; set; } = true;
        public AdContext AdLocation { get; set; }

        public async Task GetItems(NetworkOptions networkOptions)
        {
            var items = await Provider.GetItemsAsync(networkOptions);
            var navigation = ApplicationService.Container.Resolve<INavigationService>();
            Items.Clear();
            foreach (var item in items)
            {
                Items.Add(new EntityViewModel(item, navigation, Title, null));
            }

            State = Items.Count == 0 ? PanelState.Empty : PanelState.Normal;
        }

        public override async void PanelLoad()
        {
            await NetworkPanelLoadWrapper(() => GetItems(NetworkOptions.None));
        }
    }

    /// <summary>A titled group of a panel's articles, with its tile manager and context menu.</summary>
    public class EntityGroup : ViewModelBase
    {
        private bool canPin;
        private bool canUnPin;

        public EntityGroup(string title, ObservableCollection<EntityViewModel> items, ICommand readMore, ITileManager tileManager, bool isContextMenuEnabled)
        {
            Title = title;
            Items = items;
            ReadMore = readMore;
            TileManager = tileManager;
            Valid = true;
            UpdatePinState(tileManager != null && tileManager.IsPagePinned());
        }

        public string Title { get; private set; }
        public ObservableCollection<EntityViewModel> Items { get; private set; }
        public ICommand ReadMore { get; private set; }
        public ITileManager TileManager { get; private set; }
        public bool Valid { get; set; }
        public Dictionary<string, ICommand> ContextMenuCommands { get; private set; } = new Dictionary<string, ICommand>();

        public bool CanPin
        {
            get { return canPin; }
            set { SetProperty(ref canPin, value, "CanPin"); }
        }

        public bool CanUnPin
        {
            get { return canUnPin; }
            set { SetProperty(ref canUnPin, value, "CanUnPin"); }
        }

        public void UpdatePinState(bool isPinned)
        {
            CanPin = !isPinned;
            CanUnPin = isPinned;
        }

        public void SetContextMenuCommands(Dictionary<string, Action<EntityGroup>> actions)
        {
            ContextMenuCommands = actions.ToDictionary(action => action.Key, action => (ICommand)new RelayCommand(o => action.Value(this)));
        }
    }

    public class HeroPanel : PanelBase
    {
        private readonly IModelProvider<HeroModel> provider;

        public HeroPanel(IModelProvider<HeroModel> provider, string market)
            : base(true)
        {
            this.provider = provider;
        }

        public HeroModel Model { get; private set; }
        public bool IsBleeding { get; set; }

        public override async void PanelLoad()
        {
            await NetworkPanelLoadWrapper(async () => Model = await provider.GetModelAsync(NetworkOptions.None));
        }
    }

    /// <summary>A panel of the article panels its provider gives.</summary>
    public class GroupedEntityListPanels : PanelBase, IReorderablePanel
    {
        private readonly IItemsProvider<EntityListPanel> provider;

        private GroupedEntityListPanels(IItemsProvider<EntityListPanel> provider, string title)
            : base(true)
        {
            this.provider = provider;
            Title = title;
            ReorderAppBarCommand = new DelegateExecuteCommand(() => IsReorderEnabled = !IsReorderEnabled);
        }

        public IList<EntityListPanel> Panels { get; private set; } = new List<EntityListPanel>();
        public bool IsReorderEnabled { get; set; }
        public DelegateExecuteCommand ReorderAppBarCommand { get; private set; }

        public static GroupedEntityListPanels Create(IItemsProvider<EntityListPanel> provider, string title, bool isContextMenuEnabled, string instrumentationText, bool isReorderable)
        {
            return new GroupedEntityListPanels(provider, title);
        }

        public override async void PanelLoad()
        {
            await NetworkPanelLoadWrapper(async () => Panels = await provider.GetItemsAsync(NetworkOptions.None));
        }
    }

    public class SourceListPanel : PanelBase
    {
        private readonly IItemsProvider<SourceModel> provider;

        public SourceListPanel(IItemsProvider<SourceModel> provider, string title)
            : base(true)
        {
            this.provider = provider;
            Title = title;
        }

        public IList<SourceModel> Items { get; private set; } = new List<SourceModel>();

        public override async void PanelLoad()
        {
            await NetworkPanelLoadWrapper(async () => Items = await provider.GetItemsAsync(NetworkOptions.None));
        }
    }

    public static class PanelsViewModelFactory
    {
        public static HeroPanel CreateHeroPanel(IModelProvider<HeroModel> provider, string market)
        {
            return new HeroPanel(provider, market);
        }

        public static SourceListPanel CreateSourceListPanel(IItemsProvider<SourceModel> provider, string title)
        {
            return new SourceListPanel(provider, title);
        }

        public static EntityListPanel CreateEntityListPanel(IItemsProvider<EntityModel> provider, string title, string instrumentationText, bool isContextMenuEnabled)
        {
            return new EntityListPanel(provider, title);
        }
    }

    /// <summary>A page of panels: it loads its provider's panels.</summary>
    public class PanelCompositePage : ViewModelBase
    {
        private int selectedPanelIndex;

        public PanelCompositePage(ICompositePageMetadataProvider provider, string title, bool isHome)
        {
            Title = title;
            Loading = LoadAsync(provider);
        }

        public string Title { get; private set; }
        public ObservableCollection<IPanelViewModel> Panels { get; private set; } = new ObservableCollection<IPanelViewModel>();

        /// <summary>Ends when the provider's panels are on the page.</summary>
        public Task Loading { get; private set; }

        public int SelectedPanelIndex
        {
            get { return selectedPanelIndex; }
            set { SetProperty(ref selectedPanelIndex, value, "SelectedPanelIndex"); }
        }

        private async Task LoadAsync(ICompositePageMetadataProvider provider)
        {
            var metadata = await provider.GetMetadataAsync();
            foreach (var panel in metadata.Panels)
            {
                Panels.Add(panel);
            }
        }
    }

    /// <summary>A page of one panel, loaded when the page is made.</summary>
    public class PanelPage : ViewModelBase
    {
        public PanelPage(IPanelViewModel panel, bool loadNow)
        {
            Panel = panel;
            if (loadNow)
            {
                panel.PanelLoad();
            }
        }

        public IPanelViewModel Panel { get; private set; }
    }

    /// <summary>The first run's last page: Done runs DoneButtonClicked; ExitFRE ends the first run and opens the main page.</summary>
    public class FRESecondPage : ViewModelBase
    {
        public const string FreName = "App";

        public FRESecondPage(bool hasPreviousPage)
        {
            DoneCommand = new RelayCommand(o => DoneButtonClicked());
            PreviousCommand = new RelayCommand(o => ApplicationService.Container.Resolve<INavigationService>().GoBack());
        }

        public RelayCommand DoneCommand { get; private set; }
        public RelayCommand PreviousCommand { get; private set; }

        protected virtual void DoneButtonClicked()
        {
            ExitFRE(true);
        }

        protected void ExitFRE(bool goToMainPage)
        {
            ApplicationService.Container.Resolve<ISettingsManager>().CommitFREDone(FreName);
            if (goToMainPage)
            {
                ApplicationService.Container.Resolve<INavigationService>().Navigate("/MainPage.xaml", "FRE", false);
            }
        }
    }

    public static class Permission
    {
        public const string NotificationAllowed = "NotificationAllowed";
        public const string PermissionNotifications = "PermissionNotifications";
        public const string PermissionTiles = "PermissionTiles";
        public const string BreakingNewsToast = "BreakingNewsToast";
    }

    public class PermissionInfo
    {
        public PermissionInfo(string id, string settingKey, bool defaultValue, Func<string> label, string type)
        {
            Id = id;
            SettingKey = settingKey;
            DefaultValue = defaultValue;
            Label = label;
            Type = type;
        }

        public string Id { get; private set; }
        public string SettingKey { get; private set; }
        public bool DefaultValue { get; private set; }
        public Func<string> Label { get; private set; }
        public string Type { get; private set; }
    }

    /// <summary>The permissions the settings page shows, by id.</summary>
    public static class PermissionMap
    {
        public static Dictionary<string, PermissionInfo> keyToInfoMap = new Dictionary<string, PermissionInfo>
        {
            { Permission.NotificationAllowed, new PermissionInfo(Permission.NotificationAllowed, Permission.NotificationAllowed, true, () => "Notifications", "Toggle") },
            { Permission.PermissionNotifications, new PermissionInfo(Permission.PermissionNotifications, Permission.BreakingNewsToast, true, () => "Breaking news alerts", "Toggle") },
            { Permission.PermissionTiles, new PermissionInfo(Permission.PermissionTiles, Permission.PermissionTiles, true, () => "Live tiles", "Toggle") }
        };
    }
}
