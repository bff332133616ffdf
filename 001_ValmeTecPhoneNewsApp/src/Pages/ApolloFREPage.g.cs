// Stands in for the XAML compiler's part of ApolloFREPage.xaml: builds the elements that file declares.
namespace ValmeTec.Phone.NewsApp.Pages
{
    using System.Windows.Controls;

    public partial class ApolloFREPage
    {
        internal Grid LayoutRoot;

        private void InitializeComponent()
        {
            this.LayoutRoot = new Grid { Name = "LayoutRoot" };
            this.Content = this.LayoutRoot;
        }
    }
}
