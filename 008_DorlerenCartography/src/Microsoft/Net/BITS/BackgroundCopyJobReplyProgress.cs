using System.Net.Cache;
using System.Runtime.InteropServices;

namespace Microsoft.Net.BITS {
	/// <summary>
	/// Specifies the progress of the server's reply to the job.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct BackgroundCopyJobReplyProgress {
		/// <summary>
		/// BytesTotal is ulong.MaxValue until the reply size is known.
		/// </summary>
		public ulong BytesTotal;
		public ulong BytesTransferred;
	}
}
