using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.Device.IO;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Operation
{
	/// <summary>
	/// Sample operation: it downloads a file to the temp folder, waits for access permission and a
	/// connected device, copies the file, then raises OperationComplete once with the final phase.
	/// </summary>
	public class ExampleOperation : IDeviceOperation
	{
		/// <summary>
		/// HTTP url of temporary file to transfer.
		/// <para/>
		/// This file will not exist, but the url will download something.
		/// </summary>
		static readonly Uri DownloadUrl = new Uri("https://files.example/fake_data.abc");

		/// <summary>
		/// Path to a temporary file to use as the download destination.
		/// </summary>
		static readonly string LocalFilePath = Path.Combine(Path.GetTempPath(), "fake_data.abc");

		/// <summary>
		/// The device path to the file we're transfering.  This is fake, we're not going to transfer the downloaded file.
		/// </summary>
		const string DeviceFilePath = @"/fake_data.abc";

		readonly DeviceOpProgress m_progress;

		/// <summary>
		/// Signalled while the device is connected. The initial state follows device.IsConnected at
		/// construction.
		/// </summary>
		readonly ManualResetEventSlim m_deviceAttached;

		/// <summary>
		/// Progress for this operation.
		/// </summary>
        public IDeviceOpProgress Progress
        {
            get { return m_progress; }
        }

		/// <summary>
		/// Returns false because this operation is not hidden.
		/// </summary>
		public bool Hidden
		{
			get { return false; }
		}

		/// <summary>
		/// Always returns true since this operation is not in an outdated, or sticky state.
		/// </summary>
		public bool Sticky
		{
			get { return true; }
		}

		/// <summary>
		/// Gets the unit ID of the device.
		/// </summary>
		public long UnitID
		{
			get { return Device.UnitID; }
		}

		bool Started { get; set; }
		IDeviceIO DeviceIO { get; set; }
		IClientDevice Device { get; set; }
		CancellationTokenSource CancelSource { get; set; }
		ManualResetEventSlim AccessAllowed { get; set; }
		WebClient Service { get; set; }

		/// <summary>
		/// Determines if the operation needs ot take a lock with dorleren connect.
		/// </summary>
		public bool NeedsCrossProcessLock { get { return Device.IsSupportedByConnect; } }

		/// <summary>
		/// An operation complete handler.
		/// <para/>
		/// This handler is invoked when the operation either fails, succeeds, or is cancelled.
		/// </summary>
		public event EventHandler<OperationCompleteArgs> OperationComplete;

		/// <summary>
		/// Constructs an example operation.
		/// <para/>
		/// This operation will transfer a file to the device.
		/// </summary>
		/// <param name="device">Device to transfer a file to.</param>
		/// <param name="deviceIO">Architecture used for device file system access.</param>
		/// <param name="service">Web service to use for downloading.</param>
		public ExampleOperation(IClientDevice device, IDeviceIO deviceIO, WebClient service)
		{
			GAssert.ArgumentIsNotNull(() => device);
			GAssert.ArgumentIsNotNull(() => deviceIO);
			GAssert.ArgumentIsNotNull(() => service);

			Device = device;
			DeviceIO = deviceIO;
			Service = service;

			//The progress is usually only written by the package itself, but it's ok to write here
			//because nothing else is writing.
			m_progress = new DeviceOpProgress 
			{ 
				//UI friendly name for the operation
				DisplayName = "Example Operation",

				//(optional) description lines to display in the UI
				DisplayDescription = new List<string> { "This is an example operation." }
			};

			//This event is used to signal whether the device is available to recieve our file.
			//We need this event because the first thing we do is download the file which may take a while.
			AccessAllowed = new ManualResetEventSlim();

			//This event is used to trigger the transfer when the device is connected.  This allows the user
			//to start the transfer before the device is actually attached.
			m_deviceAttached = new ManualResetEventSlim(device.IsConnected);

			CancelSource = new CancellationTokenSource();
		}

		/// <summary>
		/// Starts this operation processing.
		/// <para/>
		/// An operation cannot be restarted, or started more than once.
		/// </summary>
		public void Start()
		{
			// Start may be called only once. A second call throws.
			if (Started)
				throw new InvalidOperationException("operation has already been started");

			Started = true;

			//Give the Http request to a separate thread
			Task.Factory.StartNew(() =>
			{
				//If the service exists (it normally does), use it to download our file
				if (null != Service)
				{
					// Blocks this worker thread. Cancel is not observed until the download returns
					// and the waits below begin.
					try
					{
						Service.DownloadFile(DownloadUrl, LocalFilePath);
					}
					catch (WebException)
					{
						OnOperationComplete(OperationPhase.Failed);
						return;
					}
				}

				//Transfer the file when the developer allows this operation to begin
				AwaitAndTransfer();
			});
		}

		/// <summary>
		/// Allows this operation to access the device.
		/// <para/>
		/// This method must be called for the operation to begin transfering it's file.
		/// </summary>
		public void AllowDeviceAccess()
		{
			// The event stays set, so repeated calls have no further effect. Calling before Start
			// is allowed.
			AccessAllowed.Set();
		}

		//---------------------------------------------------
		/// <summary>
		/// Cancels this operation.
		/// <para/>
		/// A cancelled operation can not be restarted.  When an operation is cancelled, the <see cref="OperationComplete"/> event will fire.
		/// </summary>
		public void Cancel()
		{
			// This only signals the token. Completion is reported from the worker when a wait
			// observes it. Once the transfer has begun, the token is not checked.
			CancelSource.Cancel();
		}
		//---------------------------------------------------
		/// <summary>
		/// Disposes this operation.
		/// <para/>
		/// This is a handy method to delete any operation dependent resources.
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// Waits for the AccessAllowed event and then transfers the downloaded file to the device.  This method is run from
		/// an external thread because at the very least it needs to wait to continue.
		/// </summary>
		private void AwaitAndTransfer()
		{
			try
			{
				//These calls block until the condition is met, or Cancel is called
				AccessAllowed.Wait(CancelSource.Token);
				// Access permission is awaited first, then the device connection. Both must be
				// signalled before the transfer starts.
				m_deviceAttached.Wait(CancelSource.Token);
			}
			catch (OperationCanceledException)
			{
				//We just eat cancelled exceptions specifically here.
				OnOperationComplete(OperationPhase.Canceled);
				return;
			}

			//If we didn't cancel, assume success
			var phase = OperationPhase.Succeeded;

			// None means the transfer succeeded. Any other code marks the operation failed and is
			// stored on the progress.
			DeviceOpErrorCode errorCode = TryTransfer();
			if (errorCode != DeviceOpErrorCode.None)
			{
				phase = OperationPhase.Failed;
				m_progress.ErrorCode = errorCode;
			}

			OnOperationComplete(phase);
		}

		/// <summary>
		/// This callback is used to inform the progress object that progress has been made with this
		/// transfer.
		/// </summary>
		/// <param name="bytesSent">Bytes sent so far for this file.</param>
		/// <param name="total">Total size of this file.</param>
		void TransferProgress(long bytesSent, long total)
		{
			if (total > 0)
			{
				// For example, 512 of 2048 bytes gives 25.0. A non-positive total leaves the
				// percentage unchanged and avoids dividing by zero.
				m_progress.PercentComplete = (double)bytesSent / (double)total * 100.0;
			}
		}

		/// <summary>
		/// Try to transfer the fake file to the device.
		/// </summary>
		/// <returns>device op error if an issue was encountered</returns>
		DeviceOpErrorCode TryTransfer()
		{
			var transfer = TransferObject.CreateFileTransferObject(LocalFilePath, DeviceFilePath, TransferObject.StorageLocation.Internal);

			var errorCode = DeviceOpErrorCode.None;
			try
			{
				DeviceIO.TransferFileToDevice(Device.MountPoint, transfer, TransferProgress);
			}
			catch (FileNotFoundException)
			{
				// FileNotFoundException and DirectoryNotFoundException derive from IOException, so
				// they must be caught before it. Exceptions of other types propagate out of
				// TryTransfer.
				errorCode = DeviceOpErrorCode.WriteErrorFileNotFound;
			}
			catch (DirectoryNotFoundException)
			{
				errorCode = DeviceOpErrorCode.WriteErrorDirectoryNotFound;
			}
			catch (IOException)
			{
				errorCode = DeviceOpErrorCode.WriteError;
			}

			return errorCode;
		}

		/// <summary>
		/// Image the device is attached or not.
		/// </summary>
		/// <param name="device">Device to update.  Must be the same unit id as this operation.</param>
		public void UpdateDevice(IClientDevice device)
		{
			// Only connect and disconnect transitions touch the event. A transfer waiting on it
			// starts as soon as the device is attached.
			if (device.IsConnected && !m_deviceAttached.IsSet)
			{
				//We only set this event if the device is available when it's connected.
				//This gives the user an opportunity to start the operation before device connect.
				//The same idea applies to disconnect.
				m_deviceAttached.Set();
			}
			else if (!device.IsConnected && m_deviceAttached.IsSet)
			{
				// A reset event makes a pending wait block again until the device reconnects.
				m_deviceAttached.Reset();
			}
		}

		/// <summary>
		/// Internal method to notify doing operation complete to our UI.
		/// </summary>
		/// <param name="phase">Phase the operation completed in.</param>
		void OnOperationComplete(OperationPhase phase)
		{
			//Clear our barrier and set the phase.
			m_progress.Barriers = OperationBarrier.None;
			// Barriers are cleared before the terminal phase is set, so observers of the final
			// phase see no barrier.
			m_progress.Phase = phase;

			//Do any cleanup that's needed.  Just delete the file.
			if (phase == OperationPhase.Canceled)
			{
				// The temp file is deleted only on cancel. After success or failure it stays in
				// place.
				File.Delete(LocalFilePath);
			}

			//Send out the event.
			var handler = OperationComplete;
			// The delegate is copied to a local so an unsubscribe between the null check and the
			// call cannot leave it null.
			if (null != handler)
				handler(this, new OperationCompleteArgs(Progress));
		}
	}
}
