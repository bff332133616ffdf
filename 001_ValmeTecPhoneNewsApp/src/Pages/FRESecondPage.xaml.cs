/*
 * A first-run screen page. The constructor loads the XAML and sets the base page's home app bar
 * opt-out flag. InitializeDataContext runs the base setup and then binds a NewsFRESecondPage view
 * model. Four overrides return fixed analytics identifiers. The learn-more tap handler opens a
 * dismiss-only dialog with the news notification message.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using ValmeTec.Phone.Pages.Views;
using ValmeTec.Phone.NewsApp.ViewModels;
using ValmeTec.Phone.Common.ViewModels;
using ValmeTec.Phone.Common.Resources;

namespace ValmeTec.Phone.NewsApp.Pages
{
    /// <summary>
    /// First Run Experience Screen for News
    /// </summary>
    public partial class FRESecondPage : CommonBasePage
    {
        public FRESecondPage()
        {
            InitializeComponent();
            // This class never reads the opt-out flag again after setting it; CommonBasePage
            // decides what it does.
            this.homeAppBarButtonOptout = true;
        }

        #region CommonBasePage Virtual Method

        public override string GetImpressionContext()
        {
            // There are no format arguments, so the result is always the literal "/FRESecondPage".
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "/FRESecondPage");
        }

        public override string GetImpressionType()
        {
            return "FRESecondPage";
        }

        public override string GetContentViewContentId()
        {
            // Nothing identifies a specific content item here, so the id is an empty string.
            return string.Empty;
        }

        public override string GetContentViewType()
        {
            return "FRESecondPage";
        }

        #endregion

        #region Overriden methods

        /// <summary>
        /// Method to initialize the data context for the page
        /// Has to be called for pages inheriting from CommonBasePage
        /// Make sure to call base.InitializeDataContext
        /// </summary>
        protected override void InitializeDataContext()
        {
            base.InitializeDataContext();
            // This is assigned after base.InitializeDataContext, so it is the DataContext that
            // remains when the method returns.
            this.DataContext = new NewsFRESecondPage();
        }
        #endregion

        private void LearnMoreButton_Tap(object sender, GestureEventArgs e)
        {
            // Leaving the right button unset gives the dialog one dismiss button; the caption and
            // message are localized resources.
            CustomMessageBox messageBox = new CustomMessageBox()
            {
                Caption = CommonResources.FRELearnMore,
                Message = CommonResources.MessageNewsNotification,
                LeftButtonContent = CommonResources.LabelDismiss
            };

            // No Dismissed handler is hooked up, so the dialog's result is ignored.
            messageBox.Show();
        }
    }
}
