using System.Net.Cache;

namespace Microsoft.Net.BITS {
	/// <summary>
	/// Specifies the type of job to create.
	/// </summary>
	public enum BackgroundCopyJobType {
		/// <summary>
		/// Values 0 to 2 reach CreateJob as the native job type.
		/// </summary>
		Download,
		Upload,
		UploadReply
	};
}
