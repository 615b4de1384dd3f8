using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core.Mvvm;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Operation
{
    /// <summary>
    /// Contains the progress of a device operation
    /// </summary>
    public class DeviceOpProgress : NotifyOnUIThreadObservableObject, IDeviceOpProgress
    {
        /// <summary>
        /// Operations are visible unless explicitly hidden.
        /// </summary>
        bool m_isUserVisible = true;

        public DeviceOpProgress(GLogWriter logger = null)
        {
            // A null logger falls back to the shared GLog writer.
            m_logger = logger ?? GLog.Writer;
        }

        /// <summary>
        /// The type of operation
        /// </summary>
        public DeviceOpType Type
        {
            get { return m_type; }
            set { m_type = value; RaisePropertyChanged(() => Type); }
        }

        /// <summary>
        /// Internal use only, used by TrackingOperation to identify the operation.  Can be turned into something generic as the need arises.
        /// </summary>
        public string Key
        {
            get { return m_key; }
            set { m_key = value; RaisePropertyChanged(() => Key); }
        }

        /// <summary>
        /// Firendly display name for the operation
        /// </summary>
        public string DisplayName
        {
            get { return m_displayName; }
            set { m_displayName = value; RaisePropertyChanged(() => DisplayName); }
        }

        /// <summary>
        /// Friendly display description split at the lines
        /// </summary>
        public List<string> DisplayDescription
        {
            get { return m_displayDescription; }
            set { m_displayDescription = value; RaisePropertyChanged(() => DisplayDescription); }
        }

        /// <summary>
        /// Version number of the operation
        /// </summary>
        public string Version
        {
            get { return m_version; }
            set { m_version = value; RaisePropertyChanged(() => Version); }
        }

        /// <summary>
        /// Url of the eula
        /// </summary>
        public Uri EulaUrl
        {
            get { return m_eulaUrl; }
            set { m_eulaUrl = value; RaisePropertyChanged(() => EulaUrl); }
        }

        /// <summary>
        /// Completed percentage of the operation
        /// </summary>
        public double PercentComplete
        {
            // Floored for display, while the stored value keeps its fraction. For example, 99.7
            // reads as 99, so 100 shows only once the value reaches 100. The setter raises a
            // change even when the floored value stays the same.
            get { return Math.Floor(m_percentComplete); }
            set { m_percentComplete = value; RaisePropertyChanged(() => PercentComplete); }
        }

        /// <summary>
        /// Calculated transfer rate for the operation so far
        /// </summary>
        public double TransferRate
        {
            get { return m_transferRate; }
            set { m_transferRate = value; RaisePropertyChanged(() => TransferRate); }
        }

        /// <summary>
        /// Calculated notion of how much time is left for the operation
        /// </summary>
        public long TimeRemaining
        {
            get { return m_timeRemaining; }
            set { m_timeRemaining = value; RaisePropertyChanged(() => TimeRemaining); }
        }

        /// <summary>
        /// Actual bytes downloaded
        /// </summary>
        public long TotalDownloaded
        {
            get { return m_totalDownloaded; }
            set { m_totalDownloaded = value; RaisePropertyChanged(() => TotalDownloaded); }
        }

        /// <summary>
        /// Estimated download size
        /// </summary>
        public long TotalDownloadSize
        {
            get { return m_totalDownloadSize; }
            set { m_totalDownloadSize = value; RaisePropertyChanged(() => TotalDownloadSize); }
        }

        /// <summary>
        /// Actual bytes installed
        /// </summary>
        public long TotalInstalled
        {
            get { return m_totalInstalled; }
            set { m_totalInstalled = value; RaisePropertyChanged(() => TotalInstalled); }
        }

        /// <summary>
        /// Estimated install size
        /// </summary>
        public long TotalInstallSize
        {
            get { return m_totalInstallSize; }
            set { m_totalInstallSize = value; RaisePropertyChanged(() => TotalInstallSize); }
        }

        /// <summary>
        /// Settable phase for the operation
        /// <para>
        /// Is not settable if the Progress is the completed phase
        /// </para>
        /// </summary>
        public OperationPhase Phase
        {
            get { return m_phase; }
            set 
            {
                // Setting the same phase again is a no-op: nothing is logged and no notifications
                // are raised.
                if (m_phase == value)
                    return;

                m_phase = value; 
                
                m_logger.Info("OperationPhase: {0} for {1}", value.ToString(), Key);
                RaisePropertyChanged(() => Phase);
                // IsComplete and CanCancel are derived from Phase, so their notifications must
                // follow every phase change.
                RaisePropertyChanged(() => IsComplete);
                RaisePropertyChanged(() => CanCancel);
            }
        }

        /// <summary>
        /// Current barrier for the operation - will always be set, but will be None if we're not doing anything
        /// </summary>
        public OperationBarrier Barriers
        {
            get
            {
                return m_barriers;
            }
            set
            {
                if (m_barriers == value)
                    return;

                // This compares the old and new values, so it must run before m_barriers is
                // overwritten.
                UpdatePollForDevice(m_barriers, value);

                m_barriers = value;

                m_logger.Info("OperationBarriers: {0} for {1}", value.ToString(), Key);
                RaisePropertyChanged(() => Barriers);
            }
        }

        /// <summary>
        /// True when the operation requires some kind of user interaction to continue
        /// </summary>
        public bool RequiresUserAttention
        {
            get { return m_requiresUserAttention; }
            set { m_requiresUserAttention = value; RaisePropertyChanged(() => RequiresUserAttention); }
        }

        /// <summary>
        /// True if we must wait for the device to reconnect for the installation to proceed.
        /// </summary>
        public bool PollForDevice
        {
            get { return m_pollForDevice; }
            private set { m_pollForDevice = value; RaisePropertyChanged(() => PollForDevice); }
        }

        /// <summary>
        /// Error code for the operation
        /// </summary>
        public DeviceOpErrorCode ErrorCode
        {
            get { return m_errorCode; }
            set 
            {
                m_errorCode = value;

                RaisePropertyChanged(() => ErrorCode);
                // ErrorRequiresSupport is derived from ErrorCode and must be re-notified with it.
                RaisePropertyChanged(() => ErrorRequiresSupport);
            }
        }

        /// <summary>
        /// Returns true if the error code is not a user related issue
        /// </summary>
        public bool ErrorRequiresSupport
        {
            get
            {
                // Only None, Cancelled and WriteErrorBlocked count as user-side. Every other code,
                // including any added later, counts as requiring support.
                return ErrorCode != DeviceOpErrorCode.None
                    && ErrorCode != DeviceOpErrorCode.Cancelled
                    && ErrorCode != DeviceOpErrorCode.WriteErrorBlocked;
            }
        }

        /// <summary>
        /// Returns true if the operation can be cancelled
        /// </summary>
        public bool CanCancel
        {
            get
            {
                // An operation cannot be cancelled once complete, or while activating, backing up,
                // copying or finalizing.
                return !IsComplete
                    && !(Phase == OperationPhase.Activating)
                    && !(Phase == OperationPhase.Backup)
                    && !(Phase == OperationPhase.Copying)
                    && !(Phase == OperationPhase.Finalizing);
            }
        }

        /// <summary>
        /// True of the operation phase is no longer active AND there is no pending work left
        /// </summary>
        public bool IsComplete
        {
            get
            {
                // Canceled, Succeeded and Failed are the terminal phases. Any other phase is still
                // in progress.
                return Phase == OperationPhase.Canceled
                    || Phase == OperationPhase.Succeeded
                    || Phase == OperationPhase.Failed;
            }
        }

        /// <summary>
        /// A custom server error message
        /// </summary>
        public string CustomServerMessage
        {
            get { return m_customServerMessage; }
            set
            {
                m_customServerMessage = value;
                RaisePropertyChanged(() => CustomServerMessage);
            }
        }

        /// <summary>
        /// Value to determine if the operation should be hidden.
        /// </summary>
        public bool IsUserVisible
        { 
            get
            {
                return m_isUserVisible;
            }
            set
            {
                m_isUserVisible = value;
                RaisePropertyChanged(() => IsUserVisible);
            }
        }

        /// <summary>
        /// The operation needs an application restart
        /// </summary>
        public bool NeedsRestart
        {
            // Unlike the other properties, this raises no change notification. Bound views see a
            // new value only when they re-read it.
            get;
            set;
        }

        /// <summary>
        /// Reset progress from this operation
        /// </summary>
        internal void ResetProgress()
        {
            // Only rate-related figures are reset. The byte totals and sizes keep their values.
            PercentComplete = 0.0;
            TimeRemaining = 0;
            TransferRate = 0;
        }

        /// <summary>
        /// Updates PollForDevice when the waiting for device barrier changes.
        /// </summary>
        [Obsolete("remove this once PollForDevice is removed")]
        void UpdatePollForDevice(OperationBarrier oldBarriers, OperationBarrier newBarriers)
        {
            // XOR keeps only the flags that differ. For example, with old WaitingForDevice|X and
            // new WaitingForDevice, the XOR is X and PollForDevice is left unchanged.
            if ((oldBarriers ^ newBarriers).HasFlag(OperationBarrier.WaitingForDevice))
            {
                PollForDevice = newBarriers.HasFlag(OperationBarrier.WaitingForDevice);
            }
        }

        #region Fields

        readonly GLogWriter m_logger;

        DeviceOpType m_type;
        string m_key;
        string m_displayName;
        List<string> m_displayDescription;
        string m_version;
        Uri m_eulaUrl;
        double m_percentComplete;
        double m_transferRate;
        /// <summary>
        /// In seconds
        /// </summary>
        long m_timeRemaining;
        long m_totalDownloaded;
        long m_totalDownloadSize;
        long m_totalInstalled;
        long m_totalInstallSize;
        OperationPhase m_phase;
        OperationBarrier m_barriers;
        bool m_requiresUserAttention;
        bool m_pollForDevice;
        DeviceOpErrorCode m_errorCode;
        string m_customServerMessage;

        #endregion Fields
    }
}
