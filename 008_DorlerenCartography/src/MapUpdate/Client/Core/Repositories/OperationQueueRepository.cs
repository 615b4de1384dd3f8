using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Repositories
{
	/// <summary>
	/// Event Arguments for OperationQueueRepoChanged events.
	/// </summary>
	public class OperationQueueRepoChangedArgs : EventArgs
	{
		/// <summary>
		/// The operation queue that has been either added or removed.
		/// </summary>
		public OperationQueue Queue { get; private set; }

		/// <summary>
		/// OperationQueueRepoChangedArgs constructor
		/// </summary>
		/// <param name="queue">The new or removed operation queue</param>
		public OperationQueueRepoChangedArgs( OperationQueue queue )
		{
			Queue = queue;
		}
	}

	/// <summary>
	/// The OperationQueueRepository class maintains a repository of IOperationQueue objects, one for each known device clients can use
	/// to implement operations on that device.
	/// </summary>
	public class OperationQueueRepository : IOperationQueueRepository
	{
		/// <summary>
		/// For example, writer name "Client" and unit 42 give "Client.++Device++.42".
		/// </summary>
		const string DeviceLoggerTag = "{0}.++Device++.{1}";

		readonly object m_lock = new object();
		/// <summary>
		/// Keyed by unit id, so there is at most one queue per device. Guarded by m_lock.
		/// </summary>
		readonly Dictionary<long /*unitId*/, OperationQueue> m_opQueues;
		readonly IDeviceRepository m_deviceRepository;
		readonly IDeviceIO m_deviceIo;
		readonly CoreService m_coreService;
		readonly ElevatedInstallerProxy m_elevatedInstaller;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="deviceRepository"></param>
		/// <param name="coreService"></param>
		/// <param name="deviceIo"></param>
		public OperationQueueRepository( IDeviceRepository deviceRepository, CoreService coreService, IDeviceIO deviceIo )
		{
			GAssert.ArgumentIsNotNull( () => deviceRepository, nameof( deviceRepository ) );
			GAssert.ArgumentIsNotNull( () => coreService, nameof( coreService ) );
			GAssert.ArgumentIsNotNull( () => deviceIo, nameof( deviceIo ) );

			m_deviceRepository = deviceRepository;
			m_coreService = coreService;
			m_deviceIo = deviceIo;
			m_opQueues = new Dictionary<long, OperationQueue>();
			m_elevatedInstaller = new ElevatedInstallerProxy( coreService );

			// create OperationQueues for any already known devices
			foreach( var device in deviceRepository.AllDevices )
			{
				var devLog = new GLogWriter( string.Format( DeviceLoggerTag, GLog.Writer.Name, device.UnitID ) );
				OperationQueue queue = new OperationQueue( device.UnitID, m_deviceIo, m_deviceRepository, m_coreService, m_elevatedInstaller, devLog );
				queue.UpdateDevice( device );
				// Add throws ArgumentException if AllDevices yields the same unit id twice.
				m_opQueues.Add( device.UnitID, queue );
				if( device.IsConnected )
				{
					// Queues built here are never announced through QueueAdded, because listeners
					// cannot subscribe before construction ends.
					queue.QueueDeviceAttachedOperations( device );
				}
			}

			deviceRepository.DeviceAttached += DeviceRepositoryOnDeviceAttached;
			deviceRepository.DeviceDetached += DeviceRepositoryOnDeviceDetached;
			deviceRepository.DeviceForgotten += DeviceRepositoryOnDeviceForgotten;
		}

		/// <summary>
		/// Get a read-only collection of the operation queues in the repository.
		/// </summary>
		public IEnumerable<IOperationQueue> AllOperationQueues
		{
			get
			{
				lock( m_lock )
				{
					// The copy is taken under the lock, so callers can enumerate it while handlers
					// change the dictionary.
					IList<IOperationQueue> queues = m_opQueues.Values.Cast<IOperationQueue>().ToList();
					return new ReadOnlyCollection<IOperationQueue>( queues );
				}
			}
		}

		/// <summary>
		/// Event: an OperationQueue has been added
		/// </summary>
		public event EventHandler<OperationQueueRepoChangedArgs> QueueAdded;

		/// <summary>
		/// Event: an OperationQueue has been removed
		/// </summary>
		public event EventHandler<OperationQueueRepoChangedArgs> QueueRemoved;

		/// <summary>
		/// Dipose of the repository.
		/// </summary>
		public void Dispose()
		{
			// Only detaches from the device repository; existing queues are left as they are.
			m_deviceRepository.DeviceAttached -= DeviceRepositoryOnDeviceAttached;
			m_deviceRepository.DeviceDetached -= DeviceRepositoryOnDeviceDetached;
			m_deviceRepository.DeviceForgotten -= DeviceRepositoryOnDeviceForgotten;
		}

		/// <summary>
		/// Get the OperationQueue for a particular device by unit id.
		/// </summary>
		/// <param name="unitId">The unit id of the device</param>
		/// <returns>IOperationQueue instance</returns>
		public IOperationQueue GetOperationQueue( long unitId )
		{
			lock( m_lock )
			{
				return m_opQueues.ContainsKey( unitId ) ? m_opQueues[unitId] : null;
			}
		}

		void DeviceRepositoryOnDeviceAttached( object sender, KnownDeviceEventArgs e )
		{
			var device = e.Device;
			OperationQueue queue = null;

			lock( m_lock )
			{
				// A device that already has a queue only gets its state refreshed. Attached
				// operations are queued only for a newly created queue.
				if( m_opQueues.ContainsKey( device.UnitID ) )
				{
					m_opQueues[device.UnitID].UpdateDevice( device );
				}
				else
				{
					var devLog = new GLogWriter( string.Format( DeviceLoggerTag, GLog.Writer.Name, device.UnitID ) );
					queue = new OperationQueue( device.UnitID, m_deviceIo, m_deviceRepository, m_coreService, m_elevatedInstaller, devLog );
					queue.UpdateDevice( device );
					m_opQueues.Add( device.UnitID, queue );
				}
			}

			// The event and queuing run outside the lock, so handlers can call back into the
			// repository. Listeners hear of the queue before its first operations are queued.
			if( queue != null )
			{
				// A local copy keeps an unsubscribe between the check and the call from leaving a
				// null delegate.
				EventHandler<OperationQueueRepoChangedArgs> queueAdded = QueueAdded;
				if( queueAdded != null )
				{
					queueAdded( this, new OperationQueueRepoChangedArgs( queue ) );
				}
				queue.QueueDeviceAttachedOperations( device );
			}
		}

		void DeviceRepositoryOnDeviceDetached( object sender, KnownDeviceEventArgs e )
		{
			var device = e.Device;

			lock( m_lock )
			{
				// A detach for a unit id with no queue is ignored.
				if( m_opQueues.ContainsKey( device.UnitID ) )
				{
					m_opQueues[ device.UnitID ].UpdateDevice( device );
				}
			}
		}

		void DeviceRepositoryOnDeviceForgotten( object sender, KnownDeviceEventArgs e )
		{
			var device = e.Device;
			OperationQueue queue = null;
			lock( m_lock )
			{
				// Assumes the device still has a queue; an unknown unit id throws
				// KeyNotFoundException here, and then nothing is removed or raised.
				queue = m_opQueues[device.UnitID];
				queue.CleanUp(); // Cancels operations and releases sub-resources.
				// Removal follows CleanUp under the same lock, so GetOperationQueue never hands
				// out a queue that is being cleaned up.
				m_opQueues.Remove( device.UnitID );
			}
			EventHandler<OperationQueueRepoChangedArgs> queueRemoved = QueueRemoved;

			// Better to snapshot our queue reference rather than moving the event-handler call inside the lock.
			// Being as 'queue' could technically be null, we have one last check to make sure there's no NullReferenceExceptions.
			if( queue != null && queueRemoved != null )
			{
				queueRemoved( this, new OperationQueueRepoChangedArgs( queue ) );
			}
		}
	}
}
