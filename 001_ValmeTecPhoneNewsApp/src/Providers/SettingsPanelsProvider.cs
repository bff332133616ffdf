/*
 * Returns four panels built by the base class in a fixed order (options, permissions, about,
 * account), with an empty title, as an already-completed task; the list order is the order the
 * panels appear in the page metadata.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ValmeTec.Phone.Common.Providers;
using ValmeTec.Phone.Common.ViewModels;

namespace ValmeTec.Phone.NewsApp.Providers
{
    internal sealed class SettingsPanelsProvider : CommonSettingsPanelsProvider
    {
        public override Task<CompositePageMetadata> GetMetadataAsync()
        {
            var panels = new List<IPanelViewModel>();

            panels.Add(this.GetOptionsPanel());
            panels.Add(this.GetPermissionsPanel());
            panels.Add(this.GetAboutPanel());
            panels.Add(this.GetAccountPanel());

            return Task.FromResult(new CompositePageMetadata
            {
                Title = string.Empty,
                Panels = panels
            });
        }
    }
}
