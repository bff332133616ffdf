// Stands in for the XAML compiler's part of MainPage.xaml: builds the elements that file declares.
namespace ValmeTec.Phone.NewsApp
{
    using System.Windows.Controls;
    using ValmeTec.Phone.Controls;

    public partial class MainPage
    {
        internal Grid LayoutRoot;
        internal VirtualizedPanorama NewsPanorama;

        private void InitializeComponent()
        {
            this.LayoutRoot = new Grid { Name = "LayoutRoot" };
            this.NewsPanorama = new VirtualizedPanorama { Name = "NewsPanorama" };
            this.NewsPanorama.SelectionChanged += this.NewsPanorama_SelectionChanged;
            this.LayoutRoot.Children.Add(this.NewsPanorama);
            this.Content = this.LayoutRoot;
        }
    }
}
