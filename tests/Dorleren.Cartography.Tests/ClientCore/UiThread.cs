using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Dorleren.Cartography.MapUpdate.Client.Core;
using MvvmLightDispatcher = GalaSoft.MvvmLight.Threading.DispatcherHelper;

namespace Dorleren.Cartography.Tests.ClientCore
{
    /// <summary>
    /// The client's UI thread, set up as the client program sets up its own: a thread running a
    /// Dispatcher, with MVVM Light's DispatcherHelper and 008's TaskHelper initialized on it.
    /// Mono has no DispatcherSynchronizationContext, so the thread gets a context that posts to
    /// its dispatcher. One for the test run; a UI dispatcher already set up is used as it is.
    /// </summary>
    internal static class UiThread
    {
        private static readonly Lazy<Dispatcher> s_dispatcher = new Lazy<Dispatcher>(Start);

        /// <summary>
        /// Runs the action on the UI thread and waits for it; an exception it throws is thrown here.
        /// </summary>
        public static void Run(Action action)
        {
            Invoke(s_dispatcher.Value, action);
        }

        private static void Invoke(Dispatcher dispatcher, Action action)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }));
                if (!done.Wait(TimeSpan.FromSeconds(30)))
                    throw new TimeoutException("The UI thread did not run the action.");
            }
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        private static Dispatcher Start()
        {
            var existing = MvvmLightDispatcher.UIDispatcher;
            if (existing != null && existing.Thread.IsAlive)
            {
                Invoke(existing, () => { if (TaskHelper.Instance.UITaskScheduler == null) TaskHelper.Initialize(); });
                return existing;
            }

            var started = new TaskCompletionSource<Dispatcher>();
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new PostingContext(Dispatcher.CurrentDispatcher));
                MvvmLightDispatcher.Initialize();
                TaskHelper.Initialize();
                started.SetResult(Dispatcher.CurrentDispatcher);
                Dispatcher.Run();
            }) { IsBackground = true, Name = "Client UI" };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return started.Task.Result;
        }

        private sealed class PostingContext : SynchronizationContext
        {
            private readonly Dispatcher m_dispatcher;

            public PostingContext(Dispatcher dispatcher) { m_dispatcher = dispatcher; }

            public override void Post(SendOrPostCallback d, object state) => m_dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => d(state)));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (m_dispatcher.CheckAccess())
                    d(state);
                else
                    Invoke(m_dispatcher, () => d(state));
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
