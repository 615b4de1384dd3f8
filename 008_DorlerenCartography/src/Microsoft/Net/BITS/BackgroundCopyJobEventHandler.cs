using System.Net.Cache;

namespace Microsoft.Net.BITS {
	/// <summary>
	/// Specifies the event signature for BackgroundCopyEvents.
	/// </summary>
	public delegate void BackgroundCopyJobEventHandler(object sender, BackgroundCopyJobEventArgs args); 
}
