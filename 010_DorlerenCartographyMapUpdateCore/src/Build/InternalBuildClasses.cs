using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting;
using Dorleren.Cartography.MapUpdate.CoreService.EventReporting;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Collections;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.Rmu.MapImage;

namespace Dorleren.Cartography.MapUpdate.CoreService.Build
{
    #region Public Portion

    /// <summary>
    /// Carries the build that is about to start; raised from a thread-pool thread, not the thread
    /// that started the build.
    /// </summary>
    internal class BuildStartingEventArgs : EventArgs
    {
        public ICoreBuildable Build { get; set; }

        public BuildStartingEventArgs(ICoreBuildable build)
        {
            Build = build;
        }
    }

    /// <summary>
    /// Carries the build that has just finished, whether it succeeded, failed or was aborted;
    /// raised from a thread-pool thread.
    /// </summary>
    internal class BuildCompletedEventArgs : EventArgs
    {
        public ICoreBuildable Build { get; set; }

        public BuildCompletedEventArgs(ICoreBuildable build)
        {
            Build = build;
        }
    }

    /// <summary>
    /// Manages Map builds. Only one build may run at a time.
    /// </summary>
    internal sealed class CoreBuildManager : IGLoggable
    {
        #region Public

        #region Instance

        /// <summary>
        /// Gets the single CoreBuildManager instance.
        /// </summary>
        internal static CoreBuildManager Instance { get { return s_instance; } }

        #endregion

        #region BuildStarting

        /// <summary>
        /// Occurs when a build starts.
        /// </summary>
        internal event BuildStartingEventHandler BuildStarting;

        /// <summary>
        /// Notifies listeners that a build started.
        /// </summary>
        /// <param name="build"></param>
        private void OnBuildStarting(ICoreBuildable build)
        {
            GLog.Info("Build Starting {0}", build.Description);

            // Copying the delegate first means a listener unsubscribing between the null check and
            // the call cannot cause a null reference.
            BuildStartingEventHandler handler = BuildStarting;
            if (handler != null)
            {
                // Listeners run on a pool thread so a slow handler never holds m_stateLock, which
                // TryBuildNext holds while calling this.
                ThreadPool.QueueUserWorkItem(state => handler(this, new BuildStartingEventArgs(build)));
            }
        }

        #endregion

        #region BuildCompleted

        /// <summary>
        /// Occurs when a build has completed, regardless of success
        /// or failure.
        /// </summary>
        internal event BuildCompletedEventHandler BuildCompleted;

        /// <summary>
        /// Notifies listeners that a build completed.
        /// </summary>
        /// <param name="build"></param>
        private void OnBuildCompleted(ICoreBuildable build)
        {
            GLog.Info("Build Completed {0}", build.Description);

            BuildCompletedEventHandler handler = BuildCompleted;
            if (handler != null)
            {
                // Raised asynchronously so handlers never run inside the build thread's completion
                // path or block the next build.
                ThreadPool.QueueUserWorkItem(state => handler(this, new BuildCompletedEventArgs(build)));
            }
        }

        #endregion

        #endregion Public

        #region Internal

        #region Constructor

        /// <summary>
        /// Single instance constructor.
        /// </summary>
        static CoreBuildManager()
        {
            // The static constructor runs once per AppDomain, so Instance is created exactly once
            // and before first use.
            s_instance = new CoreBuildManager();
        }

        #endregion

        #region Internal Start

        // Used for thread synchronization
        private readonly object m_stateLock = new object();

        /// <summary>
        /// Private constructor for the CoreBuildManager.
        /// </summary>
        private CoreBuildManager()
        {
            // m_builds holds only waiting builds; the running one lives in m_operation and is
            // removed from this list when it starts.
            m_builds               = new List<ICoreBuildable>();
            m_isContentDirty       = new BoolMap<string>();
            // Null means no build is running; TryBuildNext starts a new build only while this is
            // null.
            m_operation            = null;
        }

        #endregion

        #region Log

        /// <summary>
        /// Emits a log of this instance.
        /// </summary>
        /// <param name="writer"></param>
        public void Log(GLogWriter writer)
        {
            writer.Log(m_operation, "m_operation");
            writer.Log(m_builds,    "m_builds");
        }

        #endregion

        #region Exposed Methods

        #region QueueBuild

        /// <summary>
        /// Adds a build to the build queue.
        /// </summary>
        /// <param name="build"></param>
        internal void QueueBuild(ICoreBuildable build)
        {
            // The Ok, active and already-queued checks and the Add must happen under one lock, or
            // two callers could queue the same build twice.
            lock (m_stateLock)
            {
                using (GLogScope scope = new GLogScope())
                {
                    scope.Log(build.Description, "Description");

                    // If the build is already completed, don't do it
                    if (build.BuildStatus.State == CoreBuildState.Complete)
                    {
                        scope.Log("This build is already complete.");
                        return;
                    }

                    // No building what's already being built
                    if (m_operation != null && build.Equals(m_operation.Build))
                    {
                        scope.Log("This build is already actively being built.");
                        return;
                    }

                    // Don't re-queue it if it's already queued
                    if (m_builds.Contains(build))
                    {
                        scope.Log("This build is already queued.");
                        return;
                    }

                    // Equality here and in Contains uses the build's Equals, so two distinct
                    // objects that compare equal count as one build.
                    m_builds.Add(build);
                    build.BuildStatus.State = CoreBuildState.Queued;
                    scope.Log("Added build to queue.");

                    // Starting is posted rather than run inline, so the caller returns at once and
                    // TryBuildNext takes the lock on its own thread.
                    PostTryBuildNext();
                }
            }
        }

