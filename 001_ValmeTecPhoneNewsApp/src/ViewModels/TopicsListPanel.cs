/*
 * Topics list panel over an entity-model provider. It is created collapsed and marks itself
 * expanded when LoadItems fetches its items.
 */
using ValmeTec.Phone.Common;
using ValmeTec.Phone.Common.ViewModels;
using ValmeTec.Phone.NewsApp.ViewModels;
using System.Threading.Tasks;
using ValmeTec.Phone.Common.Models;
using ValmeTec.Phone.Common.Providers;
using ValmeTec.Phone.Common.Utils;

namespace ValmeTec.Phone.NewsApp.ViewModels
{
    public class TopicsListPanel : EntityListPanel
    {
        public TopicsListPanel(IItemsProvider<EntityModel> provider, string title, bool prefetch = false)
            : base(provider, title, prefetch: prefetch, newsType: NewsType.Topic)
        {
            IsExpanded = false;
        }

        public bool IsExpanded { get; set; }

        /// <summary>
        /// IsExpanded becomes true before the fetch starts, so it stays true even if GetItems fails
        /// or is still running.
        /// </summary>
        public async Task LoadItems()
        {
            IsExpanded = true;
            await GetItems(NetworkOptions.None);
        }
    }
}
