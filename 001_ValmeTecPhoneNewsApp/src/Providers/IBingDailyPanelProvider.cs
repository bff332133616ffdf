using ValmeTec.Phone.Common.ViewModels;

namespace ValmeTec.Phone.NewsApp.Providers
{
    /// <summary>
    /// Contract for the provider of the home page's panels.
    /// </summary>
    public interface IBingDailyPanelProvider : ICompositePageMetadataProvider
    {
    }
}
