// Stand-in for the phone's application model: the application and its lifetime events, the frame
// that navigates between pages (found by the x:Class of the app's embedded .xaml), pages, the
// panorama, the application bar's modes and the message box.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
            // The service is created by this constructor, where on the phone the app declares it
            // among its application lifetime objects.
            PhoneApplicationService.Current = new PhoneApplicationService();
            foreach (var name in new[] { "PhoneBackgroundBrush", "PhoneAccentBrush", "PhoneRadioCheckBoxPressedBrush", "PhoneRadioCheckBoxCheckBrush", "PhoneRadioCheckBoxBorderBrush", "PhoneTextBoxEditBackgroundBrush", "PhoneTextBoxEditBorderBrush", "PhoneTextBoxReadOnlyBrush" })
            {
                // Each of these theme brushes is plain black here, whereas on the phone they
                // follow the user's light or dark theme and accent colour.
                Resources[name] = new SolidColorBrush(Colors.Black);
            }
        }

        public static Application Current { get; private set; }

        /// <summary>The application's resources, the phone's theme brushes among them.</summary>
        public Dictionary<object, object> Resources { get; } = new Dictionary<object, object>();
    }
}

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back, Forward, Refresh, Reset }

    public abstract class UriMapperBase
    {
        public abstract Uri MapUri(Uri uri);
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri, NavigationMode navigationMode, bool isNavigationInitiator, object content)
        {
            Uri = uri;
            NavigationMode = navigationMode;
            IsNavigationInitiator = isNavigationInitiator;
            Content = content;
        }

        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
        public bool IsNavigationInitiator { get; private set; }
        public object Content { get; private set; }
    }

    public class NavigationContext
    {
        public NavigationContext(IDictionary<string, string> queryString)
        {
            QueryString = queryString;
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : UserControl
    {
        public NavigationContext NavigationContext { get; internal set; }

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }
    }

    /// <summary>
    /// The frame: maps each navigation through its UriMapper, creates the page class that the app's
    /// .xaml at that path names, keeps a back stack. A uri of the framework's own pages is only recorded.
    /// </summary>
    public class PhoneApplicationFrame : FrameworkElement
    {
        private readonly Stack<KeyValuePair<Uri, object>> backStack = new Stack<KeyValuePair<Uri, object>>();

        public UriMapperBase UriMapper { get; set; }

        public Uri CurrentSource { get; private set; }

        public object Content { get; private set; }

        public IEnumerable<Uri> BackStack { get { return backStack.Select(entry => entry.Key); } }

        public bool Navigate(Uri source)
        {
            // The whole navigation runs inside this call and always returns true, unlike the
            // phone's frame, which finishes navigating later.
            var mapped = UriMapper == null ? source : UriMapper.MapUri(source);
            var page = CreatePage(mapped);
            Show(mapped, page, NavigationMode.New);
            return true;
        }

        public void GoBack()
        {
            var entry = backStack.Pop();
            Show(entry.Key, entry.Value, NavigationMode.Back, false);
        }

        /// <summary>
        /// This returns nothing, unlike the phone's frame, which returns the removed journal entry.
        /// </summary>
        public void RemoveBackEntry()
        {
            backStack.Pop();
        }

        private void Show(Uri uri, object page, NavigationMode mode, bool keepCurrent = true)
        {
            var args = new NavigationEventArgs(uri, mode, true, page);
            if (keepCurrent && CurrentSource != null)
            {
                backStack.Push(new KeyValuePair<Uri, object>(CurrentSource, Content));
            }

            (Content as PhoneApplicationPage)?.OnNavigatedFrom(args);

            CurrentSource = uri;
            Content = page;
            var phonePage = page as PhoneApplicationPage;
            if (phonePage != null)
            {
                phonePage.NavigationContext = new NavigationContext(ParseQuery(uri.OriginalString));
                phonePage.OnNavigatedTo(args);
            }
        }

        private static object CreatePage(Uri uri)
        {
            var path = uri.OriginalString.Split('?')[0].TrimStart('/');
            var assembly = Application.Current.GetType().Assembly;
            var resource = assembly.GetManifestResourceNames().FirstOrDefault(name => string.Equals(name, path, StringComparison.OrdinalIgnoreCase));
            if (resource == null)
            {
                // A path with no matching .xaml gives a null page that is still shown, where the
                // phone fails the navigation.
                return null;
            }

            using (var reader = new StreamReader(assembly.GetManifestResourceStream(resource)))
            {
                var className = Regex.Match(reader.ReadToEnd(), "x:Class=\"([^\"]+)\"").Groups[1].Value;
                return Activator.CreateInstance(assembly.GetType(className, true));
            }
        }

        private static IDictionary<string, string> ParseQuery(string uri)
        {
            var query = new Dictionary<string, string>();
            var parts = uri.Split(new[] { '?' }, 2);
            if (parts.Length == 2)
            {
                foreach (var pair in parts[1].Split('&').Where(pair => pair.Length > 0))
                {
                    var keyValue = pair.Split(new[] { '=' }, 2);
                    query[keyValue[0]] = Uri.UnescapeDataString(keyValue.Length > 1 ? keyValue[1] : string.Empty);
                }
            }

            return query;
        }
    }

    public class Panorama : FrameworkElement
    {
        public int SelectedIndex { get; set; }
    }

    public class CustomMessageBox
    {
        public string Caption { get; set; }
        public string Message { get; set; }
        public object LeftButtonContent { get; set; }

        /// <summary>The box on screen, until dismissed.</summary>
        public static CustomMessageBox Shown { get; set; }

        public void Show()
        {
            // This only records the box: nothing appears and no Dismissed event is ever raised,
            // unlike the toolkit's box.
            Shown = this;
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum ApplicationBarMode { Default, Minimized }

    public class ApplicationBar
    {
        public ApplicationBarMode Mode { get; set; }
    }

    public class LaunchingEventArgs : EventArgs { }

    public class ActivatedEventArgs : EventArgs { }

    public class DeactivatedEventArgs : EventArgs { }

    public class ClosingEventArgs : EventArgs { }

    /// <summary>The application's lifetime events, raised by the phone.</summary>
    public class PhoneApplicationService
    {
        /// <summary>The lifetime events of the current application (each application declares its own).</summary>
        public static PhoneApplicationService Current { get; internal set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        public void RaiseLaunching() { Launching?.Invoke(this, new LaunchingEventArgs()); }

        public void RaiseActivated() { Activated?.Invoke(this, new ActivatedEventArgs()); }

        public void RaiseDeactivated() { Deactivated?.Invoke(this, new DeactivatedEventArgs()); }

        public void RaiseClosing() { Closing?.Invoke(this, new ClosingEventArgs()); }
    }

    public class IconicTileData : ShellTileData
    {
        public int? Count { get; set; }
        public Uri IconImage { get; set; }
        public Uri SmallIconImage { get; set; }
    }
}
