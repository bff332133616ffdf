// Stand-in for the phone's own part in running an app: its UI thread, launching the app, and the
// navigation and layout that bring a page on screen. The phone host and the tests start the app through it.
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using Microsoft.Phone.Shell;
using ValmeTec.Phone.Common;
using ValmeTec.Phone.Common.ViewModels;

namespace Stubs
{
    public static class PhoneDevice
    {
        public static void OnUiThread(Action action)
        {
            Exception failure = null;
            var done = new ManualResetEventSlim();
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    failure = e;
                }

                done.Set();
            });
            done.Wait();
            if (failure != null)
            {
                throw new InvalidOperationException("The UI thread failed", failure);
            }
        }

        /// <summary>Waits up to 15 seconds for the condition; tells whether it came.</summary>
        public static bool WaitFor(Func<bool> condition)
        {
            for (int tries = 0; tries < 150; tries++)
            {
                if (condition())
                {
                    return true;
                }

                Thread.Sleep(100);
            }

            return condition();
        }

        /// <summary>Creates the app and raises Launching.</summary>
        public static T Launch<T>() where T : AppBase, new()
        {
            T app = null;
            OnUiThread(() =>
            {
                app = new T();
                PhoneApplicationService.Current.RaiseLaunching();
            });
            return app;
        }

        /// <summary>Navigates the app's frame, raises the page's Loaded as the layout would, and waits for its panels.</summary>
        public static object Navigate(AppBase app, string uri)
        {
            OnUiThread(() =>
            {
                app.RootFrame.Navigate(new Uri(uri, UriKind.Relative));
                (app.RootFrame.Content as FrameworkElement)?.RaiseLoaded();
            });
            WaitFor(() => Panels(app.RootFrame.Content).All(panel => panel.State != PanelState.Loading));
            return app.RootFrame.Content;
        }

        /// <summary>The panels the page's model shows.</summary>
        public static PanelBase[] Panels(object page)
        {
            return PanelBase.PanelsOf((page as FrameworkElement)?.DataContext);
        }
    }
}
