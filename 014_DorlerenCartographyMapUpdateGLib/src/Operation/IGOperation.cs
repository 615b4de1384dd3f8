using System;
using System.Collections.Generic;

namespace Dorleren.Cartography.MapUpdate.GLib.Operation
{
    public delegate void IGOperationResourceLocksChangedHandler(IGOperation operation);
    public delegate void IGOperationProgressHandler(IGOperation operation, IGOperationProgress progress);
    public delegate void IGOperationFinishedHandler(IGOperation operation, Exception error);
    public delegate void OperationIsRunningChangedHandler(IGOperation operation, bool isRunning);

    /// <summary>
    /// Work run by GOperationQueue. The queue starts it (OnContinue) once none of its
    /// CurrentResourceLocks is held by a running operation, and it raises Finished when done.
    /// </summary>
    public interface IGOperation
    {
        /// <summary>
        /// Unique per operation: the queue holds one operation per key.
        /// </summary>
        string Key { get; }
        List<string> CurrentResourceLocks { get; }
        IGOperationProgress Progress { get; }

        event IGOperationResourceLocksChangedHandler ResourceLocksChanged;
        event IGOperationProgressHandler ProgressChanged;
        event IGOperationFinishedHandler Finished;

        void OnContinue();
        void OnCancel();
    }

    public interface IGOperationProgress
    {
        string Key { get; }
        /// <summary>
        /// Share done, 0 to 1.
        /// </summary>
        double Progress { get; }
        double SpeedKB { get; }
        long TotalKB { get; }
    }
}
