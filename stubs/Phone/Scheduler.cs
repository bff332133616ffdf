// Stand-in for the phone's scheduler: it keeps the scheduled tasks, and LaunchForTest runs the agent
// that WMAppManifest.xml names for a task on a worker thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledAction
    {
        protected ScheduledAction(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public string Description { get; set; }
    }

    public abstract class ScheduledTask : ScheduledAction
    {
        protected ScheduledTask(string name) : base(name)
        {
        }
    }

    public class PeriodicTask : ScheduledTask
    {
        public PeriodicTask(string name) : base(name)
        {
        }
    }

    public static class ScheduledActionService
    {
        private static readonly Dictionary<string, ScheduledAction> Actions = new Dictionary<string, ScheduledAction>();

        /// <summary>The run of the last LaunchForTest; it ends when the agent calls NotifyComplete.</summary>
        public static Task LastLaunch { get; private set; } = Task.CompletedTask;

        public static void Add(ScheduledAction action)
        {
            lock (Actions)
            {
                if (Actions.ContainsKey(action.Name))
                {
                    throw new InvalidOperationException("A scheduled action with this name already exists: " + action.Name);
                }

                Actions.Add(action.Name, action);
            }
        }

        public static ScheduledAction Find(string name)
        {
            lock (Actions)
            {
                ScheduledAction action;
                return Actions.TryGetValue(name, out action) ? action : null;
            }
        }

        public static void Remove(string name)
        {
            lock (Actions)
            {
                if (!Actions.Remove(name))
                {
                    throw new InvalidOperationException("No scheduled action with this name: " + name);
                }
            }
        }

        /// <summary>Creates the agent type that WMAppManifest.xml names for the task and runs it on a worker thread.</summary>
        public static void LaunchForTest(string name, TimeSpan delay)
        {
            var task = (ScheduledTask)Find(name);
            var agentTask = XDocument.Load("WMAppManifest.xml").Descendants("BackgroundServiceAgent").First(agent => (string)agent.Attribute("Name") == name);
            var type = Type.GetType((string)agentTask.Attribute("Type") + ", " + (string)agentTask.Attribute("Source"), true);
            var agent = (ScheduledTaskAgent)Activator.CreateInstance(type);
            // The agent runs inside this process on a pool thread after the delay, not in a
            // separate agent process as on the phone.
            LastLaunch = Task.Run(async () =>
            {
                await Task.Delay(delay);
                agent.Invoke(task);
                await agent.Completed.Task;
            });
        }
    }

    public abstract class ScheduledTaskAgent
    {
        internal TaskCompletionSource<bool> Completed { get; } = new TaskCompletionSource<bool>();

        internal void Invoke(ScheduledTask task)
        {
            OnInvoke(task);
        }

        protected abstract void OnInvoke(ScheduledTask task);

        protected void NotifyComplete()
        {
            Completed.TrySetResult(true);
        }
    }
}
