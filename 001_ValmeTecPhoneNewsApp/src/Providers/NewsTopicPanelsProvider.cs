/*
 * Builds a composite page with one entity-list panel per topic, in the order the topics provider
 * returns them. Topics are fetched with NetworkOptions.None. Each panel's items provider is
 * resolved by name, with the topic name as its argument, and the page title is the one given to
 * the constructor.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ValmeTec.Phone.Common;
using ValmeTec.Phone.Common.Providers;
using ValmeTec.Phone.Common.Utils;
using ValmeTec.Phone.Common.ViewModels;
using ValmeTec.Phone.Common.Models;
using Microsoft.Practices.Mobile;
using Microsoft.Practices.Mobile.ContainerModel;
using ValmeTec.Phone.NewsApp.ViewModels;

namespace ValmeTec.Phone.NewsApp.Providers
{
	public sealed class NewsTopicPanelsProvider: INewsTopicPanelsProvider
    {
        /// <summary>
        /// Resolved from the container when the object is created, so the container must be set up
        /// before construction.
        /// </summary>
        private INavigationService navigation = ApplicationService.Container.Resolve<INavigationService>();
        private ITopicsPanelProvider topicsProvider;
        private string title;

        public NewsTopicPanelsProvider(ITopicsPanelProvider topicsProvider, string title)
        {
            this.topicsProvider = topicsProvider;
            this.title = title;
        }

        public async Task<CompositePageMetadata> GetMetadataAsync()
        {
            List<IPanelViewModel> panels = new List<IPanelViewModel>();

            Container container = ApplicationService.Container;
            List<Topic> topics = await topicsProvider.GetTopics(this.navigation, NetworkOptions.None);

            foreach (Topic topic in topics)
            {
                var provider = container.ResolveNamed<IItemsProvider<EntityModel>, string>(
                  "BDITopic", topic.Name);
                // The topic name doubles as the panel title.
                panels.Add(PanelsViewModelFactory.CreateEntityListPanel(provider, topic.Name, null, true));
            }

            return new CompositePageMetadata
            {
                Title = this.title,
                Panels = panels
            };
        }
    }
}
