using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting;
using Dorleren.Cartography.MapUpdate.CoreService.EventReporting;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.Rmu.MapImage;

namespace Dorleren.Cartography.MapUpdate.CoreService.Build
{
    /// <summary>
    /// Responsible for performing a build and managing its threads.
    /// </summary>
    public class CoreBuildOperation : IGLoggable
    {
        #region Public

        #region Threading

        /// <summary>
        /// Set to null by Join; after that Start throws.
        /// </summary>
        private Thread m_thread;
        /// <summary>
        /// Written by Cancel on another thread and polled by the build thread between steps.
        /// </summary>
        private bool m_isCanceled;

        #endregion

        #region Build

        /// <summary>
        /// Gets the ICoreBuildable we're building.
        /// </summary>
        public ICoreBuildable Build { get { return m_build; } }


        private ICoreBuildable m_build;

        #endregion

        #region Dirty

        /// <summary>
        /// True if the build is known to change content. Otherwise false.
        /// </summary>
        public bool IsContentDirty { get { return m_isContentDirty; } }

        private bool m_isContentDirty;

        #endregion

        #region Ended

        /// <summary>
        /// Occurs when a build operation has ended.
        /// </summary>
        public event CoreBuildOperationEndedEventHandler Ended;


        /// <summary>
        /// Notifies listeners that an operation has completed.
        /// </summary>
        /// <param name="success">Was the build successful?</param>
        public void OnEnded(bool success)
        {
            CoreBuildOperationEndedEventHandler handler = Ended;
            if (handler != null)
            {
                // Ended handlers run on a pool thread, so the build thread can finish its finally
                // block without waiting for them.
                ThreadPool.QueueUserWorkItem(state => handler(success));
            }
        }

        #endregion

        #endregion Public

        #region Internal

        #region Constructor

        /// <summary>
        /// Constructs a new instance of this class.
        /// Call Start() to run it.
        /// </summary>
        /// <param name="build">The ICoreBuildable instance we represent.</param>
        /// <param name="isContentDirty">Is the content at build.ContentKey known to be dirty?</param>
        public CoreBuildOperation(ICoreBuildable build, bool isContentDirty)
        {
            m_build = build;
            m_isCanceled = false;
            m_isContentDirty = isContentDirty;

            // The lambda captures the constructor arguments, so the thread works from the values
            // passed here, not from later field changes.
            m_thread = new Thread(() => ThreadProc(build, isContentDirty));
        }

        #endregion
        #region Log

        /// <summary>
        /// Emits a log of this instance.
        /// </summary>
        /// <param name="writer"></param>
        public void Log(GLogWriter writer)
        {
            writer.Log(m_build.Key, "m_build");
            writer.Log(m_isContentDirty, "m_isContentDirty");
        }

        #endregion

        #region Exposed Methods

        #region Start

        /// <summary>
        /// Starts an operation.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Thrown when this method is called more than once.
        /// </exception>
        public void Start()
        {
            using (new GLogScope())
            {
                // A thread can be started only once; Join sets m_thread to null, which also makes
                // a later Start throw.
                if (m_thread == null || m_thread.ThreadState != ThreadState.Unstarted)
                {
                    throw new InvalidOperationException("An operation can only be started once.");
                }

                m_thread.Start();
            }
        }

        #endregion

        #region Cancel

        /// <summary>
        /// Attempts to cancel the operation. There is no guarantee that an operation
        /// will actually cancel.
        /// </summary>
        public void Cancel()
        {
            using (new GLogScope())
            {
                m_isCanceled = true;
                // Also asks the image builder to stop its current image, so a long step can end
                // early instead of running to its next m_isCanceled check.
                ImageBuilder.CancelLastImage();
            }
        }

        #endregion

        #region Join

        /// <summary>
        /// Waits until the operation thread has completed.
        /// </summary>
        public void Join()
        {
            using (new GLogScope())
            {
                m_thread.Join();
                m_thread = null;
            }
        }

        #endregion

        #endregion Exposed Methods

        #region ThreadProc

