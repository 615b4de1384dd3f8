/*
 * Schedules operations so that no two running at the same time share a resource lock name, moving
 * them between a first-time queue, a requeue for interrupted operations and a running list, all
 * guarded by m_stateLock. QueueOperation adds an operation and subscribes to its events; each
 * change then schedules a background pass that starts every waiting operation whose locks are
 * free, trying requeued ones first. Each start runs on its own pool thread, which may first wait
 * on cross-process named semaphores mapped from lock names through SetSystemLock, and then calls
 * OnContinue. An operation that changes its locks goes back to the requeue; one that finishes or
 * is cancelled is removed and its semaphores are released.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Dorleren.Cartography.MapUpdate.GLib.Extensions;
using System;
using System.Threading;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Threading;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Dorleren.Cartography.MapUpdate.GLib.Operation {
    public class GOperationQueue {
        public event OperationIsRunningChangedHandler OperationIsRunningChanged;
        //
        // Locking Principle from IGOperation:
        //
        // Clients can change ResourceLocks at any time, though this is likely to be done only during construction so
        // GOperationQueue will know upfront about their resource locks.
        //
        // Queue Locking
        // -------------
        // GOperationQueue locks on m_stateLock, which is private, before making changes to:
        //
        //   m_queuedOperations
        //   m_requeuedOperations
        //   m_runningOperations
        //
        // This allows atomic moving between queues
        //
        // Queue-related information consisits of queue state as well as worker availability.
        // Unlike GOperationQueue, locking on GOperation is done by GOperation itself to allow clients access to the
        // properties. To prevent deadlock, the rule is that a method in GOperation can only lock that instance, never
        // GOperationQueue. However, it might invoke callback "Events," which in GOperationQueue's case might, and does,
        // request a lock on GOperationQueue.m_stateLock.
        //
        // Therefore:
        // 1. GOperation's methods should set/get its own state only while locked on itself, and only that instance.
        // 2. GOperationQueue's methods should only delegate to GOpeation's methods for queue -related state and
        //      instruction.
        // 
        // The above rules guarantee no deadlock.
        
        /// <summary>
        /// What resource locks are in use by running operations
        /// </summary>
        public HashSet<string> ActiveResourceLocks {
            // Builds a new set on each read from the locks of running operations only; queued
            // operations add nothing, so the pass can add to the returned set without touching
            // queue state.
            get {
                lock (m_stateLock) {
                    var resourceLocks = new HashSet<string>();
                    m_runningOperations.ForEach(op => op.CurrentResourceLocks.ForEach(b => resourceLocks.Add(b)));
                    return resourceLocks;
                }
            }
        }

        public List<IGOperation> AllOperations {
            get {
                // The snapshot is taken under the lock in the order running, requeued, queued, and
                // later queue changes don't affect the returned list.
                List<IGOperation> operations = new List<IGOperation>();
                lock (m_stateLock) {
                    operations.AddRange(m_runningOperations);
                    operations.AddRange(m_requeuedOperations);
                    operations.AddRange(m_queuedOperations);
                }
                return operations;
            }
        }

        private void OnOperationIsRunningChanged(IGOperation operation, bool isRunning) {
            // The delegate is copied to a local so that a handler removed on another thread
            // between the null check and the call can't cause a call on null.
            var handler = OperationIsRunningChanged;
            if (handler != null) {
                handler(operation, isRunning);
            }
        }

        /// <summary>
        /// Pairs a named semaphore this queue has waited on with its name, which is kept for
        /// logging when it is released.
        /// </summary>
        private struct SystemLock {
            public string Name;
            public Semaphore HeldSemaphore;

            public SystemLock(string name, Semaphore heldSemaphore) {
                this.Name = name;
                this.HeldSemaphore = heldSemaphore;
            }
        }

        private object m_stateLock = new object();
        /// <summary>
        /// Maps a resource lock name to the name of a system-wide semaphore; lock names with no
        /// entry are enforced only among operations in this queue.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> m_localToSystemLocks = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Semaphores each operation holds, by operation Key, recorded only once its start is
        /// confirmed as current and removed again by ReleaseSystemLocks.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<SystemLock>> m_operationKeyToHeldSystemLocks = new ConcurrentDictionary<string, List<SystemLock>>();
        /// <summary>
        /// The latest start token for each operation Key; a start whose token no longer matches has
        /// been replaced and must not continue.
        /// </summary>
        private readonly Dictionary<string, object> m_operationKeyToStartToken = new Dictionary<string, object>();
        
        public GOperationQueue() {
            this.m_runningOperations = new List<IGOperation>();
            this.m_requeuedOperations = new List<IGOperation>();
            this.m_queuedOperations = new List<IGOperation>();
            this.m_willCheckContinueOperations = false;
        }

        /// <summary>
        /// Matches by Key rather than by reference, so a different instance with the same Key
        /// counts as running. Monitor locks are re-entrant, so callers that already hold
        /// m_stateLock can use this.
        /// </summary>
        public bool IsOperationRunning(IGOperation operation) {
            lock (m_stateLock) {
                return m_runningOperations.Any(x => x.Key == operation.Key);
            }
        }

        public bool IsOperationQueued(IGOperation operation) {
            lock (m_stateLock) {
                return m_requeuedOperations.Any(x => x.Key == operation.Key) ||
                       m_queuedOperations.Any(x => x.Key == operation.Key);
            }
        }

        /// <summary>
        /// Duplicates are detected by Key: if the Key is already running or waiting, the call only
        /// logs and returns and attaches no handlers, so each accepted operation is subscribed
        /// once.
        /// </summary>
        public void QueueOperation(IGOperation operation) {
            using (var logScope = new GLogScope(GLogLevel.Info)) {
                lock (m_stateLock) {
                    // Are Duplicate?
                    if (IsOperationRunning(operation)) {
                        logScope.Log("Operation {0} is already running.", operation.Key);
                        return;
                    }
                    if (IsOperationQueued(operation)) {
                        logScope.Log("Operation {0} is already queued.", operation.Key);
                        return;
                    }

                    // Queue for execution
                    logScope.Log("Queueing operation: {0}", operation.Key);
                    m_queuedOperations.Add(operation);

                    // Events
                    operation.ResourceLocksChanged += Operation_ResourceLocksChanged;
                    operation.ProgressChanged += Operation_ProgressChanged;
                    operation.Finished += Operation_Finished;

                    // Continue
                    CheckContinueOperationsAsync();
                }
            }
        }

        /// <summary>
        /// Tells the operation to cancel, drops it from every list and unsubscribes from it, then
        /// releases any semaphores it holds. If its start is still pending on a pool thread, that
        /// start finds the operation no longer running and releases what it took instead of
        /// continuing.
        /// </summary>
        public void CancelOperation(IGOperation operation) {
            using (var logScope = new GLogScope(GLogLevel.Info)) {
                logScope.Log("Canceling operation: {0}",operation.Key);
                operation.OnCancel();
                RemoveOperation(operation);
                ReleaseSystemLocks(operation);
            }
        }

        /// <summary>
        /// A later call for the same local name replaces the mapping; only starts that read it
        /// afterwards use it, and semaphores already held are unaffected.
        /// </summary>
        public void SetSystemLock(string local, string system) {
            m_localToSystemLocks[local] = system;
        }

        /// <summary>
        /// Set while a pass is scheduled but has not yet begun, so a burst of requests collapses
        /// into one pass.
        /// </summary>
        private bool m_willCheckContinueOperations;
        private void CheckContinueOperationsAsync() {
            lock (m_stateLock) {
                if (m_willCheckContinueOperations) {
                    return;
                }
                m_willCheckContinueOperations = true;
            }

            GThreadPool.SafeQueue(state => {
                // Cleared before the pass reads any state, so a request made during this pass
                // schedules another pass rather than being dropped.
                m_willCheckContinueOperations = false;

                // Continue Requeued Operations if they can
                var operationsToContinue = new List<IGOperation>();
                var startTokens = new List<object>();
                lock (m_stateLock) {
                    var activeResourceLocks = ActiveResourceLocks;
                    var operationsToTry = new List<IGOperation>();
                    // Requeued operations are tried before first-time ones, so interrupted work
                    // gets the first claim on freed locks.
                    operationsToTry.AddRange(m_requeuedOperations);
                    operationsToTry.AddRange(m_queuedOperations);
                    foreach (var operation in operationsToTry) {
                        // The set grows as operations are picked, so two waiting operations that
                        // share a lock can't both start in one pass. For example, if running
                        // operations hold {A}, requeued X wants {B}, queued Y wants {B, C} and
                        // queued Z wants {C}, then X starts and the set becomes {A, B}, Y overlaps
                        // on B and waits, and Z starts. An operation with no locks never overlaps
                        // and always starts.
                        if (! activeResourceLocks.Overlaps(operation.CurrentResourceLocks)) {
                            operationsToContinue.Add(operation);
                            // Each start gets a new token, so a worker from an earlier start of
                            // the same Key can tell that it is stale.
                            var newStartToken = new object();
                            startTokens.Add(newStartToken);
                            m_operationKeyToStartToken[operation.Key] = newStartToken;
                            m_requeuedOperations.RemoveWhere(x => x.Key == operation.Key);
                            m_queuedOperations.RemoveWhere(x => x.Key == operation.Key);
                            activeResourceLocks.UnionWith(operation.CurrentResourceLocks);
                        }
                    }
                    // Picked operations are marked running before their workers start, so a later
                    // pass counts their locks as active.
                    m_runningOperations.AddRange(operationsToContinue);
                }
                if (operationsToContinue.Any()) {
                    using (var logScope = new GLogScope(GLogLevel.Info, "GOperationQueue.CheckContinueOperationsAsync()")) {
                        for (int i = 0; i < operationsToContinue.Count; ++i) {
                            var operation = operationsToContinue[i];
                            var startToken = startTokens[i];


                            // Each start is dispatched to its own pool thread, so an operation
                            // blocked on a system semaphore doesn't hold up the others or the
                            // pass.
                            GThreadPool.SafeQueue(s => {
                                var heldLocks = new List<SystemLock>();

                                // Semaphores are taken one at a time in the order of
                                // CurrentResourceLocks, and only for names that have a mapping.
                                foreach (var localLock in operation.CurrentResourceLocks) {
                                    string systemLock;
                                    if (m_localToSystemLocks.TryGetValue(localLock, out systemLock)) {

                                        // Form a critical sectionish thing
                                        // We use a named semaphore instead of a monitor because we 
                                        // want this critical section to last across
                                        // processes
                                        GLog.Info("Trying to get system lock {0}", systemLock);
                                        try {
                                            SemaphoreSecurity semaphoreSecurity = new SemaphoreSecurity();
                                            // The access rule grants the world SID full control,
                                            // so processes running under other accounts can open
                                            // the same named semaphore.
                                            var everyoneSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                                            var rule = new SemaphoreAccessRule(everyoneSid, SemaphoreRights.FullControl, AccessControlType.Allow);
                                            semaphoreSecurity.AddAccessRule(rule);
                                            bool createdNew;
                                            // The count starts at 1 with a maximum of 1, so a
                                            // newly created semaphore is free and only one holder
                                            // at a time gets past WaitOne; if the name already
                                            // exists, the existing semaphore is opened.
                                            var semaphore = new Semaphore(1, 1, systemLock, out createdNew, semaphoreSecurity);

                                            try {
                                                // Blocks with no timeout until the semaphore is
                                                // free.
                                                semaphore.WaitOne();
                                            } catch (AbandonedMutexException ex) {
                                                // This is logged and treated as acquired, so the
                                                // semaphore is still recorded as held below.
                                                GLog.Warning("Got AbandonedMutexException, continuing operation {0}", operation.Key);
                                                GLog.Warning(ex);
                                            }
                                            heldLocks.Add(new SystemLock(systemLock, semaphore));
                                        } catch (Exception ex) {
                                            // Any failure while creating or waiting leaves this
                                            // lock untaken and unrecorded, and the operation still
                                            // continues.
                                            GLog.Warning("Error getting mutex {0}, continuing operation {1} anyway.", systemLock, operation.Key);
                                            GLog.Warning(ex);
                                        }
                                    }
                                }
                                bool isCurrentStart;
                                // Rechecked under m_stateLock after the possibly long wait: the
                                // operation must still be running and this must be its latest
                                // start.
                                lock (m_stateLock) {
                                    object currentToken;
                                    isCurrentStart = IsOperationRunning(operation) &&
                                                     m_operationKeyToStartToken.TryGetValue(operation.Key, out currentToken) &&
                                                     currentToken == startToken;
                                    if (isCurrentStart) {
                                        m_operationKeyToHeldSystemLocks[operation.Key] = heldLocks;
                                    }
                                }
                                // A start that has been replaced hands back what it took and never
                                // calls OnContinue.
                                if (!isCurrentStart) {
                                    ReleaseHeldLocks(heldLocks);
                                    return;
                                }

                                GLog.Info("Continuing operation: {0}, with resources: {1}", operation.Key, operation.CurrentResourceLocks.StringJoin());
                                operation.OnContinue();
                            });
                            // Raised on the pass thread right after the worker is queued, so
                            // listeners may hear of the start before any semaphores are taken or
                            // OnContinue runs.
                            OnOperationIsRunningChanged(operation, true);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Detaches the handlers before taking the lock, then removes the Key from all three lists,
        /// where a Key that isn't present is simply skipped. A pass is then scheduled so that
        /// operations waiting on its locks can start.
        /// </summary>
        private void RemoveOperation(IGOperation operation) {
            operation.ResourceLocksChanged -= Operation_ResourceLocksChanged;
            operation.ProgressChanged -= Operation_ProgressChanged;
            operation.Finished -= Operation_Finished;
            lock (m_stateLock) {
                m_runningOperations.RemoveWhere(x => x.Key == operation.Key);
                m_requeuedOperations.RemoveWhere(x => x.Key == operation.Key);
                m_queuedOperations.RemoveWhere(x => x.Key == operation.Key);
            }
            CheckContinueOperationsAsync();
        }

        private void ReleaseSystemLocks(IGOperation operation) {
            using (new GLogScope(GLogLevel.Info)) {
                List<SystemLock> systemLocks;
                // TryRemove means each recorded set is released at most once, so a Finished event
                // after a cancel doesn't release the same semaphores twice.
                if (m_operationKeyToHeldSystemLocks.TryRemove(operation.Key, out systemLocks)) {
                    ReleaseHeldLocks(systemLocks);
                }
            }
        }

        private static void ReleaseHeldLocks(List<SystemLock> systemLocks) {
            // Each release is tried on its own, so a failure on one semaphore still lets the rest
            // be released.
            foreach (var systemLock in systemLocks) {
                try {
                    GLog.Info("Releasing system lock {0}", systemLock.Name);
                    systemLock.HeldSemaphore.Release();
                } catch (Exception ex) {
                    GLog.Warning("Failed to release semaphore.");
                    GLog.Warning(ex);
                }
            }
        }

        #region List<IGOperation> m_runningOperations
        /// <summary>
        /// Started operations, whose locks count as active in the overlap check; the pass adds
        /// entries, and finishing, cancelling or a lock change removes them.
        /// </summary>
        private List<IGOperation> m_runningOperations;
        #endregion

        #region List<IGOperation> m_requeuedOperations
        /// <summary>
        /// Operations that were interrupted and are queued
        /// </summary>
        private List<IGOperation> m_requeuedOperations;
        #endregion

        #region List<IGOperation> m_queuedOperations
        /// <summary>
        /// Operations that are queued for the first time
        /// </summary>
        private List<IGOperation> m_queuedOperations;
        #endregion

        #region Event Handlers

        #region void Operation_ResourceLocksChanged(IGOperation operation)
        private void Operation_ResourceLocksChanged(IGOperation operation) {
            // Called outside m_stateLock, so releasing semaphores never happens while holding
            // queue state. Released before the operation is requeued, so a pass already pending
            // cannot continue it and record its new locks under its Key first.
            ReleaseSystemLocks(operation);
            lock (m_stateLock) {
                // Only a running operation is moved; a queued one stays where it is, and the next
                // pass reads its new locks.
                if (IsOperationRunning(operation)) {
                    m_runningOperations.RemoveWhere(x => x.Key == operation.Key);
                    m_requeuedOperations.Add(operation);
                    OnOperationIsRunningChanged(operation, false);
                }
            }
            // Scheduled even when nothing moved, because the semaphores released above may free
            // waiting operations.
            CheckContinueOperationsAsync();
        }
        #endregion

        #region void Operation_ProgressChanged(IGOperation operation, IGOperationProgress progress)
        private void Operation_ProgressChanged(IGOperation operation, IGOperationProgress progress) {
            
        }
        #endregion

        #region void Operation_Finished(IGOperation operation, Exception error)
        /// <summary>
        /// Releases the semaphores first, then removes the operation, which schedules a pass that
        /// may start operations waiting on its locks, and last reports the operation as no longer
        /// running.
        /// </summary>
        private void Operation_Finished(IGOperation operation, Exception error) {
            ReleaseSystemLocks(operation);
            RemoveOperation(operation);
            OnOperationIsRunningChanged(operation, false);
        }
        #endregion

        #endregion

    }
}
