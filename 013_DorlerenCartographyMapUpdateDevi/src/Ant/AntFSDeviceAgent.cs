/*
 * Exposes an ANT-FS device through the device-agent interface: internal file paths are decimal
 * file indexes from the device directory, while SD-card members return empty results, false, zero
 * or throw. The directory is downloaded through AntManager on first need and cached in m_dir. File
 * downloads and filtered listing clear the cache, and deletes remove one entry from it, so later
 * lookups see current data. Uploads read the source bytes, ask the manager to create a file slot
 * using the cached directory, then upload. A polling timer turns manager transfer status into
 * progress callbacks while a blocking download or upload runs.
 */
using Dorleren.Cartography.MapUpdate.GLib.Extensions;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Timers;
	using ANT_Managed_Library;
	using ANT_Managed_Library.ANTFS;

	/// <summary>
	/// ANT-FS based device agent.
	/// </summary>
	class AntFSDeviceAgent : IDeviceAgent
	{
		/// <summary>
		/// ANT-FS data type of FIT files.
		/// </summary>
		private const int FitFileDataType = 128;

		/// <summary>
		/// Passed to each AntManager call so that every request targets this one device.
		/// </summary>
		private readonly uint m_deviceID;
		private readonly AntManager m_manager;
		/// <summary>
		/// Cached device directory; null means the next GetDirectory call downloads it again.
		/// </summary>
		private ANTFS_Directory m_dir;

		/// <summary>
		/// Whether or not to create a new connection to ANT+ Device.   We need to delete pairings after deleting user profile file so
		/// we need to remount the ANT+ each time so that old AB request will fail.
		/// </summary>
		public bool RemountSD { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="AntFSDeviceAgent"/> class.
		/// </summary>
		public AntFSDeviceAgent(uint deviceID, AntManager antManager)
		{
			GAssert.ArgumentIsNotNull(() => antManager, "antManager");
			m_manager = antManager;
			m_deviceID = deviceID;
		}

		#region IDeviceAgent Members

		public IEnumerable<string> EnumerateInternal(string path, bool recursive, ProgressDelegate progress)
		{
			// An empty path lists every index in the cached directory, while any other path forces
			// a fresh download and filters it by path.
			if (string.IsNullOrEmpty(path))
			{
				List<ushort> allFileIndexes = GetDirectory().GetAllIndexes();
				return allFileIndexes.Select(x => x.ToString(CultureInfo.InvariantCulture));
			}

			// Dropping the cache first makes the filter run against the device's current directory
			// instead of a possibly stale copy.
			ClearDirectory();
			IEnumerable<ushort> directory = AntManager.FilterDirectory(GetDirectory(), path);
			return directory.Select(x => x.ToString(CultureInfo.InvariantCulture));
		}

		public IEnumerable<string> EnumerateSD(string path, bool recursive)
		{
			return Enumerable.Empty<string>();
		}

		public IEnumerable<string> EnumerateDirectoriesInternal(string path, bool recursive)
		{
			return Enumerable.Empty<string>();
		}

		public IEnumerable<string> EnumerateDirectoriesSD(string path, bool recursive)
		{
			return Enumerable.Empty<string>();
		}

		public long TotalInternalCapacity()
		{
			return 0;
		}

		public long TotalSDCapacity()
		{
			return 0;
		}

		public long FreeInternalSpace()
		{
			return 0;
		}

		public long FreeSDSpace()
		{
			return 0;
		}

		public long FileSizeInternal(string path)
		{
			ushort fileIndex;
			// The path must be the decimal index, for example "12" gives index 12, while "abc" or
			// "70000" (above the ushort range) fail and throw here.
			if (!ushort.TryParse(path, out fileIndex))
			{
				throw new IOException(string.Format("Invalid file path: {0}", path));
			}

			ANTFS_Directory dir = GetDirectory();
			// A parsable index that the directory does not contain is reported as a missing file
			// rather than passed on to GetFileSize.
			if (dir.GetAllIndexes().All((idx) => idx != fileIndex))
			{
				throw new FileNotFoundException(path);
			}

			return dir.GetFileSize(fileIndex);
		}

		public long FileSizeSD(string path)
		{
			throw new FileNotFoundException();
		}

		public bool FileExistsInternal(string path)
		{
			ushort fileIndex;
			if (!ushort.TryParse(path, out fileIndex))
			{
				return false;
			}

			// Unlike FileSizeInternal, an unparsable path yields false instead of an exception.
			return GetDirectory().GetAllIndexes().Any((idx) => idx == fileIndex);
		}

		public bool FileExistsSD(string path)
		{
			return false;
		}

		public void RefreshSD()
		{
		}

		public bool DirectoryExistsInternal(string path)
		{
			// Only the root exists: null, empty, or a single platform separator character such as
			// "/".
			return string.IsNullOrEmpty(path) ||
				   path == Path.DirectorySeparatorChar.ToString(CultureInfo.InvariantCulture) ||
				   path == Path.AltDirectorySeparatorChar.ToString(CultureInfo.InvariantCulture);
		}

		public bool DirectoryExistsSD(string path)
		{
			return false;
		}

		public void TransferFilesToDevice(List<TransferObject> transferObjects, ProgressDelegate progressDelegate)
		{
			// Progress is measured against the sum of all source sizes; for files of 100 and 300
			// bytes the total is 400, and after the first file the cumulative offset becomes 100,
			// so the second file's partial progress is added on top of it.
			ProgressTransporter overall = new ProgressTransporter(progressDelegate, transferObjects.Sum(x => x.GetSourceSize()));
			foreach (TransferObject transferObject in transferObjects)
			{
				WriteFileToDevice(transferObject, overall);
				overall.IncreaseCumulative(transferObject.GetSourceSize());
			}
		}

		public string TransferFileToDevice(TransferObject transferObject, ProgressDelegate progressDelegate)
		{
			GAssert.ArgumentIsNotNull(() => transferObject, "transferObject");
			// Only internal storage can receive files, so an SD destination is rejected before
			// anything is read.
			if (transferObject.Location == TransferObject.StorageLocation.Sd)
			{
				throw new DirectoryNotFoundException(transferObject.DestinationPath);
			}

			ProgressTransporter transport = new ProgressTransporter(progressDelegate, transferObject.GetSourceSize());
			return WriteFileToDevice(transferObject, transport);
		}
		
		public void DeleteFileInternal(string path)
		{
			ushort fileIndex;
			if (!ushort.TryParse(path, out fileIndex))
			{
				throw new IOException(string.Format("Could not find file at path {0}.", path));
			}

			// Flags are logged only from an already cached entry, so logging never triggers a
			// directory download.
			if (m_dir != null)
			{
				GLog.Debug("Deleting file {0}. File permissions: {1}", fileIndex, ANTFS_Directory.ParseFlags(m_dir.GetEntry(fileIndex).GeneralFlags));
			}

			AntResponse response = m_manager.Erase(m_deviceID, fileIndex);
			if (response.Code != ANTFS_HostChannel.Response.ERASE_COMPLETE)
			{
				throw new IOException(AntLog.Response("Failed to erase file.", response, m_deviceID));
			}

			// Removing the erased entry keeps the cache consistent with the device without
			// downloading the directory again.
			if (m_dir != null)
			{
				m_dir.ForceDeleteEntry(fileIndex);
			}
		}

		public void DeleteFileSD(string path)
		{
		}

		public void DeleteDirectoryInternal(string path)
		{
		}

		public void DeleteDirectorySD(string path)
		{
		}

		public bool CanRestartDevice()
		{
			return false;
		}

		public void RestartDevice()
		{
			throw new NotSupportedException("Can't programmatically restart ANTFS device");
		}

		public bool CanFactoryReset()
		{
			return true;
		}

		public void FactoryReset()
		{
			m_manager.FactoryReset(m_deviceID);
		}

		public Stream ReadFileInternal(string path, ProgressDelegate pd)
		{
			ushort fileIndex;
			if (!ushort.TryParse(path, out fileIndex))
			{
				throw new IOException("Invalid file name.");
			}

			// The total starts at 0 because the file size is unknown here; the polling timer,
			// created with needsTotal true, replaces it with the length the manager reports.
			ProgressTransporter progress = new ProgressTransporter(pd, 0);

			AntResponse response;
			// Disposing the timer when the blocking Download call returns ends the status polling.
			using (StartProgress(progress, m_manager.GetDownloadStatus, true))
			{
				GLog.Debug("Downloading file from device {0} at index {1}.", m_deviceID, fileIndex);
				response = m_manager.Download(m_deviceID, fileIndex);
			}

			// DOWNLOAD_RESPONSE_NO_DATA is the only code accepted as success; any other code is
			// logged and thrown as an IOException.
			if (response.Code != ANTFS_HostChannel.Response.DOWNLOAD_RESPONSE_NO_DATA)
			{
				throw new IOException(AntLog.Response("Download failed.", response, m_deviceID));
			}

			// On-Device entries are last updated whenever we upload or download, so clearing the directory
			// will force it to be refreshed on the next file attribute pull.

			ClearDirectory();
			return new MemoryStream(response.TransferData);
		}

		public Stream ReadFileSD(string path)
		{
			return Stream.Null;
		}

		public bool Authenticate(string clientName)
		{
			return m_manager.AuthenticateDevice(m_deviceID, clientName);
		}

		public bool NeedsAuthentication()
		{
			return true;
		}

		public IOFileAttributes GetFileAttributesInternal(string path)
		{
			ushort index;
			if (!ushort.TryParse(path, out index))
			{
				GLog.Warning("File path {0} is invalid.", path);
				return null;
			}

			ANTFS_Directory dir = GetDirectory();
			if (dir.GetAllIndexes().All(idx => idx != index))
			{
				GLog.Warning("File path {0} was not found.", path);
				return null;
			}

			ANTFS_Directory.Entry entry = dir.GetEntry(index);
			// The entry timestamp is in whole seconds; for example, 3600 becomes 3600 * 10,000,000
			// ticks, one hour past the epoch that FromDorlerenTime applies.
			long ticks = entry.TimeStamp * TimeSpan.TicksPerSecond;
			TimeSpan time = new TimeSpan(ticks);
			DateTime timestamp = time.FromDorlerenTime();
			// Only FIT files (data type 128) that are readable and not archived are reported
			// read-only; every other entry gets false.
			bool readOnly = entry.FileDataType == FitFileDataType &&
							ANTFS_Directory.IsFileReadable(entry) && !ANTFS_Directory.IsFileArchived(entry);
			return new IOFileAttributes(timestamp, readOnly, entry.FileNumber, entry.FileDataType, entry.FileSubType);
		}

		public IOFileAttributes GetFileAttributesSD(string path)
		{
			return null;
		}
		#endregion

		/// <summary>
		/// The directory is downloaded lazily. m_dir is assigned only after parsing succeeds, so a
		/// failed response or a parse error leaves it null and the next call tries again.
		/// </summary>
		private ANTFS_Directory GetDirectory()
		{
			if (m_dir != null)
			{
				return m_dir;
			}

			AntResponse response = m_manager.DownloadDirectory(m_deviceID);
			if (response.Code != ANTFS_HostChannel.Response.DOWNLOAD_RESPONSE_NO_DATA)
			{
				throw new IOException(AntLog.Response("Could not download directory.", response, m_deviceID));
			}

			try
			{
				m_dir = new ANTFS_Directory(response.TransferData);
			}
			catch (ANT_Exception e)
			{
				throw new IOException(AntLog.Exception("Failed to create ANTFS_Directory.", e, null));
			}

			return m_dir;
		}

		private void ClearDirectory()
		{
			m_dir = null;
		}

		private string WriteFileToDevice(TransferObject transferObject, ProgressTransporter transporter)
		{
			// Open source file
			byte[] data = GetByteArray(transferObject);

			uint fileSize = (uint)data.Length;

			// Create the file and prepare for the upload
			string filePath = transferObject.DestinationPath;
			if (filePath == null)
			{
				throw new IOException("Destination path can not be empty.");
			}

			// The directory is passed so the manager can choose the file slot; the returned index
			// becomes the path this method returns.
			ushort fileIndex = m_manager.CreateFile(m_deviceID, filePath, fileSize, GetDirectory());

			AntResponse response;
			using (StartProgress(transporter, m_manager.GetUploadStatus, false))
			{
				GLog.Debug("Uploading file to device {0}.", m_deviceID);
				response = m_manager.Upload(m_deviceID, fileIndex, filePath, data);
			}

			if (response.Code != ANTFS_HostChannel.Response.UPLOAD_COMPLETE)
			{
				throw new IOException(AntLog.Response("Error during write stage of file upload.", response, m_deviceID));
			}

			return fileIndex.ToString(CultureInfo.InvariantCulture);
		}

		private static byte[] GetByteArray(TransferObject transfer)
		{
			// In-memory data is returned as is, with no size check.
			if (transfer.Type == TransferObject.SourceType.Data)
			{
				return transfer.SourceData;
			}

			if (!System.IO.File.Exists(transfer.SourcePath))
			{
				throw new FileNotFoundException(string.Format("Source file not found: {0}", transfer.SourcePath), transfer.SourcePath);
			}

			FileInfo info = new FileInfo(transfer.SourcePath);
			long fileSize = info.Length;

			// Max file size supported by ANT-FS is 4095 megabytes.
			if (fileSize > uint.MaxValue)
			{
				// The size is shown in whole megabytes by dividing twice by 1024; for example
				// 5,368,709,120 bytes is reported as 5120 MB.
				throw new IOException(
					string.Format("Source file is too large. Size {0} MB - Max Size {1} MB", fileSize / 1024 / 1024, 4095u));
			}

			using (FileStream input = new FileStream(transfer.SourcePath, FileMode.Open, FileAccess.Read))
			using (BinaryReader reader = new BinaryReader(input))
			{
				return reader.ReadBytes((int)fileSize);
			}
		}

		/// <summary>
		/// Starts a 250 ms timer that polls the given status function for this device and forwards
		/// byte progress to the transporter. The caller must dispose the returned timer to stop
		/// polling.
		/// </summary>
		private Timer StartProgress(ProgressTransporter transport,
			Func<uint, TransferStatus> onProgress,
			bool needsTotal)
		{
			Timer timer = new Timer(250.0);
			timer.Elapsed += (param0, param1) =>
				{
					// Without a delegate there is nobody to notify, so the manager is not queried
					// at all.
					if (!transport.HasDelegate)
					{
						return;
					}

					TransferStatus status = onProgress(m_deviceID);

					// A null status skips this tick; polling continues on the next one.
					if (status == null)
					{
						GLog.Verbose("ANT transfer status is null.");
						return;
					}

					if (needsTotal)
					{
						transport.ChangeTotal(status.TotalLength);
					}

					transport.NotifyPartialProgress(status.ByteProgress);
				};
			timer.Start();
			return timer;
		}
	}
}