        /// <summary>
        /// This is the method that will run when the thread is started.
        /// </summary>
        /// <param name="build">The build we're operating on.</param>
        /// <param name="isContentDirty">True if we KNOW the build content are to change (we dirt checked it in the CoreBuildManager).</param>
        private void ThreadProc(ICoreBuildable build, bool isContentDirty)
        {
            using (GLogScope scope = new GLogScope("CoreBuildOperation.ThreadProc"))
            {
                try
                {
                    scope.Log("Starting build: {0}", build.Description);
                    // Keeps Windows from sleeping while the build runs; the finally block sets
                    // only EsContinuous, which clears the system-required request.
                    NativeMethods.SetThreadExecutionState(
                        NativeMethods.ExecutionState.EsContinuous |
                        NativeMethods.ExecutionState.EsSystemRequired);
                    build.PrepareForBuild();

                    string buildManifestPath = build.BuildManifestPath;
                    string buildOutputPath   = build.BuildOutputPath;

                    string mapPath = null;
                    string md5File = null;

                    // Treated as having nothing to build: marked Ok with no image produced. The
                    // finally block still raises Ended with success.
                    if (String.IsNullOrEmpty(buildManifestPath))
                    {
                        scope.Log("Build manifest path is empty. Treating build as complete.");
                        build.BuildStatus.State = CoreBuildState.Complete;
                        return;
                    }

                    CoreAnalyticRecorder.Instance.RecordBuildStarting(build.Key);

                    scope.Log("Build manifest path is {0}", buildManifestPath);

                    // Does the manifest path exist?
                    if (! File.Exists(buildManifestPath))
                    {
                        throw new FileNotFoundException("No manifest found at " + buildManifestPath);
                    }

                    // Parse the manifest
                    BuildManifestInfo buildInfo = ParseBuildManifest(buildManifestPath);

                    mapPath = GPath.SafeCombine(buildOutputPath, buildInfo.ImageName);
                    // The checksum sits next to the image with .img swapped for .sum; for example
                    // out\map.img gives out\map.sum.
                    md5File = mapPath.ReplaceIgnoreCase(".img", ".sum");

                    // If there's no image check it out
                    if (! File.Exists(mapPath) || isContentDirty)
                    {
                        build.BuildStatus.State = CoreBuildState.Building;
                    }

                    // An existing image is reused only when the content is not dirty and it passes
                    // VerifyBuild; otherwise it is rebuilt.
                    if (File.Exists(mapPath) && ! isContentDirty)
                    {
                        scope.Log("Found a pre-existing image file: {0}", mapPath);
                        build.SetBuiltImagePath(mapPath);
                        scope.Log("Verifying it.");
                        build.BuildStatus.State = CoreBuildState.Verifying;
                        if (build.VerifyBuild())
                        {
                            scope.Log("Pre-existing image file verified. No build necessary.");
                            build.BuildStatus.State = CoreBuildState.Complete;
                            CoreAnalyticRecorder.Instance.RecordBuildStopped(build.Key, true, CoreResult.Success, null);
                            return;
                        }

                        build.BuildStatus.State = CoreBuildState.Building;
                        GLog.Warning("Pre-existing image file is bad. Deleting it.");
                        // Only the .sum file is removed here; BuildMapImage deletes the image
                        // itself before writing a new one.
                        GFunc.TryOrWarn(() => GFile.Delete(md5File), "Could not delete bad image file.");
                        // Fall through and build, overwriting the bad one.
                    }

                    scope.Log("Building image file: {0}", mapPath);
                    BuildMapImage(buildManifestPath, buildOutputPath);

                    // Canceled?
                    if (m_isCanceled)
                    {
                        scope.Log("Build canceled.");

                        // Run cleanup on a background thread
                        string buildKey = build.Key;
                        // Cleanup runs on the pool so this thread can exit right away and
                        // CancelBuild's Join is not slowed by file deletion.
                        ThreadPool.QueueUserWorkItem(s =>
                                                         {
                                                             using (new GLogScope("CoreBuildOperation.ThreadProc.BackgroundThread"))
                                                             {
                                                                 try
                                                                 {
                                                                     CoreAnalyticRecorder.Instance.RecordBuildStopped(buildKey, false, CoreResult.Canceled, null);

                                                                     // Delete the files left in the output directory.
                                                                     scope.Log("Deleting partial image files.");
                                                                     DirectoryInfo di = new DirectoryInfo(buildOutputPath);
                                                                     // Every file in the output directory is deleted, not
                                                                     // only this build's image, so the directory must not
                                                                     // hold unrelated files.
                                                                     di.GetFiles().ForEach(x => GFile.Delete(x.FullName));
                                                                 }
                                                                 catch (Exception e)
                                                                 {
                                                                     GLog.Error("An error occurred while cleaning up after a canceled build.");
                                                                     GLog.Error(e);
                                                                 }
                                                             }
                                                         });

                        return;
                    }

                    scope.Log("Image file built.");

                    // Compute an MD5 checksum of the image.
                    int md5Counter = 1;
                    string md5 = String.Empty;

                    // GetMd5 is tried up to three times while it returns an empty or null string;
                    // after the third failure the build fails.
                    while (String.IsNullOrEmpty(md5))
                    {
                        if (md5Counter > 3)
                        {
                            throw new Exception("MD5 computation failed.");
                        }

                        scope.Log("Computing MD5 hash, attempt {0}", md5Counter);
                        md5 = GFile.GetMd5(mapPath, false);
                        md5Counter++;
                    }

                    // The .sum file is written before VerifyBuild, which may read it.
                    File.WriteAllText(md5File, md5);    // We'll have a .sum file, with our hash in it

                    build.SetBuiltImagePath(mapPath);

                    scope.Log("Verifying build.");
                    build.BuildStatus.State = CoreBuildState.Verifying;
                    if (! build.VerifyBuild())
                    {
                        throw new Exception("Could not verify built image.");
                    }
                    
                    scope.Log("Verification complete. Build successful.");
                    build.BuildStatus.State = CoreBuildState.Complete;
                    CoreAnalyticRecorder.Instance.RecordBuildStopped(build.Key, false, CoreResult.Success, null);
                }
                catch (ThreadAbortException e)
                {
                    GLog.Warning("Build aborted.");
                    GLog.Warning(e);

                    build.BuildStatus.State = CoreBuildState.Canceled;
                    CoreAnalyticRecorder.Instance.RecordBuildStopped(build.Key, false, CoreResult.Canceled, null);
                }
                catch (Exception e)
                {
                    CoreException ce = new CoreException(
                        CoreExceptionTypes.BuildFailed, "Build failed.", Environment.StackTrace, e);

                    GLog.Error(ce);
                    build.BuildStatus.State = CoreBuildState.Failed;
                    build.BuildStatus.Exception = ce;
                    CoreAnalyticRecorder.Instance.RecordBuildStopped(build.Key, false, CoreResult.Failure, ce);
                }
                finally
                {
                    NativeMethods.SetThreadExecutionState(
                        NativeMethods.ExecutionState.EsContinuous);

                    // A cancelled operation does not raise Ended; CancelBuild handles what follows
                    // instead.
                    if (! m_isCanceled)
                    {
                        OnEnded(build.BuildStatus.State == CoreBuildState.Complete);
                    }
                }
            }
        }

