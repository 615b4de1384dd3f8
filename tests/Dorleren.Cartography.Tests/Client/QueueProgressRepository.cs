/*
 * Test double for IUpdateRepository in which only CurrentQueueProgress holds state. Setting it
 * stores the value and then raises PropertyChanged with that property's name, so listeners react
 * as they would to a real queue change. Every other member reports an idle, empty repository that
 * never changes, and the status events drop their handlers, so PropertyChanged is the only event
 * that ever fires.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core.LanguagePacks;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Repositories;
using Dorleren.Cartography.MapUpdate.CoreLibrary;

namespace Dorleren.Cartography.Tests.Client
{
    /// <summary>
    /// An update repository with no updates whose current queue progress is set by the test, as
    /// UpdateRepository sets it (raising CurrentQueueProgress) when the current device's queue
    /// changes. The real one needs an attached device with an operation queue running its
    /// device operations.
    /// </summary>
    internal sealed class QueueProgressRepository : IUpdateRepository
    {
        /// <summary>
        /// Starts as null, so CurrentQueueProgress reads null until a test assigns it.
        /// </summary>
        private IOperationQueueProgress m_currentQueueProgress;

        public IOperationQueueProgress CurrentQueueProgress
        {
            get { return m_currentQueueProgress; }
            set
            {
                // The value is stored before the event is raised so a handler that reads
                // CurrentQueueProgress sees the new value; the event fires on every assignment,
                // including null or the same instance again.
                m_currentQueueProgress = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentQueueProgress)));
            }
        }

        /// <summary>
        /// These values are fixed (all Idle, no updates, no current operation), so no change
        /// notification is ever needed for them.
        /// </summary>
        public UpdateStatus MapAndSoftwareStatus => UpdateStatus.Idle;
        public string MapAndSoftwareFailureMessage => null;
        public UpdateStatus GarageStatus => UpdateStatus.Idle;
        public QueueStatus QueueStatus => QueueStatus.Idle;
        public bool HasImportantUpdates => false;
        public IEnumerable<CoreMapUpdateDto> MapUpdates => Enumerable.Empty<CoreMapUpdateDto>();
        public IEnumerable<CoreMapUpdateDto> MapReinstalls => Enumerable.Empty<CoreMapUpdateDto>();
        public IEnumerable<CoreMapUpdateDto> RejectedMaps => Enumerable.Empty<CoreMapUpdateDto>();
        public IEnumerable<CoreMapUpdateDto> MapsForSale => Enumerable.Empty<CoreMapUpdateDto>();
        public IEnumerable<CoreSoftwareUpdateDto> SoftwareRecommended => Enumerable.Empty<CoreSoftwareUpdateDto>();
        public IEnumerable<CoreSoftwareUpdateDto> SoftwareOptional => Enumerable.Empty<CoreSoftwareUpdateDto>();
        public IEnumerable<CoreSoftwareUpdateDto> SoftwareReinstalls => Enumerable.Empty<CoreSoftwareUpdateDto>();
        public IEnumerable<CoreAppsUpdateDto> AppsUpdates => Enumerable.Empty<CoreAppsUpdateDto>();
        public IEnumerable<CoreGarageUpdateDto> GarageUpdates => Enumerable.Empty<CoreGarageUpdateDto>();
        public IEnumerable<LanguagePack> LanguagePacks => Enumerable.Empty<LanguagePack>();
        public IEnumerable<IDeviceOpProgress> RunningOperations => Enumerable.Empty<IDeviceOpProgress>();
        public IDeviceOpProgress CurrentOperation => null;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Empty add and remove accessors discard subscriptions, so these events can never be
        /// raised.
        /// </summary>
        public event EventHandler MapAndSoftwareStatusChanged { add { } remove { } }
        public event EventHandler GarageStatusChanged { add { } remove { } }
        public event EventHandler QueueStatusChanged { add { } remove { } }
        public event EventHandler CurrentOperationChanged { add { } remove { } }

        /// <summary>
        /// Both checks do nothing, so no updates are ever found and no status changes follow.
        /// </summary>
        public void CheckForDeviceUpdates()
        {
        }

        public void CheckForGarageUpdates()
        {
        }
    }
}
