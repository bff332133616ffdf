/*
 * Gives the app's localized strings as static properties. Each property passes its own key to Get,
 * which looks it up through one ResourceManager built over the AppResources resources embedded in
 * this assembly. The lookup uses Culture when that is set.
 */
namespace ValmeTec.Phone.NewsApp.Resources
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to the app's strings in AppResources.resx, looked up in the current UI
    /// culture.
    /// </summary>
    public class AppResources
    {
        private static ResourceManager resourceManager;

        public AppResources()
        {
        }

        public static ResourceManager ResourceManager
        {
            get
            {
                // The manager is made on the first string lookup and then reused by every property
                // after it.
                if (resourceManager == null)
                {
                    resourceManager = new ResourceManager("ValmeTec.Phone.NewsApp.Resources.AppResources", typeof(AppResources).Assembly);
                }

                return resourceManager;
            }
        }

        /// <summary>
        /// Null unless the app sets it; GetString with a null culture falls back to the current UI
        /// culture.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        public static string ResourceLanguage { get { return Get("ResourceLanguage"); } }

        public static string ResourceFlowDirection { get { return Get("ResourceFlowDirection"); } }

        public static string ApplicationTitle { get { return Get("ApplicationTitle"); } }

        public static string TitleTopics { get { return Get("TitleTopics"); } }

        public static string TitleHeadlines { get { return Get("TitleHeadlines"); } }

        public static string TitleBingDaily { get { return Get("TitleBingDaily"); } }

        public static string TitleSources { get { return Get("TitleSources"); } }

        public static string TitleVideos { get { return Get("TitleVideos"); } }

        public static string FREWelcomeText { get { return Get("FREWelcomeText"); } }

        public static string LabelNotificationService { get { return Get("LabelNotificationService"); } }

        public static string MessageErrorTopics { get { return Get("MessageErrorTopics"); } }

        /// <summary>
        /// Every string property comes through here; a key missing from the resources gives null
        /// rather than an exception.
        /// </summary>
        private static string Get(string name)
        {
            return ResourceManager.GetString(name, Culture);
        }
    }
}
