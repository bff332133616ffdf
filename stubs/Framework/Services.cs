// Stand-ins for the maker's plain services: ETW events, logging, instrumentation, notifications
// (they remember what was asked of them) and the background agent's scheduling.
using System;
using System.Threading.Tasks;
using Microsoft.Phone.Scheduler;

namespace Platform.Diagnostics
{
    public static class EtwLogger
    {
        public static void WriteSqmEvent(string name) { }

        public static void WriteStopEvent(string name) { }
    }
}

namespace Platform.Logging
{
    public interface ILoggingService
    {
        void LogError(string message);
    }

    public class LoggingService : ILoggingService
    {
        private readonly Type source;

        public LoggingService(Type source)
        {
            this.source = source;
        }

        public void LogError(string message)
        {
            Console.Error.WriteLine(source.Name + ": " + message);
        }
    }
}

namespace ValmeTec.Phone.Common.Instrumentation
{
    public class InstrumentationService
    {
        public static string CategoryCode { get; set; }

        public void LogUserAction(string area, string action, string kind, int value) { }

        public void LogAppLaunchPerf(bool isFre, DateTime startTime) { }

        public void LogCodeError(string message, Exception exception) { }

        public void UploadNow() { }
    }

    public static class InstrumentationUtils
    {
        public static void LogNotificationPreferences(bool enabled) { }

        public static void LogTopicsPreferences() { }
    }
}

namespace Platform.Notifications
{
    /// <summary>The phone's push notifications are not rebuilt; this keeps what was asked.</summary>
    public class NotificationManager
    {
        public static NotificationManager Instance { get; } = new NotificationManager();

        public bool NotificationsEnabled { get; private set; }

        public bool ToastsEnabled { get; private set; }

        public Task Initialize(bool force) { return Task.CompletedTask; }

        public Task EnableNotifications()
        {
            NotificationsEnabled = ToastsEnabled = true;
            return Task.CompletedTask;
        }

        public Task DisableToastNotifications()
        {
            ToastsEnabled = false;
            return Task.CompletedTask;
        }
    }
}

namespace Platform.AgentManagement
{
    /// <summary>Schedules the app's background agent with the phone's scheduler.</summary>
    public class ManagementService
    {
        public void ScheduleAsPeriodicTask(string name, string description)
        {
            if (ScheduledActionService.Find(name) != null)
            {
                ScheduledActionService.Remove(name);
            }

            ScheduledActionService.Add(new PeriodicTask(name) { Description = description });
        }

        public void Remove(string name)
        {
            if (ScheduledActionService.Find(name) != null)
            {
                ScheduledActionService.Remove(name);
            }
        }
    }
}
