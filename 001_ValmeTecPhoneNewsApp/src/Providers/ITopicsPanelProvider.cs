using ValmeTec.Phone.Common;
using ValmeTec.Phone.NewsApp.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;
using ValmeTec.Phone.Common.Utils;

namespace ValmeTec.Phone.NewsApp.Providers
{
    /// <summary>
    /// Contract for the source of the topic list shown in the topics panel.
    /// </summary>
    public interface ITopicsPanelProvider
    {
        /// <summary>
        /// Gets the topics list.
        /// </summary>
        /// <returns>List of topics.</returns>
        Task<List<Topic>> GetTopics(INavigationService navigation, NetworkOptions networkOptions);
    }
}
