// Stand-in for the maker's pages and controls: the base page, the virtualized panorama, the
// application bar wrappers, the search control and the common texts.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using ValmeTec.Phone.Common;
using ValmeTec.Phone.Controls;

namespace ValmeTec.Phone.Pages.Views
{
    /// <summary>The base page: its data context is made on the first navigation to it; coming back tells its panels.</summary>
    public abstract class CommonBasePage : PhoneApplicationPage
    {
        protected bool homeAppBarButtonOptout;
        protected bool accountMenuItemOptin;
        private bool dataContextInitialized;

        public virtual ApplicationBarWrapperSelector AppBarSelector { get { return null; } }

        public abstract string GetImpressionContext();

        public abstract string GetImpressionType();

        public abstract string GetContentViewContentId();

        public abstract string GetContentViewType();

        public virtual void OnResume()
        {
        }

        public virtual void RefreshMenuItem_Click()
        {
        }

        protected virtual void InitializeDataContext()
        {
        }

        protected void AppBar_OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        protected internal override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (!dataContextInitialized)
            {
                dataContextInitialized = true;
                InitializeDataContext();
            }
            else if (e.NavigationMode == NavigationMode.Back)
            {
                foreach (var panel in PanelBase.PanelsOf(DataContext))
                {
                    panel.OnReturn();
                }
            }
        }
    }
}

namespace ValmeTec.Phone.Pages.Utils
{
    /// <summary>How the topic search page opens: "add" is the add mode.</summary>
    public enum SearchMode
    {
        search = 0,
        add = 1,
        Panorama = add
    }
}

namespace ValmeTec.Phone.Controls
{
    public interface IVirtualized
    {
        bool IsVirtualized { get; set; }

        void Realize();

        void Virtualize();

        System.Threading.Tasks.Task Prefetch();
    }

    public enum SubmissionType
    {
        Enter,
        Selection
    }

    public class SearchInfo
    {
        public SubmissionType SearchSubmissionType { get; set; }
        public string TermEntered { get; set; }
        public object TermSelected { get; set; }
    }

    public class SearchControl : FrameworkElement
    {
    }

    /// <summary>
    /// A panorama of the panels of its data context's Panels: once loaded, it loads each panel (a
    /// virtualized one is realized) and raises PanelLoaded; Select is the user's swipe.
    /// </summary>
    public class VirtualizedPanorama : Panorama
    {
        private readonly HashSet<object> loadedPanels = new HashSet<object>();
        private INotifyCollectionChanged panels;
        private bool isLoaded;

        public VirtualizedPanorama()
        {
            Loaded += (sender, e) =>
            {
                isLoaded = true;
                LoadPanels();
            };
        }

        public List<object> Items { get; } = new List<object>();

        public event EventHandler<int> PanelLoaded;

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public object GetVirtualItemViewModel(int index)
        {
            return index >= 0 && index < Items.Count ? ((FrameworkElement)Items[index]).DataContext : null;
        }

        public void Select(int index)
        {
            var removed = Items[SelectedIndex];
            SelectedIndex = index;
            DataContext.GetType().GetProperty("SelectedPanelIndex")?.SetValue(DataContext, index);
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(new[] { removed }, new[] { Items[index] }));
        }

        protected override void OnDataContextChanged()
        {
            base.OnDataContextChanged();
            if (panels != null)
            {
                panels.CollectionChanged -= OnPanelsChanged;
            }

            panels = DataContext?.GetType().GetProperty("Panels")?.GetValue(DataContext) as INotifyCollectionChanged;
            if (panels != null)
            {
                panels.CollectionChanged += OnPanelsChanged;
            }

            OnPanelsChanged(this, null);
        }

        private void OnPanelsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Items.Clear();
            foreach (var panel in (panels as System.Collections.IEnumerable ?? new object[0]))
            {
                Items.Add(new FrameworkElement { DataContext = panel });
            }

            if (isLoaded)
            {
                LoadPanels();
            }
        }

        private void LoadPanels()
        {
            for (int index = 0; index < Items.Count; index++)
            {
                var panel = GetVirtualItemViewModel(index);
                if (loadedPanels.Add(panel))
                {
                    if (panel is IVirtualized)
                    {
                        ((IVirtualized)panel).Realize();
                    }
                    else
                    {
                        (panel as Common.ViewModels.IPanelViewModel)?.PanelLoad();
                    }

                    PanelLoaded?.Invoke(panel, index);
                }
            }
        }
    }

    public class ApplicationBarWrapperItem : FrameworkElement
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ApplicationBarWrapperItem), null);

        public ICommand Command { get; set; }
        public string Text { get; set; }
        public string InstrumentationText { get; set; }
        public bool HideWhenDisabled { get; set; }
    }

    public class ApplicationBarWrapperIconButton : ApplicationBarWrapperItem
    {
        public Uri IconUri { get; set; }
    }

    public class ApplicationBarWrapper : FrameworkElement
    {
        public ApplicationBarWrapper()
        {
            Items = new ElementCollection<ApplicationBarWrapperItem>(this);
        }

        public ApplicationBar ApplicationBar { get; } = new ApplicationBar();

        public ApplicationBarMode Mode
        {
            get { return ApplicationBar.Mode; }
            set { ApplicationBar.Mode = value; }
        }

        public ElementCollection<ApplicationBarWrapperItem> Items { get; private set; }

        public override IEnumerable<FrameworkElement> LogicalChildren { get { return Items; } }
    }

    /// <summary>Shows the one of its application bars whose name is selected.</summary>
    public class ApplicationBarWrapperSelector : FrameworkElement
    {
        public ApplicationBarWrapperSelector()
        {
            Items = new ElementCollection<ApplicationBarWrapper>(this);
        }

        public string SelectedApplicationBar { get; set; }

        public ElementCollection<ApplicationBarWrapper> Items { get; private set; }

        public ApplicationBarWrapper Selected { get { return Items.FirstOrDefault(bar => bar.Name == SelectedApplicationBar); } }

        public override IEnumerable<FrameworkElement> LogicalChildren { get { return Items; } }
    }
}

namespace ValmeTec.Phone.Common.Resources
{
    public static class CommonResources
    {
        public static string LabelReorder { get { return "reorder"; } }
        public static string LabelEdit { get { return "edit"; } }
        public static string LabelDelete { get { return "delete"; } }
        public static string LabelPin { get { return "pin"; } }
        public static string LabelUnpin { get { return "unpin"; } }
        public static string LabelSearch { get { return "search"; } }
        public static string LabelAdd { get { return "add"; } }
        public static string LabelDismiss { get { return "dismiss"; } }
        public static string FRELearnMore { get { return "Learn more"; } }
        public static string MessageNewsNotification { get { return "Breaking news alerts arrive as notifications; change them any time in settings."; } }
    }
}
