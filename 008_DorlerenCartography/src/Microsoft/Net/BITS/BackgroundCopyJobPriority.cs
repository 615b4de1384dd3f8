using System.Net.Cache;

namespace Microsoft.Net.BITS {
	/// <summary>
	/// Specifies the priority of a job.
	/// </summary>
	public enum BackgroundCopyJobPriority {
		/// <summary>
		/// Numbers 0 to 3 match BG_JOB_PRIORITY, so order must not change.
		/// </summary>
		Foreground,
		High,
		Normal,
		Low
	}	
}
