// Stands in for the XAML compiler's part of App.xaml: builds what that file declares.
namespace ValmeTec.Phone.NewsApp
{
    public partial class App
    {
        private void InitializeComponent()
        {
            this.Resources["LocalizedStrings"] = new LocalizedStrings();
        }
    }
}