        #endregion

        #region BuildMapImage

        /// <summary>
        /// Returns early with a partial image if cancelled; the caller must check m_isCanceled. Any
        /// builder error triggers cleanup and is rethrown.
        /// </summary>
        private void BuildMapImage(string buildManifestPath, string builtMapLocation, string mapPathInfo = "")
        {
            if (! File.Exists(buildManifestPath))
            {
                throw new FileNotFoundException("No manifest found at " + buildManifestPath);
            }

            // Parse the build manifest
            BuildManifestInfo buildInfo = ParseBuildManifest(buildManifestPath);

            // Delete any existing image.
            string outputImageFile = GPath.SafeCombine(builtMapLocation, buildInfo.ImageName);
            if (File.Exists(outputImageFile))
            {
                GLog.Info("Deleting file found at " + outputImageFile);
                GFile.Delete(outputImageFile);
            }

            // Get a list of valid map files.
            List<string> mapFiles = FindMapFiles(buildInfo.RelativeFilePaths, Path.GetDirectoryName(buildManifestPath), mapPathInfo);

            // Create the map image.
            GLog.Info("Building map image at " + outputImageFile);

            if (! Directory.Exists(Path.GetDirectoryName(outputImageFile)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(outputImageFile));
            }

            try
            {
                ImageBuilder.CreateImage(outputImageFile);
                if (m_isCanceled) return;
                ImageBuilder.AddFileListToImage(outputImageFile, mapFiles);
                if (m_isCanceled) return;
                ImageBuilder.SetImageAttributes(outputImageFile, buildInfo.VolumeLabel, buildInfo.PartNumber, buildInfo.Version);
                if (m_isCanceled) return;
            }
            catch (Exception e)
            {
                GLog.Error("An error occurred while building the map image.");
                GLog.Error(e);
                try
                {
                    // Attempts to undo what the builder did for these files; a failure here is
                    // only logged so the original error is the one rethrown.
                    ImageBuilder.DeleteFileList(outputImageFile, mapFiles);
                }
                catch (Exception e2)
                {
                    GLog.Error("Could not delete map build file list.");
                    GLog.Error(e2);
                }

                throw;
            }
        }

