/*
 * Reports one operation's progress: its key, a progress value, and transfer speed and total size
 * in kilobytes.
 */
using Dorleren.Cartography.MapUpdate.GLib.Operation;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync.Operations
{
	public class FileOpProgress : IGOperationProgress
	{
		public string Key { get; set; }
		public double Progress { get; set; }
		public double SpeedKB { get; set; }
		public long TotalKB { get; set; }
	}
}
