using Dorleren.Cartography.MapUpdate.GLib.Logging;
using System;
using System.Threading;

namespace Dorleren.Cartography.MapUpdate.GLib.Threading
{
    public static class GThreadPool
    {
        /// <summary>
        /// Runs the callback on the thread pool; an exception it throws is logged instead of
        /// ending the process.
        /// </summary>
        public static bool SafeQueue(WaitCallback callback, object state = null)
        {
            return ThreadPool.QueueUserWorkItem(s =>
            {
                try
                {
                    callback(s);
                }
                catch (Exception e)
                {
                    GLog.Error("Unhandled exception on a thread-pool thread.");
                    GLog.Error(e);
                }
            }, state);
        }
    }
}
