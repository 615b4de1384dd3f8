namespace Dorleren.Cartography.MapUpdate.Client.Core.Firmware
{
	/// <summary>
	/// Represents a file on an OS device.
	/// </summary>
	public class DeviceFile
	{
		/// <summary>
		/// Gets the path (including filename) for the file.
		/// </summary>
		public string Path { get; private set; }
		
		/// <summary>
		/// Gets file size (in bytes).
		/// </summary>
		public long Bytes { get; private set; }
		
		/// <summary>
		/// Makes a new device file, given the path (on device), and the size (in bytes) of the file.
		/// <para/>
		/// The size is used to display how much free space will be on the device after the update.
		/// </summary>
		/// <param name="path">Path of the file, usually including filename.</param>
		/// <param name="bytes">Number of bytes in the file.</param>
		public DeviceFile(string path, long bytes)
		{
			// Path and size are stored as given, without checks. The private setters keep them
			// fixed after construction.
			Path = path;
			Bytes = bytes;
		}
	}
}
