// Stand-in for the maker's application framework: the shared container with the framework's own
// registrations, the app base class, navigation, the roaming-settings cloud (a document file in the
// store) and the protocol-activation uri mapper.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Amp.PersonalDataPlatform.DataClient.News;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Practices.Mobile.ContainerModel;
using Newtonsoft.Json;
using Platform.Logging;
using Platform.Storage;
using ValmeTec.Phone.Common.Instrumentation;
using ValmeTec.Phone.Common.Models;
using ValmeTec.Phone.Common.Providers;
using ValmeTec.Phone.Common.Providers.BdiProviders;
using ValmeTec.Phone.Common.Settings;

namespace ValmeTec.Phone.Common
{
    public static class ApplicationService
    {
        private static readonly Lazy<Container> SharedContainer = new Lazy<Container>(CreateContainer);

        public static Container Container { get { return SharedContainer.Value; } }

        public static InstrumentationService InstrumentationService { get; } = new InstrumentationService();

        public static Container GetApplicationContainer()
        {
            return Container;
        }

        /// <summary>The framework's own registrations, which the app resolves but does not register.</summary>
        private static Container CreateContainer()
        {
            var container = new Container();
            container.Register<ISettingsManager>(c => new SettingsManager()).ReusedWithin(ReuseScope.Hierarchy);
            container.Register<INavigationService>(c => new NavigationService()).ReusedWithin(ReuseScope.Hierarchy);
            container.Register<IPersonalizationManager>(c => new PersonalizationManager()).ReusedWithin(ReuseScope.Hierarchy);
            container.Register<ILoggingService, Type>((c, type) => new LoggingService(type));
            container.Register<IItemsProvider<EntityModel>, string>("BDITopic", (c, topic) => new BingNewsProvider(new NetworkInfo("NewsSearch"), topic, null));
            return container;
        }
    }

    public abstract class AppBase : Application
    {
        protected AppBase(string resourceLanguage, string resourceFlowDirection)
        {
            AppStartTime = DateTime.Now;
            RootFrame = new PhoneApplicationFrame();
            PhoneApplicationService.Current.Launching += (sender, e) => Application_Launching(sender, e);
            PhoneApplicationService.Current.Activated += (sender, e) => Application_Activated(sender, e);
            PhoneApplicationService.Current.Deactivated += (sender, e) => Application_Deactivated(sender, e);
            PhoneApplicationService.Current.Closing += (sender, e) => Application_Closing(sender, e);
        }

        public PhoneApplicationFrame RootFrame { get; private set; }

        public DateTime AppStartTime { get; private set; }

        public bool IsFRE { get { return ApplicationService.Container.Resolve<ISettingsManager>().IsFRE(ViewModels.FRESecondPage.FreName); } }

        protected virtual void Application_Launching(object sender, LaunchingEventArgs e)
        {
            Initialize();
        }

        /// <summary>The page on screen resumes.</summary>
        protected virtual void Application_Activated(object sender, ActivatedEventArgs e)
        {
            (RootFrame.Content as ValmeTec.Phone.Pages.Views.CommonBasePage)?.OnResume();
        }

        /// <summary>The panels on screen are suspended.</summary>
        protected virtual void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            foreach (var panel in PanelBase.PanelsOf((RootFrame.Content as FrameworkElement)?.DataContext))
            {
                panel.OnSuspend();
            }
        }

        protected virtual void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        protected virtual void Initialize()
        {
        }
    }

    public interface INavigationService
    {
        void Navigate(string url, string context, bool clearBackStack);

        void GoBack();

        void RemoveBackEntry();
    }

    /// <summary>Navigates the app's frame.</summary>
    public class NavigationService : INavigationService
    {
        private static PhoneApplicationFrame Frame { get { return ((AppBase)Application.Current).RootFrame; } }

        public void Navigate(string url, string context, bool clearBackStack)
        {
            Frame.Navigate(new Uri(url, UriKind.RelativeOrAbsolute));
        }

        public void GoBack()
        {
            Frame.GoBack();
        }

        public void RemoveBackEntry()
        {
            Frame.RemoveBackEntry();
        }
    }

    public interface IPersonalizationManager
    {
        Task LoadAsync();

        Task ScheduleUpdateAsync(bool forceUpload);

        Task WaitForAnyPendingServerSync();
    }

    /// <summary>
    /// The roaming-settings cloud: a document file in the store, resolved through the app's registered
    /// data factory and conflict resolver.
    /// </summary>
    public class PersonalizationManager : IPersonalizationManager
    {
        public const string CloudDocument = "RoamingCloud.json";

        private static IPersonalizedDataFactory Factory { get { return ApplicationService.Container.Resolve<IPersonalizedDataFactory>(); } }

        private static IPersonalizedConflictResolver Resolver { get { return ApplicationService.Container.Resolve<IPersonalizedConflictResolver>(); } }

        private static string DocumentPath { get { return IsolatedStorageFile.FullPath(CloudDocument); } }

        /// <summary>When the cloud holds a document, its data is resolved to the local settings.</summary>
        public Task LoadAsync()
        {
            return Task.Run(() =>
            {
                if (File.Exists(DocumentPath))
                {
                    Resolver.ResolveToLocal(Factory.Create(File.ReadAllText(DocumentPath)));
                }
            });
        }

        /// <summary>The cloud's document becomes what the resolver makes of it from the local settings.</summary>
        public Task ScheduleUpdateAsync(bool forceUpload)
        {
            return Task.Run(() =>
            {
                var remote = Factory.Create(File.Exists(DocumentPath) ? File.ReadAllText(DocumentPath) : null);
                File.WriteAllText(DocumentPath, JsonConvert.SerializeObject(Resolver.ResolveFromLocal(remote)));
            });
        }

        public Task WaitForAnyPendingServerSync()
        {
            return Task.CompletedTask;
        }
    }

    /// <summary>A protocol activation: its controller (the launch uri's host) and its query parameters.</summary>
    public class CustomProtocolParts
    {
        public string ControllerId { get; set; }
        public Dictionary<string, string> Parameters { get; set; }
    }

    /// <summary>Maps a protocol activation uri (/Protocol?encodedLaunchUri=...) through HandleCustomProtocolActivation.</summary>
    public class ValmeTecUriMapper : UriMapperBase
    {
        public string DefaultPage { get { return "/MainPage.xaml"; } }

        public override Uri MapUri(Uri uri)
        {
            var text = uri.OriginalString;
            if (text.StartsWith("/Protocol?", StringComparison.OrdinalIgnoreCase))
            {
                var encoded = text.Substring("/Protocol?".Length).Split('&').First(p => p.StartsWith("encodedLaunchUri=")).Substring("encodedLaunchUri=".Length);
                var launch = new Uri(WebUtility.UrlDecode(encoded));
                var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var pair in launch.Query.TrimStart('?').Split('&').Where(p => p.Length > 0))
                {
                    var keyValue = pair.Split(new[] { '=' }, 2);
                    parameters[WebUtility.UrlDecode(keyValue[0])] = keyValue.Length > 1 ? WebUtility.UrlDecode(keyValue[1]) : string.Empty;
                }

                return new Uri(HandleCustomProtocolActivation(new CustomProtocolParts { ControllerId = launch.Host, Parameters = parameters }), UriKind.Relative);
            }

            return uri;
        }

        public virtual string HandleCustomProtocolActivation(CustomProtocolParts parts)
        {
            return DefaultPage;
        }
    }
}
