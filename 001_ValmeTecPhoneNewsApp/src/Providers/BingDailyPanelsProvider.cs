/*
 * Builds a composite page's panel list, adding hero, headlines, sources, topics and video panels
 * in that fixed order, each only when its feature flag is enabled. The provider for each panel
 * comes from the application container, mostly with a named NetworkInfo that selects the feed. The
 * CMS market override is read once and shared by the hero, headlines and video panels, while the
 * sources panel uses its own sources-feed override. Nothing is awaited, so the result is returned
 * as an already-completed task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ValmeTec.Phone.Common;
using ValmeTec.Phone.Common.Providers;
using ValmeTec.Phone.Common.Settings;
using ValmeTec.Phone.Common.Utils;
using ValmeTec.Phone.Common.ViewModels;
using ValmeTec.Phone.NewsApp.Resources;
using ValmeTec.Phone.NewsApp.ViewModels;
using Microsoft.Practices.Mobile;
using Microsoft.Practices.Mobile.ContainerModel;
using Platform;
using Platform.Utilities;

namespace ValmeTec.Phone.NewsApp.Providers
{
    internal sealed class BingDailyPanelsProvider : IBingDailyPanelProvider
    {
        public Task<CompositePageMetadata> GetMetadataAsync()
        {
            List<IPanelViewModel> panels = new List<IPanelViewModel>();

            Container container = ApplicationRoot.Container;
            // Read once so the hero, headlines and video panels all request the same market
            // override.
            string cmsOverrideMarket = GlobalizationUtils.GetCMSMarketOverride();

            //Hero Panel
            if (Globalization.IsFeatureEnabled("HeroPanel"))
            {
                // Hero panel
                NetworkInfo heroNetwork = container.ResolveNamed<NetworkInfo>("HeroFeed");
                var heroProvider = container.Resolve<IModelProvider<Common.Models.HeroModel>, NetworkInfo>(heroNetwork);
                panels.Add(PanelsViewModelFactory.CreateHeroPanel(heroProvider, cmsOverrideMarket));
            }

            // Headlines panel
            if (Globalization.IsFeatureEnabled("HeadlinesPanel"))
            {
                GroupedEntityListPanels headlinesPanel = GroupedEntityListPanels.Create(
                    ApplicationRoot.GetBingDailyEntityPanelsProvider(true, cmsOverrideMarket),
                    AppResources.TitleHeadlines, true, "RT_Home", true);

                panels.Add(headlinesPanel);
            }

            // Sources panel - not dependent on cluster settings
            if (Globalization.IsFeatureEnabled("SourcesPanel"))
            {
                // The sources feed has its own market override, separate from the CMS one used by
                // the other panels.
                string sourceMarket = GlobalizationUtils.GetSourcesFeedMarketOverride();
                NetworkInfo sourcesNetwork = container.ResolveNamed<NetworkInfo>("MarketSources");
                panels.Add(PanelsViewModelFactory.CreateSourceListPanel(
                    container.Resolve<IItemsProvider<Common.Models.SourceModel>, NetworkInfo, string>(sourcesNetwork, sourceMarket),
                    AppResources.TitleSources));
            }

            // Topics panel
            if (Globalization.IsFeatureEnabled("TopicsPanel"))
            {
                panels.Add(TopicsGroupedListPanels.Create(container.Resolve<ITopicsPanelProvider>(), true));
            }

            // Videos panel
            if (Globalization.IsFeatureEnabled("VideoPanel"))
            {
                NetworkInfo videosNetwork = container.ResolveNamed<NetworkInfo>("VideoFeed");
                var provider = container.Resolve<IItemsProvider<Common.Models.EntityModel>, NetworkInfo, string, string>(
                    videosNetwork, "videos", cmsOverrideMarket);

                var panel = PanelsViewModelFactory.CreateEntityListPanel(provider, AppResources.TitleVideos, "RT_Video", false);
                // Among these panels only the video panel has its ad location set here.
                panel.AdLocation = Common.AdContext.VideoHub;
                panels.Add(panel);
            }

            // If every feature flag is off the page gets an empty panel list; the title is always
            // left empty.
            return Task.FromResult(new CompositePageMetadata
            {
                Title = string.Empty,
                Panels = panels
            });
        }

    }
}
