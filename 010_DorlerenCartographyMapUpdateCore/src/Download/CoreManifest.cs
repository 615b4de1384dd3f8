using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using System.Collections.Generic;
using System.Linq;

namespace Dorleren.Cartography.MapUpdate.CoreService.Download
{
	/// <summary>
	/// This is a base class for objects that need to move larger than normal files.
	/// It provides you objects that track how big the files are, if they are done, etc.
	/// </summary>
	public class CoreManifest
	{
		protected List<CoreFile> m_downloadFiles;
		internal List<CoreFile> AllFiles
		{
			get
			{
				// Returns a new list, so callers cannot add or remove entries in the manifest.
				return m_downloadFiles.ToList();
			}
		}
		internal CoreManifest()
		{
			m_downloadFiles = new List<CoreFile>();
		}
		/// <summary>
		/// Gets the total length of all files downloading. This assumes we have the expected KB.
		/// </summary>
		internal long GetTotalExpectedKB()
		{
			// An empty manifest gives 0.
			return m_downloadFiles.Sum(x => x.ExpectedKB);
		}
		/// <summary>
		/// Gets the total valid KB. Currently this assumes the expected length based on the signature.
		/// Ideally we keep another value for the actual size downloaded.
		/// </summary>
		internal long GetTotalValidKB()
		{
			// Only fully valid files count, at their expected size. For files of 100 KB (Full) and
			// 50 KB (partial), this returns 100.
			return m_downloadFiles.Where(x => x.GetValidity(false) == FileValidity.Valid).Sum(x => x.ExpectedKB);
		}
		/// <summary>
		/// Adds a file to this item's list of files to download.
		/// This will only add the file if it does not yet exist.
		/// </summary>
		/// <param name="file"></param>
		internal void AddFile(CoreFile file)
		{
			using (new GLogScope())
			{
				// Stores a copy, then drops entries that share a LocalFullPath, so adding the same
				// path twice does not double the totals.
				m_downloadFiles.Add(new CoreFile(file));
				m_downloadFiles = m_downloadFiles.DistinctBy(x => x.LocalFullPath).ToList();
			}
		}
		/// <summary>
		/// Adds files to this item's list of files to download.
		/// Duplicates by local path are removed afterwards.
		/// </summary>
		/// <param name="files"></param>
		internal void AddFiles(List<CoreFile> files)
		{
			using (new GLogScope())
			{
				files.ForEach(x => m_downloadFiles.Add(new CoreFile(x)));
				m_downloadFiles = m_downloadFiles.DistinctBy(x => x.LocalFullPath).ToList();
			}
		}
	}
}
