/*
 * Gives file-level access to a device mounted as a plain Windows volume with two roots: an
 * internal root taken from the mount point and an SD root looked up from the volume GUID on first
 * use. The file and space operations each pick one root and pass it, with a caller-relative path,
 * to helpers that trim separators, combine the paths and call System.IO or Win32 functions through
 * NativeMethods. The SD root is cached until RefreshSD clears the flag, so a change to RemountSD
 * only takes effect before first use or after a refresh. Batch transfers sum their source sizes up
 * front and report progress through one ProgressTransporter shared by all items. Restart and
 * factory reset throw NotSupportedException, and authentication always succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Device.IO.DotNet
{
	internal class MassStorageDeviceAgent : IDeviceAgent
	{
		private readonly DeviceMountPoint m_mountPoint;
		/// <summary>
		/// Mount point value with backslashes trimmed from both ends, e.g. "E:\" becomes "E:".
		/// </summary>
		private readonly string m_rootInternal;
		/// <summary>
		/// Set once a lookup has run, even a failed one, so a failed lookup keeps returning null
		/// until RefreshSD resets it.
		/// </summary>
		private bool m_sdInitialized;
		/// <summary>
		/// Null until looked up, and stays null when the lookup hit an IOException.
		/// </summary>
		private string m_rootSD;

		/// <summary>
		/// Chooses between remounting and plain detection, but only on the next uncached SDRoot
		/// lookup.
		/// </summary>
		public bool RemountSD { get; set; }

		private string InternalRoot { get { return m_rootInternal; } }

		private string SDRoot
		{
			get
			{
				// Returns the cached result, which may be null from an earlier failed lookup.
				if ( m_sdInitialized )
				{
					return m_rootSD;
				}

				// Only IOException is caught; any other exception escapes before the flag is set,
				// so the next access tries again.
				try
				{                    
					if ( RemountSD )
					{
						m_rootSD = RemountUtilities.RemountSdCard( m_mountPoint.VolumeGuid );
					}
					else
					{
						m_rootSD = SDCardDetection.GetSDPath( m_mountPoint.VolumeGuid );
					}

				}
				catch ( IOException e )
				{
					GLog.Warning( "Unable to get SD root" );
					GLog.Warning( e );
				}
				
				// Reached after success or a logged IOException, caching either the path or null.
				m_sdInitialized = true;
				return m_rootSD;
			}
		}
		public MassStorageDeviceAgent( DeviceMountPoint mountPoint, bool remountSD = false )

		{
			GAssert.ArgumentIsNotNull( () => mountPoint, "mountPoint" );
			m_mountPoint = mountPoint;
			// The mount point value is cast to string, so a non-string value throws
			// InvalidCastException here.
			m_rootInternal = ((string)mountPoint.Value).Trim( new [] { '\\' } );
			RemountSD = remountSD;
		}

		public IEnumerable<string> EnumerateInternal( string path, bool recursive, ProgressDelegate progress )
		{
			// The recursive flag maps to SearchOption; paths come back relative to the internal
			// root.
			var option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
			return EnumerateFiles( InternalRoot, path, option );
		}

		public IEnumerable<string> EnumerateSD( string path, bool recursive )
		{
			var option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
			return EnumerateFiles( SDRoot, path, option );
		}

		public IEnumerable<string> EnumerateDirectoriesInternal( string path, bool recursive )
		{
			var option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
			return EnumerateDirectories( InternalRoot, path, option );
		}

		public IEnumerable<string> EnumerateDirectoriesSD( string path, bool recursive )
		{
			var option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
			return EnumerateDirectories( SDRoot, path, option );
		}

		public long TotalInternalCapacity()
		{
			return GetCapacity( InternalRoot );
		}

		public long TotalSDCapacity()
		{
			return GetCapacity( SDRoot );
		}

		public long FreeInternalSpace()
		{
			return GetFreeSpace( InternalRoot );
		}

		public long FreeSDSpace()
		{
			return GetFreeSpace( SDRoot );
		}

		public long FileSizeInternal( string path )
		{
			return GetFileSize( InternalRoot, path );
		}

		public long FileSizeSD( string path )
		{
			return GetFileSize( SDRoot, path );
		}

		public bool FileExistsInternal( string path )
		{
			return Exists( InternalRoot, path, false );
		}

		public bool FileExistsSD( string path )
		{
			return Exists( SDRoot, path, false );
		}

		/// <summary>
		/// Only clears the flag; the next SDRoot access repeats the lookup.
		/// </summary>
		public void RefreshSD()
		{
			m_sdInitialized = false;
		}

		public bool DirectoryExistsInternal( string path )
		{
			return Exists( InternalRoot, path, true );
		}

		public bool DirectoryExistsSD( string path )
		{
			return Exists( SDRoot, path, true );
		}

		public Stream ReadFileInternal( string path, ProgressDelegate progressDelegate )
		{
			return Read( InternalRoot, path );
		}

		public Stream ReadFileSD( string path )
		{
			return Read( SDRoot, path );
		}

		public bool NeedsAuthentication()
		{
			return false;
		}

		public bool Authenticate( string clientName )
		{
			return true;
		}

		public string TransferFileToDevice( TransferObject transferObject, ProgressDelegate progressDelegate )
		{
			// Wraps the single item in a list so it gets the same validation and progress
			// handling; the returned path is the caller's relative DestinationPath, not the
			// combined full path.
			TransferFilesToDevice( new List<TransferObject>( 1 ) { transferObject }, progressDelegate );
			return transferObject.DestinationPath;
		}

		public void TransferFilesToDevice( List<TransferObject> transferObjects, ProgressDelegate progressDelegate )
		{
			// Summed once before any copy so the transporter covers the whole batch.
			var totalSize = transferObjects.Sum( x => x.GetSourceSize() );
			var transporter = new ProgressTransporter( progressDelegate, totalSize );

			foreach ( var to in transferObjects )
			{
				// Root is chosen per item, so reading SDRoot here may trigger the SD lookup in the
				// middle of a batch.
				var root = to.Location == TransferObject.StorageLocation.Internal ? InternalRoot : SDRoot;

				// Checked per item, so items copied before a failing item remain on the device.
				if ( string.IsNullOrWhiteSpace( root ) || !Directory.Exists( root ) )
				{
					var error = string.Format( "{0} volume not found: {1}", to.Location == TransferObject.StorageLocation.Internal ? "Internal" : "SD", root );
					throw new DirectoryNotFoundException( error );
				}

				// Separators are trimmed so Path.Combine keeps the root: Path.Combine("F:\x",
				// "\maps\a.img") would return "\maps\a.img" and drop the volume.
				var trimmedPath = to.DestinationPath.Trim( new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar } );
				var destination = Path.Combine( root, trimmedPath );

				if ( to.Type == TransferObject.SourceType.File )
				{
					if ( !File.Exists( to.SourcePath ) )
					{
						throw new FileNotFoundException( "Source File not found" );
					}

					TransferFileToDevice( to.SourcePath, destination, transporter );
				}
				else
				{
					TransferBytesToDevice( to.SourceData, destination, transporter );
				}
				// Advances the cumulative total by this item's size after it finishes, on top of
				// the partial progress reported during the copy.
				transporter.IncreaseCumulative( to.GetSourceSize() );
			}
		}

		public void DeleteFileInternal( string path )
		{
			DeleteFile(InternalRoot,path);
		}

		public void DeleteFileSD( string path )
		{
			DeleteFile(SDRoot,path);
		}

		public void DeleteDirectoryInternal( string path )
		{
			DeleteDirectory( InternalRoot, path );
		}

		public void DeleteDirectorySD( string path )
		{
			DeleteDirectory( SDRoot, path );
		}

		public bool CanRestartDevice()
		{
			return false;
		}

		public void RestartDevice()
		{
			throw new NotSupportedException( "Mass storage device do not support device restart." );
		}

		public bool CanFactoryReset()
		{
			return false;
		}

		public void FactoryReset()
		{
			throw new NotSupportedException( "Mass storage device do not support factory reset." );
		}

		public IOFileAttributes GetFileAttributesInternal( string path )
		{
			// Only leading separators are removed here; an ArgumentException from Path.Combine on
			// a malformed path yields null rather than an exception.
			path = path.TrimStart( new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar } );
			string fullPath;

			try
			{
				fullPath = Path.Combine(InternalRoot, path);
			}
			catch ( ArgumentException )
			{
				return null;
			}

			if (! File.Exists(fullPath) )
			{
				return null;
			}

			DateTime creationTime;
			try
			{
				creationTime = File.GetCreationTime( fullPath );
				// Only the creation time is filled in; the other attribute values are fixed at
				// false and zero.
				return new IOFileAttributes(creationTime,false,0,0,0);
			}
			catch ( Exception exception )
			{
				GLog.Warning( "Exception getting file attributes for file {0}. Exception: {1}", fullPath, exception.ToString() );
				return null;
			}
		}

		public IOFileAttributes GetFileAttributesSD( string path )
		{
			// Same steps as GetFileAttributesInternal, applied against the SD root, which may be
			// null and then makes Path.Combine throw ArgumentNullException.
			path = path.TrimStart( new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar } );
			string fullPath;
			try
			{
				fullPath = Path.Combine(SDRoot, path);
			}
			catch ( ArgumentException )
			{
				return null;
			}

			if (! File.Exists(fullPath) )
			{
				return null;
			}

			DateTime creationTime;
			try
			{
				creationTime = File.GetCreationTime( fullPath );
				return new IOFileAttributes(creationTime,false,0,0,0);
			}
			catch ( Exception exception )
			{
				GLog.Warning( "Exception getting file attributes for file {0}. Exception: {1}", fullPath, exception.ToString() );
				return null;
			}
		}

		private void TransferFileToDevice( string source, string destination, ProgressTransporter transporter )
		{
			// Clears attributes such as read-only on an existing target so it can be overwritten;
			// access failures are ignored and the copy is still attempted.
			if (File.Exists(destination))
			{
				try
				{
					File.SetAttributes( destination, FileAttributes.Normal );
				}
				catch ( UnauthorizedAccessException )
				{
				}
			}

			// The callback forwards the bytes copied so far for this file to the transporter and
			// always lets the copy continue.
			NativeMethods.CopyProgressRoutine progressRoutine = (
				totalFileSize, totalBytesTransferred, streamSize, streamBytesTransferred, dwStreamNumber, reason, hSourceFile, hDestinationFile, lpData ) =>
				{
					transporter.NotifyPartialProgress( totalBytesTransferred );
					return NativeMethods.CopyProgressResult.PROGRESS_CONTINUE;
				};
			NativeMethods.CopyFile( source, destination, progressRoutine, IntPtr.Zero );

			// Resets the copied file's attributes so later overwrites or deletes are not blocked
			// by attributes carried over from the source.
			try
			{
				File.SetAttributes( destination, FileAttributes.Normal );
			}
			catch ( UnauthorizedAccessException )
			{
			}
		}

		private void TransferBytesToDevice( byte[] source, string destination, ProgressTransporter transporter )
		{
			var directory = Path.GetDirectoryName( destination );

			// GetDirectoryName returns null for a bare root such as "E:\", which has no parent
			// folder to create.
			if ( directory == null )
			{
				throw new DirectoryNotFoundException( destination );
			}

			if ( !Directory.Exists( directory ) )
			{
				Directory.CreateDirectory( directory );
			}

			if (File.Exists(destination))
			{
				try
				{
					File.SetAttributes( destination, FileAttributes.Normal );
				}
				catch ( UnauthorizedAccessException )
				{
				}
			}
			File.WriteAllBytes( destination, source );

			try
			{
				File.SetAttributes( destination, FileAttributes.Normal );
			}
			catch ( UnauthorizedAccessException )
			{
			}

			// Byte sources report progress once, after the whole array is written.
			transporter.NotifyPartialProgress( source.Length );
		}

		/// <summary>
		/// Missing volume gives false; a file check also needs a non-blank path, while a directory
		/// check treats a null or empty path as the volume root itself.
		/// </summary>
		private bool Exists( string volume, string path, bool directory )
		{
			if ( string.IsNullOrWhiteSpace( volume ) )
			{
				return false;
			}

			if ( !directory && string.IsNullOrWhiteSpace( path ) )
			{
				return false;
			}

			if ( directory )
			{
				path = path ?? string.Empty;
			}

			path = path.TrimStart( new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar } );
			string fullPath;

			try
			{
				// Path.Combine throws ArgumentException on malformed paths, which is turned into
				// "does not exist".
				fullPath = Path.Combine( volume, path );
			}
			catch ( ArgumentException )
			{
				return false;
			}

			// ReSharper disable once ConvertIfStatementToReturnStatement
			if (directory)
			{
				return Directory.Exists( fullPath );
			}

			return File.Exists( fullPath );
		}

		private IEnumerable<string> EnumerateFiles( string volume, string path, SearchOption option )
		{
			if ( string.IsNullOrWhiteSpace( volume ) )
			{
				return Enumerable.Empty<string>();
			}

			var volumePath = volume;

			if ( !string.IsNullOrWhiteSpace( path ) )
			{
				path = path.Trim( new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar } );
				volumePath = Path.Combine( volume, path );
			}

			IEnumerable<string> items;

			try
			{
				// Invalid path characters raise ArgumentException here, and the call then falls
				// back to FastDirectoryEnumerator.
				items = Directory.GetFiles( volumePath, "*", option );
			}
			catch ( DirectoryNotFoundException )
			{
				items = Enumerable.Empty<string>();
			}
			catch ( ArgumentException )
			{
				try
				{
				    var fileInfos = FastDirectoryEnumerator.GetFiles( volumePath, "*", option );
                    items = fileInfos.Select(x => x.Path).ToList();
				}
				catch ( Exception e )
				{
					// Any failure of the fallback is wrapped in an IOException.
					throw new IOException( "Failed to enumerate directories: " + e.Message, e );
				}
			}
			// The escaped, start-anchored pattern removes only a leading volume prefix, e.g.
			// "E:\maps\a.img" with volume "E:" becomes "maps\a.img" after trimming separators.
			var rgx = new Regex("^" + Regex.Escape(volume));
			// Projection is lazy, so the stripping runs only when the caller enumerates the
			// result.
			items = items.Select( x => rgx.Replace(x, string.Empty).Trim(new []{Path.DirectorySeparatorChar,Path.AltDirectorySeparatorChar}));
			return items;
		}

		private IEnumerable<string> EnumerateDirectories( string volume, string path, SearchOption option )
		{
			if ( string.IsNullOrWhiteSpace( volume ) )
			{
				return Enumerable.Empty<string>();
			}

			string currentPath;
			if ( string.IsNullOrWhiteSpace( path ) )
			{
				currentPath = volume;
			}
			else
			{
				path = path.Trim( new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar } );
				currentPath = Path.Combine( volume, path );
			}

			try
			{
				// A missing folder gives an empty sequence, while invalid characters are rethrown
				// as IllegalCharacterInPathException.
				var directories = Directory.GetDirectories( currentPath, "*", option );
				var rgx = new Regex( "^" + Regex.Escape( volume ) );
				return directories.Select( x => rgx.Replace( x, string.Empty ).Trim( new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar } ) );
			}
			catch ( DirectoryNotFoundException )
			{
				return Enumerable.Empty<string>();
			}
			catch (ArgumentException ex)
			{
				throw new IllegalCharacterInPathException("Failed to enumerate files: " + ex.Message, ex);
			}
		}

		private long GetCapacity( string volume )
		{
			ulong freeBytesAvailable;
			ulong totalSpace;
			ulong totalFreeSpace;

			// Win32 GetDiskFreeSpaceEx fills all three counters; this method returns the total
			// size only.
			if ( !NativeMethods.GetDiskFreeSpaceEx( volume, out freeBytesAvailable, out totalSpace, out totalFreeSpace ) )
			{
				// Read straight after the failing call, before any other call can overwrite the
				// last Win32 error.
				var errorCode = Marshal.GetLastWin32Error();
				throw new IOException( "GetDiskFreeSpaceEx failed with error code " + errorCode, Marshal.GetExceptionForHR( Marshal.GetHRForLastWin32Error() ) );
			}

			return (long)totalSpace;
		}

		private long GetFreeSpace( string volume )
		{
			ulong freeBytesAvailable;
			ulong totalSpace;
			ulong totalFreeSpace;

			if ( !NativeMethods.GetDiskFreeSpaceEx( volume, out freeBytesAvailable, out totalSpace, out totalFreeSpace ) )
			{
				var errorCode = Marshal.GetLastWin32Error();
				throw new IOException( "GetDiskFreeSpaceEx failed with error code " + errorCode, Marshal.GetExceptionForHR( Marshal.GetHRForLastWin32Error() ) );
			}

			// Returns bytes available to the calling user, which can be less than the total free
			// bytes when disk quotas apply.
			return (long)freeBytesAvailable;
		}

		private long GetFileSize( string volume, string path )
		{
			// A blank volume or path is reported as FileNotFoundException, the same as a missing
			// file.
			if ( string.IsNullOrWhiteSpace( volume ) || string.IsNullOrWhiteSpace( path ) )
			{
				throw new FileNotFoundException( path );
			}

			path = path.Trim( new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar } );
			var fullPath = Path.Combine( volume, path );

			if ( !File.Exists( fullPath ) )
			{
				throw new FileNotFoundException( fullPath );
			}

			var info = new FileInfo( fullPath );
			return info.Length;
		}

		private Stream Read( string volume, string path )
		{
			if ( string.IsNullOrWhiteSpace( volume ) || !Directory.Exists( volume ) )
			{
				// The label comes from comparing against InternalRoot, so any other volume,
				// including a null SD root, is reported as SD.
				var error = string.Format( "{0} volume not found: {1}", volume == InternalRoot ? "Internal" : "SD", volume );
				throw new DirectoryNotFoundException( error );
			}

			if ( string.IsNullOrWhiteSpace( path ) )
			{
				throw new FileNotFoundException( path );
			}

			path = path.Trim( new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar } );
			var fullPath = Path.Combine( volume, path );
			// The caller owns the returned stream and must dispose it; a missing file raises
			// FileNotFoundException here.
			return new FileStream( fullPath, FileMode.Open, FileAccess.Read );
		}

		private void DeleteFile( string volume, string path )
		{
			if ( string.IsNullOrWhiteSpace( volume ) || !Directory.Exists( volume ) )
			{
				var error = string.Format( "{0} volume not found: {1}", volume == InternalRoot ? "Internal" : "SD", volume );
				throw new DirectoryNotFoundException( error );
			}

			GAssert.IsNotNullOrWhiteSpace( () => path, "path can not be empty" );
			
			path = path.Trim( new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar } );
			var fullPath = Path.Combine( volume, path );

			if ( !File.Exists( fullPath ) )
			{
				var error = string.Format( "Could not delete file at path {0}. File not found.", fullPath );
				throw new FileNotFoundException( error );
			}

			// If the first delete is refused, e.g. on a read-only file, attributes are cleared and
			// the delete is tried once more; a second failure propagates.
			try
			{
				File.Delete( fullPath );
			}
			catch ( UnauthorizedAccessException )
			{
				File.SetAttributes( fullPath, FileAttributes.Normal );
				File.Delete( fullPath );
			}
		}

		private void DeleteDirectory( string volume, string path )
		{
			if ( string.IsNullOrWhiteSpace( volume ) || !Directory.Exists( volume ) )
			{
				var error = string.Format( "{0} volume not found: {1}", volume == InternalRoot ? "Internal" : "SD", volume );
				throw new DirectoryNotFoundException( error );
			}

			path = path.Trim( new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar } );
			// A path that is empty after trimming resolves to the volume root itself.
			var currentPath = string.IsNullOrWhiteSpace( path ) ? volume : Path.Combine( volume, path );

			if ( !Directory.Exists( currentPath ) )
			{
				var error = string.Format( "Could not delete directory at path {0}. Directory not found.", currentPath );
				throw new DirectoryNotFoundException( error );
			}

			// Deletes recursively, removing every file and subfolder under the target.
			Directory.Delete( currentPath, true );
		}
	}
}
