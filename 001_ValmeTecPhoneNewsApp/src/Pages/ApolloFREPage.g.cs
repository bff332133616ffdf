// Stands in for the XAML compiler's part of ApolloFREPage.xaml: builds the elements that file declares.
namespace ValmeTec.Phone.NewsApp.Pages
{
    using System.Windows.Controls;

    public partial class ApolloFREPage
    {
        internal Grid LayoutRoot;
        internal Button LearnMoreButton;

        private void InitializeComponent()
        {
            this.LayoutRoot = new Grid { Name = "LayoutRoot" };
            this.LearnMoreButton = new Button { Name = "LearnMoreButton" };
            this.LearnMoreButton.Tap += this.LearnMoreButton_Tap;
            this.LayoutRoot.Children.Add(this.LearnMoreButton);
            this.Content = this.LayoutRoot;
        }
    }
}
