using ValmeTec.Phone.Common.Providers;

namespace ValmeTec.Phone.NewsApp.Providers
{
    using ValmeTec.Phone.Common.Pages;
    using ValmeTec.Phone.NewsApp.Resources;

    /// <summary>
    /// News FRE's Provider
    /// </summary>
    public sealed class NewsFREProvider : CommonFreProvider
    {
        /// <summary>
        /// Gets the Canvas Welcome Text
        /// </summary>
        public override string WelcomeText
        {
            // Comes from localized resources, so the text follows the app's language.
            get { return AppResources.FREWelcomeText; }
        }

        /// <summary>
        /// Gets a value indicating whether has more settings or not.
        /// </summary>
        public override bool HasMoreSettings
        {
            // This is always true for the news app, so the first-run flow offers more settings.
            get { return true; }
        }
    }
}
