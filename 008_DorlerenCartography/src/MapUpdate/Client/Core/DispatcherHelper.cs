using System;
using System.Windows.Threading;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using MvvmLightDispatcherHelper = GalaSoft.MvvmLight.Threading.DispatcherHelper;

namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    /// <summary>
    /// MVVM Light's DispatcherHelper as this library's code (namespace Client.Core and below)
    /// calls it. From another thread MVVM Light posts to the UI dispatcher with
    /// Dispatcher.BeginInvoke(Delegate, object[]), which Mono's WindowsBase does not implement
    /// (NotImplementedException); there the action is posted with
    /// BeginInvoke(DispatcherPriority, Delegate) instead. On Windows MVVM Light's calls run as
    /// they are. Initialize is MVVM Light's: DispatcherHelper.Initialize() on the UI thread.
    /// Internal, so that other parts keep calling MVVM Light's own.
    /// </summary>
    internal static class DispatcherHelper
    {
        private static bool s_warned;

        public static Dispatcher UIDispatcher
        {
            get { return MvvmLightDispatcherHelper.UIDispatcher; }
        }

        /// <summary>
        /// Runs the action at once on the UI thread, else posts it to the UI dispatcher.
        /// </summary>
        public static void CheckBeginInvokeOnUI(Action action)
        {
            var dispatcher = UIDispatcher;
            if (action == null || dispatcher == null || dispatcher.CheckAccess())
            {
                MvvmLightDispatcherHelper.CheckBeginInvokeOnUI(action);
                return;
            }

            try
            {
                MvvmLightDispatcherHelper.CheckBeginInvokeOnUI(action);
            }
            catch (NotImplementedException e)
            {
                Post(dispatcher, action, e);
            }
        }

        /// <summary>
        /// Posts the action to the UI dispatcher.
        /// </summary>
        public static DispatcherOperation RunAsync(Action action)
        {
            try
            {
                return MvvmLightDispatcherHelper.RunAsync(action);
            }
            catch (NotImplementedException e)
            {
                return Post(UIDispatcher, action, e);
            }
        }

        private static DispatcherOperation Post(Dispatcher dispatcher, Action action, NotImplementedException e)
        {
            if (!s_warned)
            {
                s_warned = true;
                GLog.Warning("Dispatcher.BeginInvoke(Delegate, object[]) is not available here ({0}); UI actions are posted with a priority instead.", e.Message);
            }
            return dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }
    }
}
