using System.Net.Cache;

namespace Microsoft.Net.BITS {
	/// <summary>
	/// Specifies the state of a job.
	/// </summary>
	public enum BackgroundCopyJobState {
		Queued,
		Connecting,
		Transferring,
		Suspended,
		Error,
		TransientError,
		Transferred,
		/// <summary>
		/// Reached after Complete; before that, transferred files are not at their local names.
		/// </summary>
		Acknowledged,
		Cancelled
	};
}
