/*
 * Produces the saved topics as Topic objects, each set to multinews page mode and bound to the
 * given navigation service.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ValmeTec.Phone.Common;
using ValmeTec.Phone.Common.Settings;
using ValmeTec.Phone.Common.Utils;
using ValmeTec.Phone.NewsApp.Resources;
using ValmeTec.Phone.NewsApp.ViewModels;
using Microsoft.Practices.Mobile;

namespace ValmeTec.Phone.NewsApp.Providers
{
    public class TopicsPanelProvider : ITopicsPanelProvider
    {
        public async Task<List<Topic>> GetTopics(INavigationService navigation, NetworkOptions networkOptions)
        {
            IPersonalizationManager personalizationManager = ApplicationService.Container.Resolve<IPersonalizationManager>();
            // Waits for any pending server sync first, so the topics read from settings below
            // reflect it.
            await personalizationManager.WaitForAnyPendingServerSync();

            ISettingsManager settings = ApplicationRoot.Container.Resolve<ISettingsManager>();
            var topics = settings.GetEntityValue(EntityTypes.Topics);
            var topicStrings = Common.Settings.Settings.GetItemsFromCollection(topics);
            List<Topic> topicList = new List<Topic>();
            // Each stored entry becomes one Topic, keeping the stored order.
            foreach (string str in topicStrings)
            {
                topicList.Add(new Topic(str, navigation, Topic.TopicPageMode.multinews));
            }

            return await Task.FromResult(topicList);
        }
    }
}
