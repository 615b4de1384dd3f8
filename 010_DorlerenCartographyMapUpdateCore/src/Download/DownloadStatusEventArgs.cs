using Dorleren.Cartography.MapUpdate.CoreLibrary;
using System;

namespace Dorleren.Cartography.MapUpdate.CoreService.Download
{
	/// <summary>
	/// Event arguments for updating of a download status.
	/// </summary>
	internal class DownloadStatusEventArgs : EventArgs
	{
		/// <summary>
		/// Download event.
		/// </summary>
		public ICoreDownloadable Download { get; set; }

		/// <summary>
		/// Status event.
		/// </summary>
		public CoreDownloadStatusDto Status { get; set; }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="download">Download event.</param>
		/// <param name="status">Status event.</param>
		public DownloadStatusEventArgs(ICoreDownloadable download, CoreDownloadStatusDto status)
		{
			// Both values are stored exactly as given. Null is not rejected.
			this.Download = download;
			this.Status = status;
		}
	}
}