        #endregion
        #region ParseBuildManifest

        /// <summary>
        /// Parses the .BuildManifest XML file and returns the information it contains.
        /// </summary>
        /// <param name="buildManifestUrl">Path to the .BuildManifest XML file.</param>
        /// <returns>Parsed information contained in the .BuildManifest.</returns>
        private BuildManifestInfo ParseBuildManifest(string buildManifestUrl)
        {
            BuildManifestInfo info = new BuildManifestInfo();

            // The default namespace is applied to element names only; the attributes are read
            // without a namespace.
            XElement root = XElement.Load(buildManifestUrl);
            XNamespace ns = root.GetDefaultNamespace();

            XElement xmlImage = root.Element(ns + "Image");

            // A missing Image element or required attribute throws NullReferenceException, which
            // fails the build.
            info.ImageName    = xmlImage.Attribute("Name").Value;
            info.PartNumber   = xmlImage.Attribute("PartNumber").Value;
            // The invariant culture makes a Version such as 2.5 parse the same on any system
            // locale.
            info.Version      = Single.Parse(xmlImage.Attribute("Version").Value, NumberStyles.Any, CultureInfo.InvariantCulture);
            info.VolumeLabel  = xmlImage.Attribute("VolumeLabel").Value;

            IEnumerable<XElement> relativeFilePaths = xmlImage.Element(ns + "FileList").Elements(ns + "File");

            foreach (XElement x in relativeFilePaths)
            {
                info.RelativeFilePaths.Add(x.Attribute("RelativePath").Value);
            }

            return info;
        }

        #endregion
        #region FindMapFiles

        /// <summary>
        /// Returns the list of all files to be included in the map image.
        /// Each relative path is looked up under the manifest directory and,
        /// failing that, under the trimmed manifest directory.
        /// </summary>
        /// <param name="relativeFilePaths">Relative paths of the files listed in the manifest.</param>
        /// <param name="buildManifestDir">Path to the directory containing the .BuildManifest file.</param>
        /// <param name="mapPathInfo">value added to file paths that was was originally stripped</param>
        /// <returns>List of map files.</returns>
        private List<string> FindMapFiles(List<string> relativeFilePaths, string buildManifestDir, string mapPathInfo)
        {
            List<string> mapFiles = new List<string>();

            // Name of the manifest directory's parent folder, used to tell whether
            // buildManifestDir is the full or the trimmed form.
            string manifestGuidDir = Directory.GetParent(buildManifestDir).Name;
            string prependProgramData = GPath.MakeProgramDataPath(string.IsNullOrEmpty(mapPathInfo) ? string.Empty : mapPathInfo);
            string manifestDir = "";
            string trimmedManifestDir = "";
            // If that folder name is found in the path, the path is the full form, and the trimmed
            // one is built by removing the name under the ProgramData root; otherwise the full
            // form is rebuilt from the trimmed one.
            if (buildManifestDir.Contains(manifestGuidDir))
            {
                manifestDir = buildManifestDir;
                trimmedManifestDir = GPath.SafeCombine(prependProgramData, buildManifestDir.Replace(manifestGuidDir, ""));
            }
            else
            {
                trimmedManifestDir = buildManifestDir;
                manifestDir = GPath.SafeCombine(manifestGuidDir, buildManifestDir.Replace(prependProgramData, ""));
            }

            foreach (string mapFile in relativeFilePaths)
            {
                string file = GPath.SafeCombine(manifestDir, mapFile);
                string trimmedFile = GPath.SafeCombine(trimmedManifestDir, mapFile);

                // The full location wins; the trimmed one is used only when no file exists at the
                // full one.
                if (File.Exists(file))
                {
                    mapFiles.Add(file);
                }
                else if (File.Exists(trimmedFile))
                {
                    mapFiles.Add(trimmedFile);
                }
                else
                {
                    // The exception names the relative path from the manifest, not either path
                    // that was searched.
                    throw new FileNotFoundException("Map component missing.", mapFile);
                }
            }

            return mapFiles;
        }

        #endregion

        #endregion Internal

        #region Private
        #endregion Private
    }
}
