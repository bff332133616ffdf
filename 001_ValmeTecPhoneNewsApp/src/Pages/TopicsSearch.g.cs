// Stands in for the XAML compiler's part of TopicsSearch.xaml: builds the elements that file declares.
namespace ValmeTec.Phone.NewsApp
{
    using System.Windows.Controls;
    using ValmeTec.Phone.Controls;

    public partial class TopicsSearch
    {
        internal Grid LayoutRoot;
        internal SearchControl SearchControl;

        private void InitializeComponent()
        {
            this.LayoutRoot = new Grid { Name = "LayoutRoot" };
            this.SearchControl = new SearchControl { Name = "SearchControl" };
            this.LayoutRoot.Children.Add(this.SearchControl);
            this.Content = this.LayoutRoot;
        }
    }
}
