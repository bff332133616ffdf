// Stand-in for the phone's part in starting the app: it starts the news-server stand-in, creates the
// app, raises Launching, navigates the frame to the launch uri, raises the page's Loaded as the phone's
// layout would, and prints what the page shows, the tiles and the scheduled tasks. --agent then runs
// the background agent through the scheduler.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Stubs;
using Stubs.FeedServer;
using ValmeTec.Phone.Common;
using ValmeTec.Phone.Common.ViewModels;
using ValmeTec.Phone.Controls;
using ValmeTec.Phone.Pages.Views;

namespace PhoneHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            var server = FeedServer.Start(FeedServer.ConfiguredPort);
            Environment.SetEnvironmentVariable("NEWS_FEED_SERVER", server.BaseUrl);

            var launchUri = args.FirstOrDefault(arg => arg != "--agent")
                ?? "/" + (string)XDocument.Load("WMAppManifest.xml").Descendants("DefaultTask").First().Attribute("NavigationPage");
            var app = PhoneDevice.Launch<ValmeTec.Phone.NewsApp.App>();
            var page = PhoneDevice.Navigate(app, launchUri) as CommonBasePage;
            PhoneDevice.WaitFor(() => ShellTile.ActiveTiles.First().Data != null);

            Console.WriteLine("Page: {0} ({1}){2}", page == null ? "a framework page" : page.GetType().Name, app.RootFrame.CurrentSource, page?.DataContext == null ? string.Empty : ", model " + page.DataContext.GetType().Name);
            foreach (var query in page == null ? Enumerable.Empty<string>() : page.NavigationContext.QueryString.Select(pair => pair.Key + "=" + pair.Value))
            {
                Console.WriteLine("  query " + query);
            }

            foreach (var panel in PhoneDevice.Panels(page))
            {
                PrintPanel(panel);
            }

            var appBar = page?.AppBarSelector?.Selected;
            if (appBar != null)
            {
                Console.WriteLine("App bar: {0} ({1})", appBar.Name, appBar.Mode);
                foreach (var button in appBar.Items)
                {
                    Console.WriteLine("  {0}: {1}", button.Text, button.Command == null ? "no command" : button.Command.CanExecute(null) ? "enabled" : "disabled");
                }
            }

            PrintTilesAndTasks();
            if (args.Contains("--agent"))
            {
                Console.WriteLine("Running the background agent...");
                // On the phone, LaunchForTest returns at once and the agent runs later in its own
                // process. Here the host waits on LastLaunch, which is no member of the phone's
                // service, so the tiles print after the run.
                ScheduledActionService.LaunchForTest("NewsBackgroundAgent", TimeSpan.FromSeconds(1));
                ScheduledActionService.LastLaunch.Wait();
                PrintTilesAndTasks();
            }

            server.Dispose();
        }

        private static void PrintPanel(PanelBase panel)
        {
            Console.WriteLine("Panel {0} \"{1}\": {2}", panel.GetType().Name, panel.Title, panel.State);
            var items = panel.GetType().GetProperty("Items")?.GetValue(panel) as IEnumerable
                ?? panel.GetType().GetProperty("Panels")?.GetValue(panel) as IEnumerable
                ?? panel.GetType().GetProperty("EntityGroups")?.GetValue(panel) as IEnumerable
                ?? panel.GetType().GetProperty("Suggestions")?.GetValue(panel) as IEnumerable
                ?? new object[0];
            foreach (var item in items)
            {
                var type = item.GetType();
                var text = type.GetProperty("Headline") ?? type.GetProperty("Title") ?? type.GetProperty("FeedName") ?? type.GetProperty("Name");
                Console.WriteLine("  - " + text?.GetValue(item));
            }

            var hero = panel as HeroPanel;
            if (hero?.Model != null)
            {
                Console.WriteLine("  - " + hero.Model.Headline);
            }
        }

        private static void PrintTilesAndTasks()
        {
            Console.WriteLine("Tiles:");
            foreach (var tile in ShellTile.ActiveTiles)
            {
                Console.WriteLine("  " + tile);
            }

            var agent = ScheduledActionService.Find("NewsBackgroundAgent");
            Console.WriteLine("Scheduled: " + (agent == null ? "none" : agent.Name + " (" + agent.GetType().Name + ": " + agent.Description + ")"));
        }
    }
}
