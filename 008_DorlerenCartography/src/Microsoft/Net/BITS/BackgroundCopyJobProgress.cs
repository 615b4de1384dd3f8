using System.Net.Cache;
using System.Runtime.InteropServices;

namespace Microsoft.Net.BITS {
	/// <summary>
	/// Specifies the progress of a job.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct BackgroundCopyJobProgress {
		/// <summary>
		/// BITS reports ulong.MaxValue here until the total size is known.
		/// </summary>
		public ulong BytesTotal;
		public ulong BytesTransferred;
		public uint FilesTotal;
		public uint FilesTransferred;		
	}
}
