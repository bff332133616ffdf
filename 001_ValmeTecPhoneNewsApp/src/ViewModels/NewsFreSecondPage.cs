/*
 * View model for the second first-run page, with a breaking-news alerts toggle that defaults to
 * on. When Done is clicked, it starts a background task that initialises the notification manager,
 * stores the choice under the BreakingNewsToast setting, enables or disables notifications and
 * logs the preference. It exits the first-run flow immediately, without waiting for that task to
 * finish.
 */
namespace ValmeTec.Phone.NewsApp.ViewModels
{
    using System;
    using ValmeTec.Phone.Common;
    using ValmeTec.Phone.Common.Instrumentation;
    using ValmeTec.Phone.Common.ViewModels;
    using Platform.Notifications;
    using ValmeTec.Phone.Common.Utils;
    using ValmeTec.Phone.Common.Settings;
    using System.Threading.Tasks;
    using ValmeTec.Phone.NewsApp.Resources;

    public class NewsFRESecondPage : FRESecondPage
    {
        public bool IsBreakingNewsAlertsOn
        {
            get { return this.isBreakingNewsAlertsOn; }
            set { this.SetProperty(ref this.isBreakingNewsAlertsOn, value, "IsBreakingNewsAlertsOn"); }
        }
        /// <summary>
        /// The default is true, so alerts are enabled on Done unless the user turns the toggle off.
        /// </summary>
        private bool isBreakingNewsAlertsOn = true;

        /// <summary>
        /// Resolved in the constructor; DoneButtonClicked resolves its own local of the same name,
        /// which hides this field inside the lambda.
        /// </summary>
        private ISettingsManager settings;
        

        public NewsFRESecondPage() : base(true)
        {
            this.settings = ApplicationService.Container.Resolve<ISettingsManager>();
        }

        /// <summary>
        /// Done button clicked
        /// </summary>
        protected override void DoneButtonClicked()
        {
            // The task is fire-and-forget, so ExitFRE below runs right away, and exceptions inside
            // the task are not seen here.
            Task.Run(async () =>
                {
                    // from valmetec settings page all operations are done inside a task so that rest of the calls are not blocked
                    ISettingsManager settings = ApplicationService.Container.Resolve<ISettingsManager>();
                    // Initialize is awaited first, so enabling or disabling only happens once the
                    // manager is ready.
                    await NotificationManager.Instance.Initialize(false);

                    // The field is read when the task reaches this line, not at the moment of the
                    // click.
                    if (this.isBreakingNewsAlertsOn)
                    {
                        // The setting is stored before EnableNotifications, so it is kept even if
                        // that call fails.
                        settings.AddOrUpdateValue(Common.ViewModels.Permission.BreakingNewsToast, true);
                        await NotificationManager.Instance.EnableNotifications();
                        InstrumentationUtils.LogNotificationPreferences(true);
                        
                    }
                    else
                    {
                        settings.AddOrUpdateValue(Common.ViewModels.Permission.BreakingNewsToast, false);
                        await NotificationManager.Instance.DisableToastNotifications();
                        InstrumentationUtils.LogNotificationPreferences(false);
                    }
                });

            // Exit FRE.
            this.ExitFRE(true);
        }
    }
}
