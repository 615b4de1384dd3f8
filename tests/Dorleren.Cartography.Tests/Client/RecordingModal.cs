/*
 * Keeps a navigation stack of content paired with its back callback, plus an append-only record of
 * all content ever pushed. Both are guarded by one lock, so a test thread can poll while the code
 * under test navigates on another. Every NavigateTo overload funnels into Push, and every
 * GoBackward overload funnels into Pop with its results packed into an array. Pop removes the top
 * entry and invokes its callback with those results, while WaitFor polls the record until content
 * of a given type appears. PopAll empties the stack but keeps the record.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Dorleren.Cartography.MapUpdate.Client.Core.Modal;
using GalaSoft.MvvmLight;

namespace Dorleren.Cartography.Tests.Client
{
    /// <summary>
    /// The modal service without its grid (ModalService needs a live WPF Grid): the same stack of
    /// contents and back callbacks, GoBackward popping the top one and calling its callback with
    /// the result, and a record of everything shown.
    /// </summary>
    internal sealed class RecordingModal : IModalService
    {
        /// <summary>
        /// This single lock guards both m_shown and m_stack.
        /// </summary>
        private readonly object m_lock = new object();
        /// <summary>
        /// Only ever appended to; PopAll and Pop leave it intact, so it also holds content already
        /// navigated away from.
        /// </summary>
        private readonly List<object> m_shown = new List<object>();
        private readonly Stack<Tuple<object, Delegate>> m_stack = new Stack<Tuple<object, Delegate>>();

        /// <summary>Everything navigated to, in order.</summary>
        public List<object> Shown
        {
            // Returns a copy so callers can enumerate it while other threads keep pushing.
            get { lock (m_lock) return m_shown.ToList(); }
        }

        /// <summary>
        /// Waits until content of the type has been shown, and returns the first such.
        /// </summary>
        public T WaitFor<T>(TimeSpan timeout)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                // Takes the earliest match in show order, even if that content has since been
                // popped.
                var found = Shown.OfType<T>().ToList();
                if (found.Any())
                    return found[0];
                // The timeout is checked after searching, so even a zero timeout searches once
                // before throwing.
                if (watch.Elapsed > timeout)
                    throw new TimeoutException(string.Format("No {0} was shown; shown: {1}", typeof(T).Name,
                        string.Join(", ", Shown.Select(x => x.GetType().Name))));
                // Polls every 50 ms until found or timed out.
                Thread.Sleep(50);
            }
        }

        public void NavigateTo(object content) => Push(content, null);
        public void NavigateTo(ICleanup content) => Push(content, null);
        public void NavigateTo(object content, BackNavigationCallback callback) => Push(content, callback);
        public void NavigateTo(ICleanup content, BackNavigationCallback callback) => Push(content, callback);
        public void NavigateTo<TResult>(object content, BackNavigationCallback<TResult> callback) => Push(content, callback);
        public void NavigateTo<TResult1, TResult2>(object content, BackNavigationCallback<TResult1, TResult2> callback) => Push(content, callback);
        public void NavigateTo<TResult>(ICleanup content, BackNavigationCallback<TResult> callback) => Push(content, callback);
        public void NavigateTo<TResult1, TResult2>(ICleanup content, BackNavigationCallback<TResult1, TResult2> callback) => Push(content, callback);

        public void GoBackward() => Pop(new object[0]);
        public void GoBackward<TResult>(TResult result) => Pop(new object[] { result });
        public void GoBackward<TResult1, TResult2>(TResult1 result1, TResult2 result2) => Pop(new object[] { result1, result2 });

        public void PopAll()
        {
            lock (m_lock)
                m_stack.Clear();
        }

        private void Push(object content, Delegate callback)
        {
            lock (m_lock)
            {
                m_shown.Add(content);
                m_stack.Push(Tuple.Create(content, callback));
            }
        }

        private void Pop(object[] results)
        {
            Tuple<object, Delegate> top;
            lock (m_lock)
            {
                // GoBackward on an empty stack is silently ignored and calls nothing.
                if (m_stack.Count == 0)
                    return;
                // The callback runs after the lock is released, so other threads aren't blocked
                // while it runs and it may navigate again.
                top = m_stack.Pop();
            }
            // Entries pushed without a callback are removed and nothing is called.
            if (top.Item2 != null)
            {
                // The arity must match the GoBackward overload used. For example, a
                // BackNavigationCallback<TResult> expects one argument, so plain GoBackward() with
                // zero results throws here, after the entry has already been popped.
                if (top.Item2.Method.GetParameters().Length != results.Length)
                    throw new InvalidOperationException("Invalid back method called. Callback is of type " + top.Item2.GetType());
                try
                {
                    top.Item2.DynamicInvoke(results);
                }
                catch (TargetInvocationException e)
                {
                    // Rethrows the callback's own exception with its original stack trace instead
                    // of the reflection wrapper.
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }
}
