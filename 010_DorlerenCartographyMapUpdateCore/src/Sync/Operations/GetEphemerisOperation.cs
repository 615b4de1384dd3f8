/*
 * Fetches ephemeris data from the remote service and writes it to a device in two phases. Each
 * OnContinue call runs the current phase. A successful Download keeps the bytes, switches to
 * Transfer and raises ResourceLocksChanged, so the network lock gives way to this device's lock.
 * The operation then waits for another OnContinue call to run Transfer. Finished is raised once,
 * either when data is missing or on failure, or after the transfer completes.
 */
using System;
using System.Collections.Generic;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Operation;
using Dorleren.Cartography.MapUpdate.GLib.IO;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync.Operations
{
	public class GetEphemerisOperation : IGOperation
	{
		public enum OpPhase
		{
			Download,
			Transfer,
		}

		private CoreDevice m_device;
		private string m_devicePath;
		private byte[] m_ephemerisData;
		/// <summary>
		/// Starts in Download. Only a successful Download moves it to Transfer, and nothing moves
		/// it back.
		/// </summary>
		private OpPhase m_phase = OpPhase.Download;

		public string Key
		{
			get
			{
				return this.ContentKey;
			}
		}

		/// <summary>
		/// One key per device, so unit id 42 gives "GetEphemeris_42". Key returns this same value.
		/// </summary>
		public string ContentKey
		{
			get
			{
				return String.Format("GetEphemeris_{0}", m_device.UnitId);
			}
		}

		/// <summary>
		/// Rebuilt on every read from the current phase, so the result changes after Download
		/// switches phases.
		/// </summary>
		public List<string> CurrentResourceLocks
		{
			get
			{
				var result = new List<string>();

				switch (m_phase)
				{
					case OpPhase.Download:
						result.Add(CoreSyncManager.ResourceLock_Network);
						break;

					case OpPhase.Transfer:
						var transferToLock = String.Format(CoreSyncManager.ResourceLock_Device, m_device.UnitId);
						result.Add(transferToLock);
						break;
				}

				return result;
			}
		}

		/// <summary>
		/// No progress is reported, and ProgressChanged is never raised in this class.
		/// </summary>
		public IGOperationProgress Progress { get { return null; } }

		public OpPhase Phase { get { return m_phase; } }

		public event IGOperationResourceLocksChangedHandler ResourceLocksChanged;
		private void OnResourceLocksChanged()
		{
			var handler = ResourceLocksChanged;
			if (handler != null)
			{
				handler(this);
			}
		}

		public event IGOperationProgressHandler ProgressChanged;
		private void OnProgressChanged(IGOperationProgress progress)
		{
			var handler = ProgressChanged;
			if (handler != null)
			{
				handler(this, progress);
			}
		}

		public event IGOperationFinishedHandler Finished;
		private void OnFinished(Exception error = null)
		{
			var handler = Finished;
			if (handler != null)
			{
				handler(this, error);
			}
		}
		
		/// <summary>
		/// Computes the target path once, from the device's ephemeris data type: FilePath combined
		/// with "FileBase.FileExtension".
		/// </summary>
		public GetEphemerisOperation(CoreDevice device)
		{
			m_device = device;

			DeviceDataType ephemeris = CoreDevice_Ephemeris.EphemerisDataType(m_device);
			var fileName = string.Format("{0}.{1}", ephemeris.FileBase, ephemeris.FileExtension);
			m_devicePath = GPath.SafeCombine(ephemeris.FilePath, fileName);
		}

		public void OnContinue()
		{
			switch (m_phase)
			{
				case OpPhase.Download:
					Download();
					break;

				case OpPhase.Transfer:
					Transfer();
					break;
			}
		}

		public void OnCancel()
		{
		}
		
		private void Download()
		{
			using (var logScope = new GLogScope(GLogLevel.Information))
			{
				logScope.Log("{0} - Performing server request.", Key);

				try
				{
					// A null result finishes the operation with no error, leaving the phase at
					// Download.
					m_ephemerisData = CoreRemoteService.Instance.GetEphemerisData(m_device);
					if (m_ephemerisData == null)
					{
						GLog.Error("{0} - No ephemeris data found.", Key);
						OnFinished();
						return;
					}
				}
				catch (Exception e)
				{
					GLog.Error("{0} - Failed to get ephemeris data.", Key);
					GLog.Error(e);
					OnFinished(e);
					return;
				}

				// The phase is set before raising the event so that listeners reading
				// CurrentResourceLocks see the device lock.
				m_phase = OpPhase.Transfer;
				OnResourceLocksChanged();
			}
		}

		private void Transfer()
		{
			using (var logScope = new GLogScope(GLogLevel.Information))
			{
				// A detached device ends the operation with an InvalidOperationException instead
				// of attempting the copy.
				if (m_device.MountPoint == null)
				{
					logScope.Log("Device is not attached. Aborting operation: {0}", Key);
					OnFinished(new InvalidOperationException("Unable to transfer - device is not attached."));
					return;
				}

				logScope.Log("{0} - Beginning transfer.", Key);

				/* Prepare the transfer objects for the device */
				var transferObjects = new List<TransferObject>();
				// Sends the in-memory bytes as a single object to internal storage at the path
				// computed in the constructor.
				transferObjects.Add(TransferObject.CreateDataTransferObject(m_ephemerisData, m_devicePath, TransferObject.StorageLocation.Internal));

				/* Transfer the files to the device */
				try
				{
					CoreDeviceIO.Instance.TransferFilesToDevice(m_device.MountPoint, transferObjects, TransferProgress);
				}
				catch (Exception ex)
				{
					GLog.Error("Error copying ephemeris data to device");
					GLog.Error(ex);

					OnFinished(ex);
					return;
				}

				logScope.Log("{0} - Finished transferring.", Key);
				OnFinished();
			}
		}

		/// <summary>
		/// The callback ignores progress, so nothing is reported during the copy.
		/// </summary>
		private void TransferProgress(long bytesSent, long total)
		{
		}
	}
}
