/*
 * Exposes one shared AppResources instance, created when the class is first used, through a static
 * read-only property.
 */
using System.Windows;
using System.Windows.Controls;
using ValmeTec.Phone.Common;
using ValmeTec.Phone.NewsApp.Resources;

namespace ValmeTec.Phone.NewsApp
{
    public class LocalizedStrings
    {
        private static AppResources _localizedResources = new AppResources();

        public static AppResources LocalizedResources { get { return _localizedResources; } }
    }
}
