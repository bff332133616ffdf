using ValmeTec.Phone.Common.ViewModels;

namespace ValmeTec.Phone.NewsApp.Providers
{
    /// <summary>
    /// Contract for the provider of the page with a panel per followed topic.
    /// </summary>
    public interface INewsTopicPanelsProvider : ICompositePageMetadataProvider
    {
    }
}
