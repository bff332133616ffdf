/*
 * A topic search page. The constructor resolves a navigation service from
 * ApplicationRoot.Container and keeps it for later. When the data context is initialized, the page
 * reads the required "mode" query parameter. It builds a TopicSearch view model from services
 * resolved through ApplicationService.Container, wraps it in a PanelPage and binds that as the
 * DataContext. When this page starts a navigation that is not Back, it asks the stored navigation
 * service to remove a back entry.
 */
namespace ValmeTec.Phone.NewsApp
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;
    using System.Windows.Navigation;
    using System.Windows.Controls;
    using System.ComponentModel;
    using ValmeTec.Phone.Common.Resources;
    using ValmeTec.Phone.Common.Utils;
    using ValmeTec.Phone.Common.ViewModels;
    using ValmeTec.Phone.Pages.Utils;
    using ValmeTec.Phone.Controls;
    using ValmeTec.Phone.NewsApp.ViewModels;
    using System.Globalization;
    using Newtonsoft.Json;
    using ValmeTec.Phone.Common.Providers;
    using ValmeTec.Phone.Common;
    using ValmeTec.Phone.Pages.Views;
    using Newtonsoft.Json.Linq;
    /// <summary>
    /// The search page for toppics.
    /// </summary>
    public partial class TopicsSearch : CommonBasePage
    {
        /// <summary>
        /// The service for navigate.
        /// </summary>
        private ValmeTec.Phone.Common.INavigationService navigation;

        /// <summary>
        /// Initializes a new instance of the TopicsSearch class
        /// </summary>
        public TopicsSearch()
        {
            this.InitializeComponent();

            // Resolve the service
            this.navigation = ApplicationRoot.Container.Resolve<ValmeTec.Phone.Common.INavigationService>();
        }

        protected override void InitializeDataContext()
        {
            string modeValue;
            // If "mode" is absent, TryGetValue leaves modeValue null and Enum.TryParse returns
            // false, so a missing mode ends in the exception below.
            this.NavigationContext.QueryString.TryGetValue("mode", out modeValue);
            bool panoMode = false;
            SearchMode mode;

            // Enum.TryParse is case-sensitive here. For example, "mode=Panorama" sets panoMode to
            // true, any other parsable name leaves it false, and "panorama" throws.
            if (Enum.TryParse(modeValue, out mode))
            {
                panoMode = (mode == SearchMode.Panorama);
            }
            else
            {
                // The exception is thrown from inside data-context initialization, so a bad or
                // missing mode makes setup fail instead of falling back to a default.
                throw new ArgumentException("Pass in the right search mode");
            }

            // Its dependencies come from ApplicationService.Container, while the constructor
            // resolved its own navigation service from ApplicationRoot.Container.
            var model = new ValmeTec.Phone.NewsApp.ViewModels.TopicSearch(
                ApplicationService.Container.Resolve<IQuerySuggestionsProvider<string>>(),
                ApplicationService.Container.Resolve<ValmeTec.Phone.Common.INavigationService>(),
                panoMode);

            var panelPage = new PanelPage(model, true);

            this.DataContext = panelPage;
        }

          #region CommonBasePage Virtual Method

        public override string GetImpressionContext()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "/TopicSearch");
        }

        public override string GetImpressionType()
        {
            return "TopicSearch";
        }

        public override string GetContentViewContentId()
        {
            return string.Empty;
        }

        public override string GetContentViewType()
        {
            return "topic search";
        }
        #endregion
          /// <summary>
          /// The base handler runs first, and then the back-stack trimming happens.
          /// </summary>
          protected override void OnNavigatedFrom(NavigationEventArgs e)
          {
              base.OnNavigatedFrom(e);
              // IsNavigationInitiator is false when the app itself is being left, so only
              // navigations within the app qualify; Back is excluded because going back already
              // drops this page.
              if (e.IsNavigationInitiator && e.NavigationMode != System.Windows.Navigation.NavigationMode.Back)
              {                
                  this.navigation.RemoveBackEntry();               
              }
          }
    }
}
