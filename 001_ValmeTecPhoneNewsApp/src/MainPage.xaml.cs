/*
 * Drives the app's main panorama page: it builds a composite page of panels as the data context,
 * then keeps an application bar in step with whichever panel is showing. Panel load, panorama load
 * and selection change all lead into SelectApplicationBar, which picks a bar name from the type of
 * the panel's view model. AddApplicationBar then creates that bar once and rebinds its buttons to
 * the view model. The first panel's load also ends launch timing, and the selected index sets
 * whether the hero panel bleeds. Personalization is reloaded on resume and on refresh, and a
 * conflict-resolution event refreshes most panels when categories, sources or topics change.
 */
using ValmeTec.Phone.Common;
using ValmeTec.Phone.Common.Providers;
using ValmeTec.Phone.Common.ViewModels;
using ValmeTec.Phone.Controls;
using ValmeTec.Phone.NewsApp.Personalization;
using ValmeTec.Phone.NewsApp.Providers;
using ValmeTec.Phone.NewsApp.Resources;
using ValmeTec.Phone.NewsApp.ViewModels;
using ValmeTec.Phone.Pages.Views;
using Microsoft.Phone.Shell;
using Platform.Diagnostics;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace ValmeTec.Phone.NewsApp
{
    public partial class MainPage : CommonBasePage
    {
        /// <summary>
        /// Each name serves both as a bar's Name and as the key that SelectedApplicationBar
        /// switches on. The last three must match the case labels in AddApplicationBar. The main
        /// name matches none of those cases, so it is never rebuilt there.
        /// </summary>
        private const string MainAppBarName = "MainPageAppBar";
        private const string HeadlinesPanelAppBarName = "HeadlinesPanelAppBar";
        private const string SourcesPanelAppBarName = "SourcesPanelAppBar";
        private const string TopicsPanelAppBarName = "TopicsPanelAppBar";
        /// <summary>
        /// Created once by LoadApplicationBar and added to LayoutRoot. The three panel bars below
        /// start null, are created the first time they are needed, and are then kept for the page's
        /// lifetime.
        /// </summary>
        private ApplicationBarWrapperSelector AppBarWrapperSelector;
        private ApplicationBarWrapper TopicsPanelAppBar;
        private ApplicationBarWrapper SourcesPanelAppBar;
        private ApplicationBarWrapper HeadlinesPanelAppBar;
        /// <summary>
        /// Set together with AppBarWrapperSelector so that a second InitializeDataContext call does
        /// not add another selector to LayoutRoot.
        /// </summary>
        private bool applicationBarLoaded;
        /// <summary>
        /// Holds whichever HeroPanel last reported itself loaded. It stays null until then, and
        /// while it is null ChangeHeroBleed does nothing.
        /// </summary>
        private HeroPanel hero;

        /// <summary>
        /// Falls back to 0 when the data context is not a PanelCompositePage, so before
        /// InitializeDataContext runs the first panel counts as selected.
        /// </summary>
        private int PanoSelectedIndex { get { return (this.DataContext as PanelCompositePage) != null ? (this.DataContext as PanelCompositePage).SelectedPanelIndex : 0; } }

        [System.Security.SecurityCritical()]
        public MainPage()
        {
            this.InitializeComponent();
            this.homeAppBarButtonOptout = true;            
            // The handler is attached once per page instance. It stays attached across navigations
            // away from the page, until the page is left by going back, which ends it.
            NewsPersonalizedConflictResolver.ResolveComplete += ResolveCompleteHandler;
        }

        public override void OnResume()
        {
            // The base resume runs first. The personalization reload is then started and not
            // waited for, so the page carries on while preferences load.
            base.OnResume();

            var personalization = ApplicationService.Container.Resolve<IPersonalizationManager>();
            personalization.LoadAsync();
        }

        /// <summary>
        /// Returns null until LoadApplicationBar has run from InitializeDataContext.
        /// </summary>
        public override ApplicationBarWrapperSelector AppBarSelector
        {
            get
            {
                return AppBarWrapperSelector;
            }
        }

        protected override void InitializeDataContext()
        {
            base.InitializeDataContext();
            this.accountMenuItemOptin = true;
            // The composite page is built from the resolved panel provider with a localized title,
            // and its SelectedPanelIndex feeds PanoSelectedIndex.
            this.DataContext = new PanelCompositePage(ApplicationService.Container.Resolve<IBingDailyPanelProvider>(), AppResources.TitleBingDaily, true);

            // Must run before the next line. The selector is only created here, so without this
            // call the cast would give null and the DataContext assignment would throw. The
            // selector's DataContext is the page itself.
            LoadApplicationBar();
            (AppBarWrapperSelector as FrameworkElement).DataContext = this;
        }

        private void LoadApplicationBar()
        {
            // Both guards point the same way. Once the selector exists nothing is re-added, so the
            // main bar and the selector appear in LayoutRoot only once.
            if (!applicationBarLoaded && AppBarWrapperSelector == null)
            {
                // Starts on the main bar until SelectApplicationBar picks a panel-specific one.
                AppBarWrapperSelector = new ApplicationBarWrapperSelector { SelectedApplicationBar = MainAppBarName };

                var mainAppBar = new ApplicationBarWrapper
                {
                    Name = MainAppBarName,
                    Mode = Microsoft.Phone.Shell.ApplicationBarMode.Minimized
                };
                // Every bar forwards its Loaded event to AppBar_OnLoaded below, which passes it on
                // to the base page.
                mainAppBar.Loaded += new RoutedEventHandler(AppBar_OnLoaded);
                mainAppBar.Opacity = 0.9999;

                this.AppBarWrapperSelector.Items.Add(mainAppBar);

                this.LayoutRoot.Children.Add(AppBarWrapperSelector);

                applicationBarLoaded = true;
            }
        }

        /// <summary>
        /// Creates the named panel bar the first time it is asked for and rebinds it to viewModel
        /// on every call. Buttons bind their Command to properties such as ReorderAppBarCommand by
        /// path only, so they resolve against whatever view model is the bar's DataContext.
        /// Swapping that DataContext retargets every button without rebuilding it. MainAppBarName,
        /// or any other name, matches no case and leaves everything unchanged. For example, moving
        /// from one sources panel to another reuses SourcesPanelAppBar and only changes its
        /// DataContext.
        /// </summary>
        private void AddApplicationBar(string applicationBarName, object viewModel)
        {
            switch (applicationBarName)
            {
                // The headlines bar has five buttons: reorder, edit, delete, pin and unpin, with
                // no search.
                case HeadlinesPanelAppBarName:
                    if (HeadlinesPanelAppBar == null)
                    {
                        HeadlinesPanelAppBar = new ApplicationBarWrapper() { Name = HeadlinesPanelAppBarName, Opacity = 0.9999, Mode = Microsoft.Phone.Shell.ApplicationBarMode.Default };
                        HeadlinesPanelAppBar.Loaded += new RoutedEventHandler(AppBar_OnLoaded);
                        var reorderButton = new ApplicationBarWrapperIconButton
                        {
                            IconUri = new Uri("/Assets/AppBar/appbar.editreorder.png", UriKind.RelativeOrAbsolute),
                            HideWhenDisabled = true,
                            Text = ValmeTec.Phone.Common.Resources.CommonResources.LabelReorder,
                            InstrumentationText = "Reorder"

                        };
                        // The binding has no Source, so it reads ReorderAppBarCommand from the
                        // bar's DataContext set below. A view model without that property leaves
                        // the button with no command.
                        reorderButton.SetBinding(ApplicationBarWrapperItem.CommandProperty, new System.Windows.Data.Binding { Path = new PropertyPath("ReorderAppBarCommand") });
                        HeadlinesPanelAppBar.Items.Add(reorderButton);
                        var editButton = new ApplicationBarWrapperIconButton
                        {
                            IconUri = new Uri("/Assets/AppBar/appbar.edit.png", UriKind.RelativeOrAbsolute),
                            HideWhenDisabled = true,
                            Text = ValmeTec.Phone.Common.Resources.CommonResources.LabelEdit,
                            InstrumentationText = "Edit"
                        };
                        // The edit button binds to AddAppBarCommand, the same command the topics
                        // bar's add button uses.
                        editButton.SetBinding(ApplicationBarWrapperItem.CommandProperty, new System.Windows.Data.Binding { Path = new PropertyPath("AddAppBarCommand") });
                        HeadlinesPanelAppBar.Items.Add(editButton);

                        var deleteButton = new ApplicationBarWrapperIconButton
                        {
                            IconUri = new Uri("/Assets/AppBar/appbar.delete.png", UriKind.RelativeOrAbsolute),
                            HideWhenDisabled = true,
                            Text = ValmeTec.Phone.Common.Resources.CommonResources.LabelDelete,
                            InstrumentationText = "Delete"
                        };
                        deleteButton.SetBinding(ApplicationBarWrapperItem.CommandProperty, new System.Windows.Data.Binding { Path = new PropertyPath("DeleteAppBarCommand") });
                        HeadlinesPanelAppBar.Items.Add(deleteButton);

                        var pinButton = new ApplicationBarWrapperIconButton
                        {
                            IconUri = new Uri("/Assets/AppBar/appbar.pintostart.png", UriKind.RelativeOrAbsolute),
                            HideWhenDisabled = true,
                            Text = ValmeTec.Phone.Common.Resources.CommonResources.LabelPin,
                            InstrumentationText = "Pin"
                        };
                        pinButton.SetBinding(ApplicationBarWrapperItem.CommandProperty, new System.Windows.Data.Binding { Path = new PropertyPath("PinAppBarCommand") });
                        HeadlinesPanelAppBar.Items.Add(pinButton);

                        var unpinButton = new ApplicationBarWrapperIconButton
                        {
                            IconUri = new Uri("/Assets/AppBar/appbar.unpinfromstart.png", UriKind.RelativeOrAbsolute),
                            HideWhenDisabled = true,
                            Text = ValmeTec.Phone.Common.Resources.CommonResources.LabelUnpin,
                            InstrumentationText = "Unpin"
                        };
                        unpinButton.SetBinding(ApplicationBarWrapperItem.CommandProperty, new System.Windows.Data.Binding { Path = new PropertyPath("UnpinAppBarCommand") });
                        HeadlinesPanelAppBar.Items.Add(unpinButton);

                        // Adding the bar to the selector makes it selectable by its Name.
                        AppBarWrapperSelector.Items.Add(HeadlinesPanelAppBar);
                    }
                    // Only the headlines bar has its underlying bar's mode reset to Default on
                    // every call, including calls that reuse an existing bar.
                    HeadlinesPanelAppBar.ApplicationBar.Mode = Microsoft.Phone.Shell.ApplicationBarMode.Default;

                    (HeadlinesPanelAppBar as FrameworkElement).DataContext = viewModel;

                    break;

                // The sources bar has six buttons, adding search between edit and delete.
                case SourcesPanelAppBarName:
                    if (SourcesPanelAppBar == null)
                    {
                        SourcesPanelAppBar = new ApplicationBarWrapper() { Name = SourcesPanelAppBarName, Opacity = 0.9999, Mode = Microsoft.Phone.Shell.ApplicationBarMode.Default };
                        SourcesPanelAppBar.Loaded += new RoutedEventHandler(AppBar_OnLoaded);

                        var reorderButton = new ApplicationBarWrapperIconButton
                        {
                            IconUri = new Uri("/Assets/AppBar/appbar.editreorder.png", UriKind.RelativeOrAbsolute),
                            HideWhenDisabled = true,
                            Text = ValmeTec.Phone.Common.Resources.CommonResources.LabelReorder,
                            InstrumentationText = "Reorder"
                        };
                        reorderButton.SetBinding(ApplicationBarWrapperItem.CommandProperty, new System.Windows.Data.Binding { Path = new PropertyPath("ReorderAppBarCommand") });
                        SourcesPanelAppBar.Items.Add(reorderButton);

                        var editButton = new ApplicationBarWrapperIconButton
                        {
                            IconUri = new Uri("/Assets/AppBar/appbar.edit.png", UriKind.RelativeOrAbsolute),
                            HideWhenDisabled = true,
                            Text = ValmeTec.Phone.Common.Resources.CommonResources.LabelEdit,
                            InstrumentationText = "Edit"
                        };
                        // Like the headlines edit button, this one binds to AddAppBarCommand.
                        editButton.SetBinding(ApplicationBarWrapperItem.CommandProperty, new System.Windows.Data.Binding { Path = new PropertyPath("AddAppBarCommand") });
                        SourcesPanelAppBar.Items.Add(editButton);

                        var searchButton = new ApplicationBarWrapperIconButton
                        {
                            IconUri = new Uri("/Assets/AppBar/appbar.search.png", UriKind.RelativeOrAbsolute),
                            HideWhenDisabled = true,
                            Text = ValmeTec.Phone.Common.Resources.CommonResources.LabelSearch,
                            InstrumentationText = "Search"
                        };
                        searchButton.SetBinding(ApplicationBarWrapperItem.CommandProperty, new System.Windows.Data.Binding { Path = new PropertyPath("SearchAppBarCommand") });
                        SourcesPanelAppBar.Items.Add(searchButton);

                        var deleteButton = new ApplicationBarWrapperIconButton
                        {
                            IconUri = new Uri("/Assets/AppBar/appbar.delete.png", UriKind.RelativeOrAbsolute),
                            HideWhenDisabled = true,
                            Text = ValmeTec.Phone.Common.Resources.CommonResources.LabelDelete,
                            InstrumentationText = "Delete"
                        };
                        deleteButton.SetBinding(ApplicationBarWrapperItem.CommandProperty, new System.Windows.Data.Binding { Path = new PropertyPath("DeleteAppBarCommand") });
                        SourcesPanelAppBar.Items.Add(deleteButton);

                        var pinButton = new ApplicationBarWrapperIconButton
                        {
                            IconUri = new Uri("/Assets/AppBar/appbar.pintostart.png", UriKind.RelativeOrAbsolute),
                            HideWhenDisabled = true,
                            Text = ValmeTec.Phone.Common.Resources.CommonResources.LabelPin,
                            InstrumentationText = "Pin"
                        };
                        pinButton.SetBinding(ApplicationBarWrapperItem.CommandProperty, new System.Windows.Data.Binding { Path = new PropertyPath("PinAppBarCommand") });
                        SourcesPanelAppBar.Items.Add(pinButton);

                        var unpinButton = new ApplicationBarWrapperIconButton
                        {
                            IconUri = new Uri("/Assets/AppBar/appbar.unpinfromstart.png", UriKind.RelativeOrAbsolute),
                            HideWhenDisabled = true,
                            Text = ValmeTec.Phone.Common.Resources.CommonResources.LabelUnpin,
                            InstrumentationText = "Unpin"
                        };
                        unpinButton.SetBinding(ApplicationBarWrapperItem.CommandProperty, new System.Windows.Data.Binding { Path = new PropertyPath("UnpinAppBarCommand") });
                        SourcesPanelAppBar.Items.Add(unpinButton);

                        AppBarWrapperSelector.Items.Add(SourcesPanelAppBar);
                    }

                    (SourcesPanelAppBar as FrameworkElement).DataContext = viewModel;

                    break;

                // The topics bar has the same six positions as sources, but its second button is
                // an add button with the add icon and label.
                case TopicsPanelAppBarName:
                    if (TopicsPanelAppBar == null)
                    {
                        TopicsPanelAppBar = new ApplicationBarWrapper() { Name = TopicsPanelAppBarName, Opacity = 0.9999, Mode = Microsoft.Phone.Shell.ApplicationBarMode.Default };
                        TopicsPanelAppBar.Loaded += new RoutedEventHandler(AppBar_OnLoaded);
                        
                        var reorderButton = new ApplicationBarWrapperIconButton
                        {
                            IconUri = new Uri("/Assets/AppBar/appbar.editreorder.png", UriKind.RelativeOrAbsolute),
                            HideWhenDisabled = true,
                            Text = ValmeTec.Phone.Common.Resources.CommonResources.LabelReorder,
                            InstrumentationText = "Reorder"
                        };
                        reorderButton.SetBinding(ApplicationBarWrapperItem.CommandProperty, new System.Windows.Data.Binding { Path = new PropertyPath("ReorderAppBarCommand") });
                        TopicsPanelAppBar.Items.Add(reorderButton);

                        var addButton = new ApplicationBarWrapperIconButton
                        {
                            IconUri = new Uri("/Assets/AppBar/appbar.add.png", UriKind.RelativeOrAbsolute),
                            HideWhenDisabled = true,
                            Text = ValmeTec.Phone.Common.Resources.CommonResources.LabelAdd,
                            InstrumentationText = "Add"
                        };
                        addButton.SetBinding(ApplicationBarWrapperItem.CommandProperty, new System.Windows.Data.Binding { Path = new PropertyPath("AddAppBarCommand") });
                        TopicsPanelAppBar.Items.Add(addButton);

                        var searchButton = new ApplicationBarWrapperIconButton
                        {
                            IconUri = new Uri("/Assets/AppBar/appbar.search.png", UriKind.RelativeOrAbsolute),
                            HideWhenDisabled = true,
                            Text = ValmeTec.Phone.Common.Resources.CommonResources.LabelSearch,
                            InstrumentationText = "Search"
                        };
                        searchButton.SetBinding(ApplicationBarWrapperItem.CommandProperty, new System.Windows.Data.Binding { Path = new PropertyPath("SearchAppBarCommand") });
                        TopicsPanelAppBar.Items.Add(searchButton);

                        var deleteButton = new ApplicationBarWrapperIconButton
                        {
                            IconUri = new Uri("/Assets/AppBar/appbar.delete.png", UriKind.RelativeOrAbsolute),
                            HideWhenDisabled = true,
                            Text = ValmeTec.Phone.Common.Resources.CommonResources.LabelDelete,
                            InstrumentationText = "Delete"
                        };
                        deleteButton.SetBinding(ApplicationBarWrapperItem.CommandProperty, new System.Windows.Data.Binding { Path = new PropertyPath("DeleteAppBarCommand") });
                        TopicsPanelAppBar.Items.Add(deleteButton);

                        var pinButton = new ApplicationBarWrapperIconButton
                        {
                            IconUri = new Uri("/Assets/AppBar/appbar.pintostart.png", UriKind.RelativeOrAbsolute),
                            HideWhenDisabled = true,
                            Text = ValmeTec.Phone.Common.Resources.CommonResources.LabelPin,
                            InstrumentationText = "Pin"
                        };
                        pinButton.SetBinding(ApplicationBarWrapperItem.CommandProperty, new System.Windows.Data.Binding { Path = new PropertyPath("PinAppBarCommand") });
                        TopicsPanelAppBar.Items.Add(pinButton);

                        var unpinButton = new ApplicationBarWrapperIconButton
                        {
                            IconUri = new Uri("/Assets/AppBar/appbar.unpinfromstart.png", UriKind.RelativeOrAbsolute),
                            HideWhenDisabled = true,
                            Text = ValmeTec.Phone.Common.Resources.CommonResources.LabelUnpin,
                            InstrumentationText = "Unpin"
                        };
                        unpinButton.SetBinding(ApplicationBarWrapperItem.CommandProperty, new System.Windows.Data.Binding { Path = new PropertyPath("UnpinAppBarCommand") });
                        TopicsPanelAppBar.Items.Add(unpinButton);

                        AppBarWrapperSelector.Items.Add(TopicsPanelAppBar);
                    }

                    (TopicsPanelAppBar as FrameworkElement).DataContext = viewModel;

                    break;
            }
        }

        /// <summary>
        /// Raised by the panorama for each panel as it loads, with that panel's index. Index 0
        /// closes launch timing: if that panel is still Loading, logging waits for its first state
        /// change, and in any other state it is logged at once. The loaded panel is remembered if
        /// it is the hero. If it is the selected panel, its bar is chosen now, since a view model
        /// that is not yet available would only yield the main bar.
        /// </summary>
        private void NewsPanoramaPanelLoaded(object sender, int index)
        {
            if (index == 0)
            {
                //handle launch instrumentation
                PanelBase panel = sender as PanelBase;
                if (panel != null)
                {
                    switch (panel.State)
                    {
                        case PanelState.Loading:
                            panel.StateChanged += new PanelBase.StateChangedHandler(PanelStateChanged);
                            break;

                        default:
                            // Calling the handler directly logs the launch the same way the
                            // deferred path does.
                            this.PanelStateChanged(sender, new EventArgs());
                            break;
                    }
                }
            }

            HeroPanel heroPanel = sender as HeroPanel;
            if (heroPanel != null)
            {
                this.hero = heroPanel;
            }

            // A panel loading off-screen does not change the bar; only the selected panel does.
            if (index == this.PanoSelectedIndex)
            {
                SelectApplicationBar(this.PanoSelectedIndex);
            }
        }

        /// <summary>
        /// Unsubscribes before logging, so launch performance and the stop event are written once
        /// per subscription. Removing a newly constructed delegate works because delegates for the
        /// same method and target compare equal.
        /// </summary>
        private void PanelStateChanged(object sender, EventArgs e)
        {
            PanelBase panel = sender as PanelBase;
            if (panel != null)
            {
                panel.StateChanged -= new PanelBase.StateChangedHandler(this.PanelStateChanged);
                // The first-run flag and start time come from the running application, which must
                // be an AppBase; otherwise the cast gives null and this line throws.
                ApplicationService.InstrumentationService.LogAppLaunchPerf((Application.Current as AppBase).IsFRE, (Application.Current as AppBase).AppStartTime);
                EtwLogger.WriteStopEvent("App Launch");
            }
        }

        /// <summary>
        /// Picks the bar for the current index once the panorama itself has loaded.
        /// SelectApplicationBar does nothing if the panorama has no item at that index yet.
        /// </summary>
        private void NewsPanoramaLoaded(object sender, RoutedEventArgs e)
        {
            SelectApplicationBar(this.PanoSelectedIndex);
        }


        /// <summary>
        /// The impression and content-view overrides return fixed values for this page. This format
        /// string has no placeholders, so it yields the literal path.
        /// </summary>
        public override string GetImpressionContext()
        {
            return string.Format(CultureInfo.InvariantCulture, "/Bing Daily");
        }

        public override string GetImpressionType()
        {
            return "BingDaily";
        }

        /// <summary>
        /// No content id applies to this page, so an empty string is returned.
        /// </summary>
        public override string GetContentViewContentId()
        {
            return string.Empty;
        }

        public override string GetContentViewType()
        {
            return "bing daily";
        }


        #region Event Handlers

        /// <summary>
        /// Panorama handlers are attached on each arrival and removed on each departure in
        /// OnNavigatedFrom, so returning to the page never leaves two subscriptions.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            this.NewsPanorama.Loaded += new RoutedEventHandler(NewsPanoramaLoaded);
            NewsPanorama.PanelLoaded += new EventHandler<int>(this.NewsPanoramaPanelLoaded);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            this.NewsPanorama.Loaded -= new RoutedEventHandler(NewsPanoramaLoaded);
            NewsPanorama.PanelLoaded -= new EventHandler<int>(this.NewsPanoramaPanelLoaded);
            // The resolver event is static, so while it is attached it keeps a reference to this
            // page. Detaching it on back navigation lets the page go once it is popped.
            if (e.NavigationMode == NavigationMode.Back)
            {
                NewsPersonalizedConflictResolver.ResolveComplete -= ResolveCompleteHandler;
            }
        }

        /// <summary>
        /// Refreshes only the panel now selected, and only if its virtualized view model is a
        /// PanelBase. The personalization reload starts first but is not awaited, so the panel
        /// refresh may run before it finishes.
        /// </summary>
        public override void RefreshMenuItem_Click()
        {
            object VirtualizedItemViewModel = NewsPanorama.GetVirtualItemViewModel(this.PanoSelectedIndex);
            if (VirtualizedItemViewModel != null && VirtualizedItemViewModel is PanelBase)
            {
                var personalization = ApplicationService.Container.Resolve<IPersonalizationManager>();
                personalization.LoadAsync();
                (VirtualizedItemViewModel as PanelBase).PanelRefresh();
            }
        }

        /// <summary>
        /// The sender is cast straight to Panorama, so this handler must only be wired to the
        /// panorama control. The bar, hero bleed and reorder state are all updated for the new
        /// index.
        /// </summary>
        private void NewsPanorama_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = ((Microsoft.Phone.Controls.Panorama)sender).SelectedIndex;
            SelectApplicationBar(index);
            ChangeHeroBleed(index);

            // Only the first removed item is taken out of reorder mode; with a single selection,
            // that is the panel just left.
            if (e.RemovedItems.Count > 0)
            {
                ExitReorderMode(e.RemovedItems[0]);
            }
        }

        /// <summary>
        /// Turns reorder off for the panel being left, so it is not still in reorder mode on
        /// return. Nothing happens if the removed item is not a FrameworkElement or its DataContext
        /// is not reorderable.
        /// </summary>
        private void ExitReorderMode(object removedPanel)
        {
            FrameworkElement panelElement = removedPanel as FrameworkElement;
            if (panelElement != null)
            {
                IReorderablePanel reorderablePanel = panelElement.DataContext as IReorderablePanel;
                if (reorderablePanel != null)
                {
                    reorderablePanel.IsReorderEnabled = false;
                }
            }
        }

        /// <summary>
        /// Panels 0 and 1 let the hero bleed: index 1 sets IsBleeding true, while index 2 sets it
        /// false. Before a hero panel has loaded the call has no effect, and nothing reapplies the
        /// state until the next selection change.
        /// </summary>
        private void ChangeHeroBleed(int index)
        {
            if (this.hero != null)
            {
                if ((index == 0) || (index == 1))
                {
                    this.hero.IsBleeding = true;
                }
                else
                {
                    this.hero.IsBleeding = false;
                }
            }
        }

        /// <summary>
        /// Acts only when the resolution reports a change in categories, sources or topics; a null
        /// argument or no changes does nothing. The work is queued on the page's Dispatcher so the
        /// panels are read and refreshed on the UI thread. It uses whatever panels the composite
        /// page holds when the queued action runs.
        /// </summary>
        private void ResolveCompleteHandler(object sender, NewsPersonalizedConflictResolutionEventArgs e)
        {
            if (e != null)
            {
                if (e.CategoriesChanged || e.SourcesChanged || e.TopicsChanged)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        PanelCompositePage bingDailyCompositePage = this.DataContext as PanelCompositePage;
                        if (bingDailyCompositePage != null)
                        {
                            foreach (object panel in bingDailyCompositePage.Panels)
                            {
                                PanelBase panelBase = panel as PanelBase;
                                if (panelBase != null)
                                {
                                    // Entity list and hero panels are skipped, and every other
                                    // PanelBase reloads.
                                    if (!(panel is EntityListPanel) && !(panel is HeroPanel))
                                    {
                                        panelBase.PanelRefresh();
                                    }
                                }
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// The default is the main bar, replaced only when the view model at panelIndex is one of
        /// three panel types. An index at or past the item count changes nothing; for example,
        /// index 3 with three items keeps the current bar. A null view model, or any other type,
        /// selects the main bar, and AddApplicationBar ignores that name.
        /// </summary>
        private void SelectApplicationBar(int panelIndex)
        {
            string applicationBarName = MainAppBarName;
            if (this.NewsPanorama.Items.Count > panelIndex)
            {
                object VirtualizedItemViewModel = this.NewsPanorama.GetVirtualItemViewModel(panelIndex);

                if (VirtualizedItemViewModel != null)
                {
                    if (VirtualizedItemViewModel is TopicsGroupedListPanels)
                    {
                        applicationBarName = TopicsPanelAppBarName;
                    }
                    else if (VirtualizedItemViewModel is SourceListPanel)
                    {
                        applicationBarName = SourcesPanelAppBarName;
                    }
                    else if (VirtualizedItemViewModel is GroupedEntityListPanels)
                    {
                        applicationBarName = HeadlinesPanelAppBarName;
                    }
                }

                // A bar must exist in the selector before it can be selected by name, so it is
                // built or rebound first.
                AddApplicationBar(applicationBarName, VirtualizedItemViewModel);
                this.AppBarWrapperSelector.SelectedApplicationBar = applicationBarName;
            }
        }

        /// <summary>
        /// Declared with new so the handler references in this class bind to this method, which
        /// only forwards to the base implementation.
        /// </summary>
        new private void AppBar_OnLoaded(object sender, RoutedEventArgs e)
        {
            base.AppBar_OnLoaded(sender, e);
        }

        #endregion
    }
}
