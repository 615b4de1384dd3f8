namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// delegate for copy progress
    /// </summary>
    /// <param name="copiedBytes">copied bytes</param>
    /// <param name="totalBytes">Total bytes in the source path</param>
    public delegate void CopyProgressDelegate(long copiedBytes, long totalBytes);
}
