using Dorleren.Cartography.MapUpdate.CoreLibrary;

namespace Dorleren.Cartography.MapUpdate.CoreService.Build
{
    /// <summary>
    ///  Operation ended event handler
    /// </summary>
    /// <param name="success"></param>
    public delegate void CoreBuildOperationEndedEventHandler(bool success);

    /// <exclude/>
    internal delegate void BuildStartingEventHandler(object sender, BuildStartingEventArgs e);

    /// <exclude/>
    internal delegate void BuildCompletedEventHandler(object sender, BuildCompletedEventArgs e);


    /// <summary>
    /// An object that represents a build for a specific product.
    /// Contains necessary metadata that defines a "build" as an
    /// aggregation of file objects on the server.
    /// </summary>
    public interface ICoreBuildable
    {
        /// <summary>
        /// This key is used to identiy the kind of update that the CoreBuildable object
        /// represents, which is either the image ID for maps, or the part number for software.
        /// </summary>
        string Key { get; }

        /// <summary>
        /// Unique identifier corresponding to the inactive content folder on the device.
        /// This key will be incorrupinate with other updatables
        /// </summary>
        string ContentKey { get; }

        /// <summary>
        /// Descriptive information about the build
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Returns the full file system path to the build manifest for
        /// this build.
        /// </summary>
        string BuildManifestPath { get; }

        /// <summary>
        /// Returns the full file system path to the build folder
        /// for this build.
        /// </summary>
        string BuildOutputPath { get; }

        /// <summary>
        /// Current build status reported for this buildable.
        /// </summary>
        CoreBuildStatusDto BuildStatus { get; }

        /// <summary>
        /// Flag used to determine whether the CoreBuildable
        /// should be added to the download queue.
        ///
        /// Set this to false if the build can be skipped.
        /// Set this to true if the build is required.
        /// </summary>
        bool ShouldBuild { get; }

        /// <summary>
        /// Called prior to starting this build, should set the
        /// completed flag to false, progress to 0.0.
        /// Also should delete any folders associated with the
        /// last install that are no longer present on the manifest.
        /// </summary>
        void PrepareForBuild();

        /// <summary>
        /// The CoreBuildableManager will initiate the build progress
        /// for each CoreBuildable and set it as complete once the engine
        /// is finished with the operation.  During the operation, files will
        /// need to be copied, and the file path will need to be updated for each
        /// file that was copied.
        /// Those file paths should be relatively local to the build directory.
        ///
        /// During building of */sensecore, this method will be called just prior
        /// to the mid call in order to build the kernel gmap.
        /// </summary>
        void SetBuiltImagePath(string imagePath);

        /// <summary>
        /// Called after the build is complete, this should scan verify
        /// the build required files are present on the package.
        /// </summary>
        bool VerifyBuild();
    }
}
