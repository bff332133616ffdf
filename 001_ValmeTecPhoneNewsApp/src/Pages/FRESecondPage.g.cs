// Stands in for the XAML compiler's part of FRESecondPage.xaml: builds the elements that file declares.
namespace ValmeTec.Phone.NewsApp.Pages
{
    using System.Windows.Controls;

    public partial class FRESecondPage
    {
        internal Grid LayoutRoot;
        internal Button PreviousButton;
        internal Button DoneButton;

        private void InitializeComponent()
        {
            this.LayoutRoot = new Grid { Name = "LayoutRoot" };
            this.PreviousButton = new Button { Name = "PreviousButton" };
            this.DoneButton = new Button { Name = "DoneButton" };
            this.LayoutRoot.Children.Add(this.PreviousButton);
            this.LayoutRoot.Children.Add(this.DoneButton);
            this.Content = this.LayoutRoot;
        }
    }
}
