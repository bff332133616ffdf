/*
 * Drives the followed-topics features through pages opened on the stubbed phone: the topics panel
 * on the main page, the topic search page in add and search modes, the first-run pages, and the
 * topic composite page. Followed topics are kept in settings as one '|'-joined entity value, which
 * tests seed before opening a page and read back after each command. UI work runs through
 * PhoneDevice.OnUiThread, commands run through Tap, and loads are awaited by polling the panel
 * state. GivenTopics and SlowSuggestions are hand-made providers that let a test choose which
 * topics come back and when suggestion lookups finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Stubs;
using ValmeTec.Phone.Common;
using ValmeTec.Phone.Common.Providers;
using ValmeTec.Phone.Common.Resources;
using ValmeTec.Phone.Common.Utils;
using ValmeTec.Phone.Common.ViewModels;
using ValmeTec.Phone.NewsApp;
using ValmeTec.Phone.NewsApp.Providers;
using ValmeTec.Phone.NewsApp.Resources;
using ValmeTec.Phone.NewsApp.ViewModels;
using Xunit;

namespace NewsApp.Tests.App
{
    public class TopicsTests
    {
        /// <summary>
        /// Resets the phone, stores the topics string (null means no followed topics), and returns
        /// the fourth main-page panel once it has left Loading.
        /// </summary>
        private static TopicsGroupedListPanels OpenTopicsPanel(string topics)
        {
            TestSupport.FreshPhone();
            TestSupport.Settings.SetEntityValue(EntityTypes.Topics, null, topics, null);
            var panel = (TopicsGroupedListPanels)PhoneDevice.Panels(TestSupport.OpenPage("/MainPage.xaml"))[3];
            Assert.True(PhoneDevice.WaitFor(() => panel.State != PanelState.Loading));
            return panel;
        }

        private static string[] Titles(TopicsGroupedListPanels panel)
        {
            return panel.EntityGroups.Select(group => group.Title).ToArray();
        }

        private static void Tap(System.Windows.Input.ICommand command)
        {
            // Commands run on the UI thread, as bound commands would.
            PhoneDevice.OnUiThread(() => command.Execute(null));
        }

        private static PhoneApplicationFrame Frame
        {
            // The running app's frame, used to read where navigation went.
            get { return ((AppBase)System.Windows.Application.Current).RootFrame; }
        }

        private static TopicSearch SearchPage
        {
            // Only valid after navigating to the topic search page, because it casts the first
            // panel of the frame's content.
            get { return (TopicSearch)PhoneDevice.Panels(Frame.Content)[0]; }
        }

        [Fact]
        public void TopicsPanelShowsAGroupPerTopicAndExpandsTheFirstOnes()
        {
            var panel = OpenTopicsPanel("Storm|Mars|Football|Elections");

            // Groups follow the stored order.
            Assert.Equal(new[] { "Storm", "Mars", "Football", "Elections" }, Titles(panel));
            // Item counts fall with position: 4, 2, 2, then 0 for the fourth topic, while a single
            // topic gets 8.
            Assert.Equal(new[] { 4, 2, 2, 0 }, panel.EntityGroups.Select(group => group.Items.Count));

            panel = OpenTopicsPanel("Storm");
            Assert.Equal(8, panel.EntityGroups.Single().Items.Count);

            // With no stored topics the panel ends Empty rather than Normal.
            Assert.Equal(PanelState.Empty, OpenTopicsPanel(null).State);

            // A provider that gives no list: at first the panel is empty, later it keeps the topics it had.
            var provider = new GivenTopics();
            var own = TopicsGroupedListPanels.Create(provider);
            PhoneDevice.OnUiThread(own.PanelLoad);
            Assert.True(PhoneDevice.WaitFor(() => own.State == PanelState.Empty));
            provider.Topics = new List<Topic> { new Topic("Storm", null), new Topic("Mars", null) };
            Tap(own.PanelRefreshCommand);
            Assert.True(PhoneDevice.WaitFor(() => own.State == PanelState.Normal));
            // A null list on refresh keeps the earlier groups, still 4 and 2 items for Storm and
            // Mars.
            provider.Topics = null;
            Tap(own.PanelRefreshCommand);
            Assert.True(PhoneDevice.WaitFor(() => own.State != PanelState.Loading));
            Assert.Equal(new[] { 4, 2 }, own.EntityGroups.Select(group => group.Items.Count));
        }

        private class GivenTopics : ITopicsPanelProvider
        {
            public List<Topic> Topics { get; set; }

            public Task<List<Topic>> GetTopics(INavigationService navigation, NetworkOptions networkOptions)
            {
                // Returns whatever list is set, null included.
                return Task.FromResult(Topics);
            }
        }

        /// <summary>Suggestions that come when the test gives them.</summary>
        private class SlowSuggestions : IQuerySuggestionsProvider<string>
        {
            public Dictionary<string, TaskCompletionSource<List<string>>> Lookups { get; } = new Dictionary<string, TaskCompletionSource<List<string>>>();

            public Task<List<string>> GetSuggestions(string query, NetworkOptions networkOptions)
            {
                // One pending source per query; asking the same query again replaces it.
                Lookups[query] = new TaskCompletionSource<List<string>>();
                return Lookups[query].Task;
            }
        }

        [Fact]
        public void ATopicWhoseStoriesFailShowsOneRowThatRefreshesThePanel()
        {
            // The feed server comes from an environment variable; it is restored in finally so
            // later tests reach the configured server again.
            var server = Environment.GetEnvironmentVariable("NEWS_FEED_SERVER");
            TestSupport.FreshPhone();
            TestSupport.Settings.SetEntityValue(EntityTypes.Topics, null, "Mars", null);
            var panel = (TopicsGroupedListPanels)PhoneDevice.Panels(TestSupport.OpenPage("/MainPage.xaml"))[3];
            // An unreachable URL makes the refresh fail for the topic's stories.
            Environment.SetEnvironmentVariable("NEWS_FEED_SERVER", TestSupport.UnreachableUrl(string.Empty));
            try
            {
                Tap(panel.PanelRefreshCommand);
                Assert.True(PhoneDevice.WaitFor(() => panel.State == PanelState.Normal && panel.EntityGroups.Count == 1));
            }
            finally
            {
                Environment.SetEnvironmentVariable("NEWS_FEED_SERVER", server);
            }

            // A failed topic becomes one invalid group whose only row carries the error text.
            var row = panel.EntityGroups.Single().Items.Single();
            Assert.Equal(AppResources.MessageErrorTopics, row.Headline);
            Assert.False(panel.EntityGroups.Single().Valid);

            // The error row's Navigate command refreshes the panel; with the server restored, the
            // group reloads with 2 items.
            Tap(row.Navigate);
            Assert.True(PhoneDevice.WaitFor(() => panel.State == PanelState.Normal && panel.EntityGroups.Count == 1 && panel.EntityGroups[0].Items.Count == 2));
        }

        [Fact]
        public void ReorderModeEnablesPinUnpinAndDeleteForTheSelectedGroupAndStoresTheOrderShown()
        {
            var panel = OpenTopicsPanel("Storm|Mars|Football");
            // Entering reorder mode leaves the reorder and pin commands disabled until a group is
            // selected.
            Tap(panel.ToggleReorderMode);
            Assert.True(panel.IsReorderEnabled);
            Assert.False(panel.ReorderAppBarCommand.CanExecuteValue);
            Assert.False(panel.PinAppBarCommand.CanExecuteValue);

            panel.SelectedItem = panel.EntityGroups[0];
            // Selecting an unpinned group enables pin and delete but not unpin.
            Assert.Equal((true, false, true), (panel.PinAppBarCommand.CanExecuteValue, panel.UnpinAppBarCommand.CanExecuteValue, panel.DeleteAppBarCommand.CanExecuteValue));
            Tap(panel.PinAppBarCommand);
            // Pinning adds a tile whose navigation URI carries query=Storm; pin and unpin then
            // swap their enabled states.
            Assert.Contains(ShellTile.ActiveTiles, tile => tile.NavigationUri.OriginalString.Contains("query=Storm"));
            Assert.Equal((false, true), (panel.PinAppBarCommand.CanExecuteValue, panel.UnpinAppBarCommand.CanExecuteValue));
            Tap(panel.UnpinAppBarCommand);
            Assert.DoesNotContain(ShellTile.ActiveTiles, tile => tile.NavigationUri.OriginalString.Contains("query=Storm"));
            Assert.True(panel.PinAppBarCommand.CanExecuteValue);

            // Delete removes the selected group and rewrites the stored order straight away.
            Tap(panel.DeleteAppBarCommand);
            Assert.Equal("Mars|Football", TestSupport.Settings.GetEntityValue(EntityTypes.Topics));

            // Leaving reorder mode saves the order shown, after which the panel reloads in that
            // order.
            PhoneDevice.OnUiThread(() => panel.EntityGroups.Move(0, 1));
            Tap(panel.ToggleReorderMode);
            Assert.Equal("Football|Mars", TestSupport.Settings.GetEntityValue(EntityTypes.Topics));
            Assert.True(PhoneDevice.WaitFor(() => panel.State == PanelState.Normal && Titles(panel).SequenceEqual(new[] { "Football", "Mars" })));

            // Deactivation while in reorder mode also leaves it and saves the order: moving
            // Football back behind Mars stores Mars|Football.
            Tap(panel.ToggleReorderMode);
            PhoneDevice.OnUiThread(() => panel.EntityGroups.Move(0, 1));
            PhoneDevice.OnUiThread(() => PhoneApplicationService.Current.RaiseDeactivated());
            Assert.False(panel.IsReorderEnabled);
            Assert.Equal("Mars|Football", TestSupport.Settings.GetEntityValue(EntityTypes.Topics));
        }

        [Fact]
        public void AddOpensTheSearchInAddModeAndTheEnteredTopicIsFollowedOpenedAndShownOnReturn()
        {
            var panel = OpenTopicsPanel("Mars");

            // Add opens the search page in add mode; entering a topic follows it, appends it to
            // the stored topics, opens its news page, and drops the search page from the back
            // stack so that back returns to the main page.
            Tap(panel.AddAppBarCommand);
            Assert.Equal("/Pages/TopicsSearch.xaml?mode=add", Frame.CurrentSource.OriginalString);
            PhoneDevice.OnUiThread(() => SearchPage.TapEnterKey.Execute("Storm"));

            Assert.Equal(string.Format(UrlUtils.NewsPageUrl, "Storm", "Storm", "typed", "Topic", "", "", "", ""), Frame.CurrentSource.OriginalString);
            Assert.Equal("Mars|Storm", TestSupport.Settings.GetEntityValue(EntityTypes.Topics));
            Assert.DoesNotContain(Frame.BackStack, uri => uri.OriginalString.StartsWith("/Pages/TopicsSearch.xaml"));

            PhoneDevice.OnUiThread(() => Frame.GoBack());
            Assert.IsType<MainPage>(Frame.Content);
            // On return the panel reloads with the new topic last.
            Assert.True(PhoneDevice.WaitFor(() => panel.State == PanelState.Normal && Titles(panel).SequenceEqual(new[] { "Mars", "Storm" })));

            Tap(panel.SearchAppBarCommand);
            Assert.Equal("/Pages/TopicsSearch.xaml?mode=search", Frame.CurrentSource.OriginalString);
        }

        [Fact]
        public void SearchSuggestsAtMostFiveTopicsAndEnterOpensATopicWithoutFollowingIt()
        {
            TestSupport.FreshPhone();
            TestSupport.OpenPage("/Pages/TopicsSearch.xaml?mode=search");
            var search = SearchPage;

            search.PopulateSearchBox.Execute("ma");
            Assert.True(PhoneDevice.WaitFor(() => search.IsSearchResultsSet));
            // Suggestions are capped at five names.
            Assert.Equal(new[] { "Mars", "Mars rover", "Markets", "Marathon", "Madrid" }, search.Suggestions.Select(topic => topic.Name));
            var suggestions = search.Suggestions;
            search.PopulateSearchBox.Execute(string.Empty);
            // An empty query keeps the previous suggestion list instance.
            Assert.Same(suggestions, search.Suggestions);
            // A query with no matches sets the empty-results flag and clears the list.
            search.PopulateSearchBox.Execute("zz");
            Assert.True(PhoneDevice.WaitFor(() => search.IsEmptySearchResultsSet));
            Assert.Empty(search.Suggestions);

            // The lookup of "ma" ends after that of "mar", typed next.
            var slow = new SlowSuggestions();
            var typing = new TopicSearch(slow, null, false);
            typing.PopulateSearchBox.Execute("ma");
            typing.PopulateSearchBox.Execute("mar");
            slow.Lookups["mar"].SetResult(new List<string> { "Mars" });
            slow.Lookups["ma"].SetResult(new List<string> { "Madrid" });
            // Only the latest query's result is shown, even though the earlier lookup completes
            // last.
            Assert.Equal("Mars", typing.Suggestions.Single().Name);

            // Input of whitespace only does not navigate.
            PhoneDevice.OnUiThread(() => search.TapEnterKey.Execute("  "));
            Assert.Equal("/Pages/TopicsSearch.xaml?mode=search", Frame.CurrentSource.OriginalString);
            // In search mode, choosing a suggestion opens the topic without following it, so the
            // stored topics stay null.
            PhoneDevice.OnUiThread(() => search.SelectSuggestion.Execute(suggestions[0]));
            Assert.Equal(string.Format(UrlUtils.NewsPageUrl, "Mars", "Mars", "typed", "Topic", "", "", "", ""), Frame.CurrentSource.OriginalString);
            Assert.Null(TestSupport.Settings.GetEntityValue(EntityTypes.Topics));

            // The search page requires mode add or search; no mode, or browse, fails navigation
            // with an ArgumentException inside an InvalidOperationException.
            foreach (var mode in new[] { string.Empty, "?mode=browse" })
            {
                var failure = Assert.Throws<InvalidOperationException>(() => PhoneDevice.Navigate((AppBase)System.Windows.Application.Current, "/Pages/TopicsSearch.xaml" + mode));
                Assert.IsType<ArgumentException>(failure.InnerException);
            }
        }

        [Fact]
        public void FirstRunPagesStoreTheAlertsChoiceEndTheFirstRunAndExplainAlerts()
        {
            TestSupport.FreshPhone();
            var apollo = (System.Windows.FrameworkElement)TestSupport.OpenPage("/Pages/ApolloFREPage.xaml");
            Assert.IsType<NewsFRESecondPage>(apollo.DataContext);
            // The first-run page's only button shows a learn-more message box about news
            // notifications.
            PhoneDevice.OnUiThread(() => ((Grid)((UserControl)apollo).Content).Children.OfType<Button>().Single().PerformTap());
            Assert.Equal((CommonResources.FRELearnMore, CommonResources.MessageNewsNotification), (CustomMessageBox.Shown.Caption, CustomMessageBox.Shown.Message));

            // Both check box states are tried; each Done press stores the choice as the
            // breaking-news toast setting, sets the notification manager to match, ends this first
            // run, and returns to the main page.
            foreach (var alertsOn in new[] { true, false })
            {
                var page = (UserControl)PhoneDevice.Navigate((AppBase)System.Windows.Application.Current, "/Pages/FRESecondPage.xaml");
                Assert.IsType<NewsFRESecondPage>(page.DataContext);
                var elements = ((Grid)page.Content).Children;
                PhoneDevice.OnUiThread(() => elements.OfType<CheckBox>().Single().IsChecked = alertsOn);
                PhoneDevice.OnUiThread(() => elements.OfType<Button>().Single(button => button.Name == "DoneButton").PerformTap());

                Assert.True(PhoneDevice.WaitFor(() => TestSupport.Settings.GetValueOrDefault<object>(Permission.BreakingNewsToast, null) as bool? == alertsOn
                    && Platform.Notifications.NotificationManager.Instance.ToastsEnabled == alertsOn));
                Assert.False(TestSupport.Settings.IsFRE(FRESecondPage.FreName));
                Assert.IsType<MainPage>(Frame.Content);
                // Removes the stored choice so the next pass cannot succeed on a leftover value.
                TestSupport.Settings.Remove(Permission.BreakingNewsToast);
            }
        }

        [Fact]
        public void TopicPagesHaveAPanelPerFollowedTopicInStoredOrder()
        {
            TestSupport.FreshPhone();
            var provider = ApplicationRoot.Container.ResolveNamed<ICompositePageMetadataProvider>("BDITopic");
            // With no followed topics the page has no panels.
            Assert.Empty(provider.GetMetadataAsync().Result.Panels);

            TestSupport.Settings.SetEntityValue(EntityTypes.Topics, null, "Storm|Mars", null);
            // Each followed topic yields one entity list panel titled with the topic, in stored
            // order.
            var page = provider.GetMetadataAsync().Result;

            Assert.Equal(AppResources.TitleTopics, page.Title);
            Assert.Equal(new[] { "Storm", "Mars" }, page.Panels.Select(panel => panel.Title));
            Assert.All(page.Panels, panel => Assert.IsType<EntityListPanel>(panel));
        }
    }
}
