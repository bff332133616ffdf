/*
 * Sets up the news app's application object: the constructor reads the DI container on a
 * background task, loads the XAML, recolors theme brushes and installs a URI mapper. After base
 * initialization, PostInitialize works through the settings: it writes a settings version on first
 * run, starts an upgrade in the background and subscribes to changes of the tile permission. It
 * also logs the notification preference, then on a background task schedules or removes the
 * periodic tile task depending on the agent-disabled flag and on whether the market changed.
 */
using System;
using System.Resources;
using System.Windows;
using System.Windows.Media;
using System.Windows.Navigation;
using ValmeTec.Phone.Common;
using ValmeTec.Phone.Common.Instrumentation;
using ValmeTec.Phone.Common.Settings;
using ValmeTec.Phone.Common.ViewModels;
using ValmeTec.Phone.NewsApp.Resources;
using Microsoft.Phone.Shell;
using System.Threading.Tasks;
using ValmeTec.Phone.Controls;
using Platform;
using System.Windows.Controls;
using Platform.Globalization;
using Platform.Diagnostics;
using BackgroundServices;

namespace ValmeTec.Phone.NewsApp
{
    public partial class App : AppBase
    {
        [System.Security.SecurityCritical]
        public App()
            : base(AppResources.ResourceLanguage, AppResources.ResourceFlowDirection)
        {
            // The container is read on a thread-pool thread while InitializeComponent and the
            // brush setup continue on the UI thread.
            InitializeAppContainer();
            InitializeComponent();

            (Application.Current.Resources["PhoneBackgroundBrush"] as SolidColorBrush).Color = Color.FromArgb(255, 242, 242, 242);
            (Application.Current.Resources["PhoneAccentBrush"] as SolidColorBrush).Color = Color.FromArgb(255, 172, 25, 61);
            (Application.Current.Resources["PhoneRadioCheckBoxPressedBrush"] as SolidColorBrush).Color = Color.FromArgb(255, 172, 25, 61);
            (Application.Current.Resources["PhoneRadioCheckBoxCheckBrush"] as SolidColorBrush).Color = Color.FromArgb(255, 000, 000, 000);
            (Application.Current.Resources["PhoneRadioCheckBoxBorderBrush"] as SolidColorBrush).Color = Color.FromArgb(255, 000, 000, 000);
            (Application.Current.Resources["PhoneTextBoxEditBackgroundBrush"] as SolidColorBrush).Color = Color.FromArgb(255, 255, 255, 255);
            (Application.Current.Resources["PhoneTextBoxEditBorderBrush"] as SolidColorBrush).Color = Color.FromArgb(255, 172, 25, 61);
            (Application.Current.Resources["PhoneTextBoxReadOnlyBrush"] as SolidColorBrush).Color = Color.FromArgb(255, 179, 179, 179);

            RootFrame.UriMapper = new NewsUriMapper();
        }

        private void InitializeAppContainer()
        {
            Task.Run(() =>
            {
                // The value is discarded; only the property access matters here.
                var temp = ApplicationRoot.Container;
            });
        }

        [System.Security.SecurityCritical]
        protected override void Application_Launching(object sender, LaunchingEventArgs e)
        {
            base.Application_Launching(sender, e);

            // Logged after the base launch handling returns.
            EtwLogger.WriteSqmEvent("App Launching End");
        }

        protected override void Initialize()
        {
            base.Initialize();
            // Runs only after base initialization, and resolves its services from
            // ApplicationRoot.Container.
            PostInitialize();
        }

        [System.Security.SecurityCritical]
        protected override void Application_Activated(object sender, ActivatedEventArgs e)
        {
            base.Application_Activated(sender, e);
          
        }

        [System.Security.SecurityCritical]
        protected override void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            base.Application_Deactivated(sender, e);
        }

        [System.Security.SecurityCritical]
        protected override void Application_Closing(object sender, ClosingEventArgs e)
        {
            base.Application_Closing(sender, e);
        }

        private void PostInitialize()
        {
            var settings = ApplicationRoot.Container.Resolve<ISettingsManager>();

            // On a first run for "NewsSources", the 2.0 settings version is recorded.
            if (settings.IsFRE("NewsSources"))
            {
                settings.AddOrUpdateValue(Constants.SettingsVersion, Constants.SettingsVersion2_0);
            }

            if (!AppUpgrade.IsAppUpgraded())
            {
                // The upgrade is not awaited, so the steps below may run before it finishes.
                Task.Run(() => { AppUpgrade.Upgrade(); });
            }

            // Later changes to the tile permission go to OnSettingsChanged.
            settings.RegisterSettingsChangeHandler(Permission.PermissionTiles, OnSettingsChanged);

            #region Instrimentation
            InstrumentationUtils.LogNotificationPreferences(
                    settings.GetValueOrDefault<bool>(
                    PermissionMap.keyToInfoMap[Permission.PermissionNotifications].SettingKey,
                    PermissionMap.keyToInfoMap[Permission.PermissionNotifications].DefaultValue));
            #endregion

            Task.Run(() =>
            {
                var disabled = settings.GetValueOrDefault<bool>(BackgroundServiceConstants.DisableAgentSettingName, false);
                var previousMarket = settings.GetValueOrDefault<string>(BackgroundServiceConstants.AgentMarketSettingName, "");
                var currentMarket = Marketization.GetCurrentMarket();

                // The agent is removed only when it is disabled and the market is unchanged.
                // Example: disabled with previous "en-us" and current "en-GB" compares nonzero, so
                // the task is scheduled. The default "" also differs from any non-empty market.
                if (!disabled || string.Compare(previousMarket, currentMarket, StringComparison.InvariantCultureIgnoreCase) !=0)
                {

                    TileHelper.InitializePeriodicTask(false);
                }
                else
                {
                    TileHelper.RemovePeriodicTask();
                }

                var localSettings = ApplicationRoot.Container.Resolve<ISettingsManager>();
                // Stored in lowercase, though the comparison above ignores case anyway.
                localSettings.AddOrUpdateValue(BackgroundServiceConstants.AgentMarketSettingName, currentMarket.ToLowerInvariant());
            });

            // Set synchronously, possibly before the background task above completes.
            InstrumentationService.CategoryCode = "APXPN01";
        }

        public static void OnSettingsChanged(object sender, EventArgs e)
        {
            var settingArgs = e as Platform.Settings.SettingsChangedEventArgs;
            // Assumes e is a SettingsChangedEventArgs whose NewValue is a bool. False removes the
            // task, and true schedules it with true, unlike the false passed at startup.
            if (!(bool)settingArgs.NewValue)
            {
                TileHelper.RemovePeriodicTask();
            }
            else
            {
                TileHelper.InitializePeriodicTask(true);
            }
        }
    }
}
