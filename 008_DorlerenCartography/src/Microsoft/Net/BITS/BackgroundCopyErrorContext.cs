using System.Net.Cache;

namespace Microsoft.Net.BITS {
	/// <summary>
	/// Specifies the context when the error occurred.
	/// </summary>
	public enum BackgroundCopyErrorContext
	{
		/// <summary>
		/// GetError fills this by number, so order must match BG_ERROR_CONTEXT.
		/// </summary>
		None,
        Unknown,
        GeneralQueueManager,
        QueueManagerNotification,
        LocalFile,
        RemoteFile,
        GeneralTransport,
        RemoteApplication
	};
}
