using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.CoreLibrary;

namespace Dorleren.Cartography.MapUpdate.CoreService.Update
{
    public static class CoreUpdateDtoExtensions
    {
        #region Public Methods

        /// <summary>
        /// Returns the downloaded update data directory.
        /// If it does not exist, the directory will be created.
        /// </summary>
        public static string GetUpdateDirectory(this CoreUpdateDto updateDto)
        {
            string applicationData = CoreUpdateManager.Instance.CurrentDataPath;           
            // ContentKey is legalized before use as a folder name, so each update maps to one
            // subfolder under the data path.
            string regionId = GPath.Legalize(updateDto.ContentKey);
            string regionDir = GPath.SafeCombine(applicationData, regionId);
            
            // The folder is created on every call, so callers can write into it at once.
            GDirectory.EnsureExists(PathType.Directory, regionDir);
            
            return regionDir;
        }

        #endregion
    }
}