        #endregion

        #region CancelBuild

        /// <summary>
        /// Removes a waiting build, or stops the running one and waits for its thread; if the build
        /// is in neither place, only a warning is logged.
        /// </summary>
        internal void CancelBuild(ICoreBuildable build)
        {
            lock (m_stateLock)
            {
                using (GLogScope scope = new GLogScope())
                {
                    scope.Log(build.Description, "Description");

                    // Is this build still queued?
                    if (m_builds.Contains(build))
                    {
                        scope.Log("Removing build from queue.");
                        m_builds.Remove(build);
                    }
                    // Is this build actively being built?
                    else if (m_operation != null && build.Equals(m_operation.Build))
                    {
                        scope.Log("This build is active. Canceling it.");
                        // Setting m_isCanceled before Join makes the build thread skip OnEnded
                        // unless it has already raised it.
                        m_operation.Cancel();
                        // Join runs while m_stateLock is held, so QueueBuild, CancelBuild and
                        // TryBuildNext all wait until the build thread exits.
                        m_operation.Join();
                        // An Ended already posted before Cancel finds another m_operation in
                        // BuildEnded and is ignored; the cancelled operation's end is handled here.
                        m_operation = null;
                        // A cancelled build may have left a partial image, so its content is
                        // marked dirty and the next build of this key rebuilds instead of reusing
                        // it.
                        m_isContentDirty.SetFlag(build.ContentKey, true);

                        PostTryBuildNext();
                    }
                    // Don't know any other situation that might occur where
                    // we are cancelling a build, but it would be completely harmless.
                    // No big exceptions. Just nothing is cancelled.
                    else
                    {
                        GLog.Warning("This build is neither active nor queued.");
                    }
                }
            }
        }

        #endregion

        #region SetDirty

        /// <summary>
        /// Marks the contents at this content key as dirty.
        /// </summary>
        /// <param name="contentKey"></param>
        internal void SetDirty(string contentKey)
        {
            // Not taken under m_stateLock; the flag is read when the next operation for this key
            // is created.
            m_isContentDirty.SetFlag(contentKey, true);
        }

        #endregion

        #endregion Exposed Methods

        #region PostTryBuildNext

        /// <summary>
        /// Asynchronously tries to make the next build.
        /// </summary>
        private void PostTryBuildNext()
        {
            GLog.Info("Posting PostTryBuildNext().");
            // Runs on the pool so callers holding m_stateLock, including BuildEnded, never start a
            // build inline.
            ThreadPool.QueueUserWorkItem(state => TryBuildNext());
        }

        #endregion

        #region TryBuildNext

        /// <summary>
        /// Tries to make the next build. If there are no queued builds
        /// and nothing is being built, this method returns without doing
        /// anything.
        /// </summary>
        private void TryBuildNext()
        {
            using (GLogScope scope = new GLogScope())
            {
                lock (m_stateLock)
                {
                    // Do we have an active build?
                    if (m_operation != null)
                    {
                        scope.Log("There is already an active build. The next build will start when the current one finishes.");
                        return;
                    }

                    // Do we have any builds queued?
                    ICoreBuildable build = m_builds.FirstOrDefault(x => x.BuildStatus.State == CoreBuildState.Queued);
                    if (build == null)
                    {
                        scope.Log("There are no queued builds.");
                        return;
                    }

                    // Start the next build.
                    CoreBuildOperation operation = new CoreBuildOperation(build, m_isContentDirty[build.ContentKey]);
                    m_operation = operation;
                    m_operation.Ended += success => BuildEnded(operation, success);
                    // Start comes before Remove, so if Start throws, the build stays in the queue.
                    m_operation.Start();
                    OnBuildStarting(build);
                    m_builds.Remove(build);
                }
            }
        }

        #endregion

        #region BuildEnded

        /// <summary>
        /// This is an event handler for CoreBuildOperationEndedEventHandler.
        /// It is a callback from the build operation thread, so it will not
        /// execute on GUI thread.
        /// </summary>
        /// <param name="operation">The operation that ended.</param>
        /// <param name="success">Was the build successful?</param>
        private void BuildEnded(CoreBuildOperation operation, bool success)
        {
            using (new GLogScope())
            {
                try
                {
                    // Runs on a pool thread posted by OnEnded, under m_stateLock. An operation
                    // that CancelBuild already replaced is ignored.
                    lock (m_stateLock)
                    {
                        if (m_operation != operation)
                        {
                            return;
                        }

                        ICoreBuildable build = m_operation.Build;
                        m_operation = null;

                        // Success clears the dirty flag so the next request may reuse the image;
                        // failure keeps it dirty so the next run rebuilds.
                        m_isContentDirty.SetFlag(build.ContentKey, ! success);
                        OnBuildCompleted(build);
                        PostTryBuildNext();
                    }
                }
                catch (Exception e)
                {
                    GLog.Error("Failed to process ended build operation.");
                    GLog.Error(e);
                }
            }
        }

        #endregion

        #endregion Internal

        #region Private

        #region Members

        // The singleton instance.
        private static readonly CoreBuildManager s_instance;

        // The list of queued builds
        private readonly List<ICoreBuildable> m_builds;

        // Map content keys to dirty/not dirty
        private BoolMap<string> m_isContentDirty;

        // The active build operation
        private CoreBuildOperation m_operation;

        #endregion Members

        #endregion Private
    }

    #endregion Public Portion
}
