/*
 * These tests exercise the home page on a fresh phone: which panels the panorama shows, which app
 * bar follows the selected panel, how a market setting removes a panel, and how refreshing and
 * resuming reload the topics panel. OpenHomePage opens /MainPage.xaml through TestSupport and
 * takes the one VirtualizedPanorama from the page's root Grid. Swipe selects a panel through
 * PhoneDevice.OnUiThread, so the selection runs on the dispatcher's thread as a swipe on the phone
 * would.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Stubs;
using ValmeTec.Phone.Common;
using ValmeTec.Phone.Common.Utils;
using ValmeTec.Phone.Common.ViewModels;
using ValmeTec.Phone.Controls;
using ValmeTec.Phone.NewsApp;
using ValmeTec.Phone.NewsApp.Providers;
using ValmeTec.Phone.NewsApp.ViewModels;
using Xunit;

namespace NewsApp.Tests.App
{
    public class HomePageTests
    {
        private static MainPage OpenHomePage(out VirtualizedPanorama panorama)
        {
            TestSupport.FreshPhone();
            var page = (MainPage)TestSupport.OpenPage("/MainPage.xaml");
            // Single throws unless the root Grid holds exactly one VirtualizedPanorama.
            panorama = ((Grid)page.Content).Children.OfType<VirtualizedPanorama>().Single();
            return page;
        }

        private static void Swipe(VirtualizedPanorama panorama, int index)
        {
            PhoneDevice.OnUiThread(() => panorama.Select(index));
        }

        [Fact]
        public void HomePageShowsTheMarketsPanelsAndTheAppBarOfTheSelectedPanel()
        {
            VirtualizedPanorama panorama;
            var page = OpenHomePage(out panorama);

            var panels = PhoneDevice.Panels(page);
            Assert.Equal(new[] { typeof(HeroPanel), typeof(GroupedEntityListPanels), typeof(SourceListPanel), typeof(TopicsGroupedListPanels), typeof(EntityListPanel) }, panels.Select(panel => panel.GetType()));
            Assert.Equal(new[] { "World", "Technology", "Business", "Sports" }, ((GroupedEntityListPanels)panels[1]).Panels.Select(panel => panel.Title));
            Assert.Equal("MainPageAppBar", page.AppBarSelector.Selected.Name);

            var topics = (TopicsGroupedListPanels)panels[3];
            Swipe(panorama, 3);
            Assert.Equal("TopicsPanelAppBar", page.AppBarSelector.Selected.Name);
            Assert.Equal(new ICommand[] { topics.ReorderAppBarCommand, topics.AddAppBarCommand, topics.SearchAppBarCommand, topics.DeleteAppBarCommand, topics.PinAppBarCommand, topics.UnpinAppBarCommand }, page.AppBarSelector.Selected.Items.Select(button => button.Command));
            Assert.False(((HeroPanel)panels[0]).IsBleeding);

            // Reorder mode is turned on while the topics panel is selected, and leaving that panel
            // is expected to turn it off.
            topics.IsReorderEnabled = true;
            Swipe(panorama, 1);
            Assert.False(topics.IsReorderEnabled);
            Assert.True(((HeroPanel)panels[0]).IsBleeding);
            Assert.Equal("HeadlinesPanelAppBar", page.AppBarSelector.Selected.Name);
            Assert.Same(((GroupedEntityListPanels)panels[1]).ReorderAppBarCommand, page.AppBarSelector.Selected.Items[0].Command);

            Swipe(panorama, 2);
            Assert.Equal("SourcesPanelAppBar", page.AppBarSelector.Selected.Name);
        }

        [Fact]
        public void AMarketWithAFeatureOffLacksThatPanel()
        {
            // PHONE_REGION sets the market the provider reads. In en-gb the final EntityListPanel
            // that en-us shows is missing. The finally block puts en-us back, so later tests see
            // the market they expect.
            Environment.SetEnvironmentVariable("PHONE_REGION", "en-gb");
            try
            {
                var metadata = ApplicationRoot.Container.Resolve<IBingDailyPanelProvider>().GetMetadataAsync().Result;

                Assert.Equal(new[] { typeof(HeroPanel), typeof(GroupedEntityListPanels), typeof(SourceListPanel), typeof(TopicsGroupedListPanels) }, metadata.Panels.Select(panel => panel.GetType()));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PHONE_REGION", "en-us");
            }
        }

        [Fact]
        public void RefreshReloadsTheSelectedPanelAndASyncThatChangesTopicsRefreshesIt()
        {
            VirtualizedPanorama panorama;
            var page = OpenHomePage(out panorama);
            var topics = (TopicsGroupedListPanels)PhoneDevice.Panels(page)[3];
            Swipe(panorama, 3);
            Assert.Equal(PanelState.Empty, topics.State);

            // With one topic stored, the panel stays Empty until the refresh reloads it.
            TestSupport.Settings.SetEntityValue(EntityTypes.Topics, null, "Mars", null);
            page.RefreshMenuItem_Click();
            Assert.True(PhoneDevice.WaitFor(() => topics.State == PanelState.Normal && topics.EntityGroups.Count == 1));

            // This writes a cloud document with two topics straight into isolated storage, and
            // OnResume is expected to sync it. The wait also requires that no panel is still
            // loading, so the page has settled before the test ends.
            File.WriteAllText(IsolatedStorageFile.FullPath(PersonalizationManager.CloudDocument), "{\"TopicList\":[{\"Identifier\":\"Mars\"},{\"Identifier\":\"Football\"}]}");
            page.OnResume();

            Assert.True(PhoneDevice.WaitFor(() => topics.State == PanelState.Normal && topics.EntityGroups.Select(group => group.Title).SequenceEqual(new[] { "Mars", "Football" })
                && PhoneDevice.Panels(page).All(panel => panel.State != PanelState.Loading)));
        }
    }
}
