// Stands in for the XAML compiler's part of FRESecondPage.xaml: builds the elements that file declares.
namespace ValmeTec.Phone.NewsApp.Pages
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    public partial class FRESecondPage
    {
        internal Grid LayoutRoot;
        internal CheckBox BreakingNewsAlertsCheckBox;
        internal Button LearnMoreButton;
        internal Button PreviousButton;
        internal Button DoneButton;

        private void InitializeComponent()
        {
            this.LayoutRoot = new Grid { Name = "LayoutRoot" };
            this.BreakingNewsAlertsCheckBox = new CheckBox { Name = "BreakingNewsAlertsCheckBox" };
            this.BreakingNewsAlertsCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding { Path = new PropertyPath("IsBreakingNewsAlertsOn"), Mode = BindingMode.TwoWay });
            this.LearnMoreButton = new Button { Name = "LearnMoreButton" };
            this.LearnMoreButton.Tap += this.LearnMoreButton_Tap;
            this.PreviousButton = new Button { Name = "PreviousButton" };
            this.PreviousButton.SetBinding(Button.CommandProperty, new Binding { Path = new PropertyPath("PreviousCommand") });
            this.DoneButton = new Button { Name = "DoneButton" };
            this.DoneButton.SetBinding(Button.CommandProperty, new Binding { Path = new PropertyPath("DoneCommand") });
            this.LayoutRoot.Children.Add(this.BreakingNewsAlertsCheckBox);
            this.LayoutRoot.Children.Add(this.LearnMoreButton);
            this.LayoutRoot.Children.Add(this.PreviousButton);
            this.LayoutRoot.Children.Add(this.DoneButton);
            this.Content = this.LayoutRoot;
        }
    }
}
