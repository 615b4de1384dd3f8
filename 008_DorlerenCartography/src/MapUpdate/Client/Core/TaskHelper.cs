/*
 * Holds one process-wide TaskScheduler bound to the UI thread's synchronization context, so tasks
 * can be scheduled onto that thread. Initialize must run on the UI dispatcher's thread before
 * UITaskScheduler is used; until then the property is null. Later calls to Initialize are logged
 * and ignored.
 */
using System;
using System.Threading.Tasks;

using GalaSoft.MvvmLight.Threading;

using Dorleren.Cartography.MapUpdate.GLib.Logging;

using IGLog = Dorleren.Cartography.MapUpdate.GLib.Logging.IGLog;

namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    /// <summary>
    /// Class to provide helper tasks and object for the client
    /// framework.
    /// </summary>
    public sealed class TaskHelper
    {
        static readonly TaskHelper TheInstance;

        /// <summary>
        /// Gets an instance of object.
        /// </summary>
        public static TaskHelper Instance 
        {
            get { return TheInstance; }
        }

        /// <summary>
        /// Gets the task scheduler
        /// </summary>
        public TaskScheduler UITaskScheduler { get; private set; }

        static TaskHelper()
        {
            // The static constructor creates the single instance, so it exists before the first
            // access to Instance.
            TheInstance = new TaskHelper();
        }

        /// <summary>
        /// Singleton constructor.
        /// </summary>
        TaskHelper()
        {
        }

        /// <summary>
        /// Use this method to initialize the the instance to
        /// you current (UI) environment.
        /// </summary>
        public static void Initialize()
        {
            // The first successful call wins, and the scheduler is never replaced afterwards.
            if (null != Instance.UITaskScheduler)
            {
                GLog.Info("UITaskScheduler already set. Ignoring call.");
            }
            else
            {
                // FromCurrentSynchronizationContext captures the calling thread's context, so a
                // call from any other thread would bind the scheduler to the wrong context. This
                // check depends on DispatcherHelper's UIDispatcher having been set up first.
                if (!DispatcherHelper.UIDispatcher.CheckAccess())
                {
                    throw new InvalidOperationException("Initialize must be run from the main thread.");
                }

                Instance.UITaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            }
        }
    }
}
