using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Threading;
using Dorleren.Cartography.MapUpdate.Client.Core;
using GalaSoft.MvvmLight.Threading;

namespace Dorleren.Cartography.Tests.Client
{
    /// <summary>
    /// The client's UI thread as the program sets it up (MainWindow: DispatcherHelper.Initialize,
    /// TaskHelper.Initialize), without WPF: a thread running a WindowsBase Dispatcher. Mono has no
    /// DispatcherSynchronizationContext, so the thread gets a context that posts to its
    /// dispatcher, and awaits in view models come back to it as they do under WPF. Exceptions that
    /// escape posted work are kept in Errors instead of ending the thread.
    /// </summary>
    internal static class UiThread
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
        private static readonly Lazy<Dispatcher> s_dispatcher = new Lazy<Dispatcher>(Start);
        private static readonly ConcurrentQueue<Exception> s_errors = new ConcurrentQueue<Exception>();

        /// <summary>
        /// Runs the action on the UI thread and waits for it, passing on its exception.
        /// </summary>
        public static void Invoke(Action action)
        {
            var own = s_dispatcher.Value;
            var ui = DispatcherHelper.UIDispatcher;
            // MVVM Light keeps the first initialized dispatcher while its thread lives; if it has
            // gone, this thread takes over, as the program's would.
            if (ui == null || !ui.Thread.IsAlive)
            {
                Run(own, InitializeHelpers);
                ui = DispatcherHelper.UIDispatcher;
            }
            Run(ui, action);
        }

        public static T Invoke<T>(Func<T> func)
        {
            T result = default(T);
            Invoke(() => { result = func(); });
            return result;
        }

        /// <summary>
        /// Waits until the UI thread has run everything posted to it so far.
        /// </summary>
        public static void Drain()
        {
            Invoke(() => { });
        }

        /// <summary>
        /// Takes the exceptions that escaped work posted to the UI thread since the last call.
        /// </summary>
        public static List<Exception> TakeErrors()
        {
            var errors = new List<Exception>();
            Exception error;
            while (s_errors.TryDequeue(out error))
                errors.Add(error);
            return errors;
        }

        private static Dispatcher Start()
        {
            Dispatcher dispatcher = null;
            using (var ready = new ManualResetEventSlim())
            {
                var thread = new Thread(() =>
                {
                    dispatcher = Dispatcher.CurrentDispatcher;
                    SynchronizationContext.SetSynchronizationContext(new PostingContext(dispatcher));
                    InitializeHelpers();
                    ready.Set();
                    while (true)
                    {
                        try
                        {
                            Dispatcher.Run();
                            return;
                        }
                        catch (Exception e)
                        {
                            s_errors.Enqueue(e);
                        }
                    }
                })
                {
                    IsBackground = true,
                    Name = "Client UI thread (tests)",
                };
                thread.Start();
                if (!ready.Wait(Timeout))
                    throw new TimeoutException("The UI thread did not start.");
            }
            return dispatcher;
        }

        private static void InitializeHelpers()
        {
            DispatcherHelper.Initialize();
            if (DispatcherHelper.UIDispatcher.CheckAccess())
                TaskHelper.Initialize();
        }

        private static void Run(Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess())
            {
                action();
                return;
            }

            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                }));
                if (!done.Wait(Timeout))
                    throw new TimeoutException("The UI thread did not run the action.");
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// Stands in for WPF's DispatcherSynchronizationContext.
        /// </summary>
        private sealed class PostingContext : SynchronizationContext
        {
            private readonly Dispatcher m_dispatcher;

            public PostingContext(Dispatcher dispatcher)
            {
                m_dispatcher = dispatcher;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                m_dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        d(state);
                    }
                    catch (Exception e)
                    {
                        s_errors.Enqueue(e);
                    }
                }));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                Run(m_dispatcher, () => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return new PostingContext(m_dispatcher);
            }
        }
    }
}
