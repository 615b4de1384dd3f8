/*
 * Builds the list of files to download for a map region, its additions, an install manifest and
 * any extra entries, then checks which of those files already sit intact on disk. All state is
 * static and shared: AddFilesToList records the download location and location info that
 * CheckFiles later reads, so it must be called first. CheckFile and ValidateFile record a pass or
 * fail per full local path, which BadFiles, IsFileOk and ClearBadFiles then read. ValidateFile
 * deletes any existing file that fails its check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.IO;
using Dorleren.Cartography.MapUpdate.Client.Core;
using Dorleren.Cartography.MapUpdate.Client.Core.DataClasses;
using Dorleren.Cartography.MapUpdate.Client.Core.ServiceWrappers;

public static class FileManager
{
    /// <summary>
    /// Written by each AddFilesToList call and read by CheckFiles to choose which folder to check
    /// first and how to build the ProgramData path.
    /// </summary>
    private static DownloadLocations m_DownloadLocation;
    private static String m_LocationInfo;

    /// <summary>
    /// Grows across AddFilesToList calls and is not cleared here, so additions from earlier regions
    /// stay listed.
    /// </summary>
    private static List<AdditionsElement> m_AdditionsFiles = new List<AdditionsElement>();
    /// <summary>
    /// Maps a full local path to the result of its last validation; a path with no key has never
    /// been checked, which IsFileOk treats as not OK.
    /// </summary>
    private static Dictionary<String, Boolean> m_FilesToStatus = new Dictionary<String, Boolean>();

    public static List<AdditionsElement> AdditionsFiles { get { return m_AdditionsFiles; } }
    /// <summary>
    /// Lists only files that were checked and failed; unchecked files do not appear.
    /// </summary>
    public static List<String> BadFiles { get { return m_FilesToStatus.Where(x => !x.Value).Select(x => x.Key).ToList(); } }

    public static LoggingDelegate Logger;

    /// <summary>
    /// Merges manifest entries from up to three sources into one list with duplicates removed, and
    /// records each region addition in AdditionsFiles. A null mapRegion, an empty install URL and a
    /// null otherElements each just skip their source, so all three absent gives an empty list.
    /// </summary>
    public static List<DownloadManifestElement> AddFilesToList(GetMapRegionInfo mapRegion, String computerInstallManifestUrl, DownloadLocations location, String locationInfo = null, List<DownloadManifestElement> otherElements = null)
    {
        String programDataPath = Path.GetTempPath();

        m_DownloadLocation = location;
        m_LocationInfo = locationInfo;

        // Picks the base folder for every entry. For example, ProgramData with locationInfo "maps"
        // gives Constants.ProgramDataPath combined with "maps", Custom uses locationInfo as given,
        // and Temp or any other value uses the temp folder.
        switch (location)
        {
            case DownloadLocations.ProgramData:
                programDataPath = Path.Combine(Constants.ProgramDataPath, locationInfo);
                break;
            case DownloadLocations.Custom:
                programDataPath = locationInfo;
                break;
            case DownloadLocations.Temp:
            default:
                programDataPath = Path.GetTempPath();
                break;
        }

        List<DownloadManifestElement> files = new List<DownloadManifestElement>();

        if (mapRegion != null)
        {
            // Union drops entries that the DownloadManifestElement comparer treats as equal, both
            // within and across sources.
            files = files.Union(Utilities.ParseDownloadManifest(mapRegion.ManifestUrl, programDataPath), new DownloadManifestElement()).ToList();

            if (mapRegion.AdditionsFiles != null && mapRegion.AdditionsFiles.Any())
            {
                List<DownloadManifestElement> additionsElements = new List<DownloadManifestElement>();

                foreach (GetAdditionInfo additionsFile in mapRegion.AdditionsFiles)
                {
                    additionsElements.Add(new DownloadManifestElement()
                    {
                        BasePath = programDataPath,
                        MD5 = additionsFile.Md5,
                        RelativeDLPath = String.Empty,
                        Size = additionsFile.Size,
                        SourceUrl = additionsFile.Url
                    });

                    // Additions are stored flat in the base folder under the URL's file name, so a
                    // URL ending in "a.zip" maps to the base folder plus "a.zip"; this matches
                    // RelativeDLPath being empty above.
                    String localFilePath = Path.Combine(programDataPath, Path.GetFileName(additionsFile.Url));

                    // An addition is recorded only once per Identifier and local path pair, even
                    // when the same region is passed again.
                    if (!AdditionsFiles.Any(y => y.Identifier.Equals(additionsFile.Identifier)
                        && y.LocalFilePath.Equals(localFilePath)))
                    {
                        AdditionsFiles.Add(new AdditionsElement()
                        {
                            Identifier = additionsFile.Identifier,
                            LocalFilePath = localFilePath,
                            UnlockCode = additionsFile.UnlockCode
                        });
                    }
                }

                files = files.Union(additionsElements, new DownloadManifestElement()).ToList();
            }
        }

        if (!String.IsNullOrEmpty(computerInstallManifestUrl))
        {
            List<DownloadManifestElement> applicationFiles = Utilities.ParseDownloadManifest(computerInstallManifestUrl, programDataPath);

            files = files.Union(applicationFiles, new DownloadManifestElement()).ToList();
        }

        if (otherElements != null)
            files = files.Union(otherElements, new DownloadManifestElement()).ToList();

        List<DownloadManifestElement> wholeList = files.ToList();

        // A second pass, keyed only on PathToFile, removes the later entries in each group of two
        // or more. This catches entries that the comparer kept apart but that would write to the
        // same file.
        foreach (var item in wholeList.GroupBy(x => x.PathToFile).Where(y => y.Count() > 1))
        {
            foreach (var duplicateToRemove in item.Skip(1))
                files.Remove(duplicateToRemove);
        }

        return files;
    }

    public static void CheckFile(String file, Int64 size, String md5, Boolean isForceMd5)
    {
        // A file already marked good is not rehashed. A file marked bad or never seen is validated
        // again.
        if (!m_FilesToStatus.ContainsKey(file) || !m_FilesToStatus[file])
        {
            Boolean isFileOk = ValidateFile(file, size, md5, isForceMd5);

            if (!m_FilesToStatus.ContainsKey(file))
                m_FilesToStatus.Add(file, isFileOk);

            m_FilesToStatus[file] = isFileOk;

            if (isFileOk && Logger != null)
                Logger("File {0} already exists with correct MD5.", file);
        }
    }

    /// <summary>
    /// For each element, checks the copy in the preferred location first and, when it fails, falls
    /// back to the other standard location. A good fallback copy is copied into the preferred place
    /// and marked good. An exception on one element is logged and the loop goes on with the next
    /// element.
    /// </summary>
    public static void CheckFiles(List<DownloadManifestElement> elements, Boolean isForceMd5)
    {
        foreach (DownloadManifestElement element in elements)
        {
            try
            {
                // Both candidate paths are built for every element, whatever the location. A null
                // m_LocationInfo falls back to the ProgramData root.
                String programDataFile = Utilities.GetLocalFilePath(Path.Combine(Constants.ProgramDataPath, m_LocationInfo ?? String.Empty), element.RelativeDLPath, Path.GetFileName(element.SourceUrl));
                String tempFile = Utilities.GetLocalFilePath(Path.GetTempPath(), element.RelativeDLPath, Path.GetFileName(element.SourceUrl));

                if (m_DownloadLocation == DownloadLocations.Temp)
                {
                    CheckFile(tempFile, element.Size, element.MD5, isForceMd5);

                    if (!m_FilesToStatus[tempFile])
                    {
                        // Checking the fallback also deletes that copy when it fails, since
                        // ValidateFile removes bad files.
                        CheckFile(programDataFile, element.Size, element.MD5, isForceMd5);

                        if (m_FilesToStatus[programDataFile])
                        {
                            if (!Directory.Exists(Path.GetDirectoryName(tempFile)))
                                Directory.CreateDirectory(Path.GetDirectoryName(tempFile));

                            // File.Copy here does not overwrite. It works because a failed temp
                            // file was deleted during validation; if that delete failed, the copy
                            // throws and the catch below logs it.
                            File.Copy(programDataFile, tempFile);

                            m_FilesToStatus[tempFile] = true;
                        }
                    }
                }
                else if (m_DownloadLocation == DownloadLocations.ProgramData)
                {
                    CheckFile(programDataFile, element.Size, element.MD5, isForceMd5);

                    if (!m_FilesToStatus[programDataFile])
                    {
                        CheckFile(tempFile, element.Size, element.MD5, isForceMd5);

                        if (m_FilesToStatus[tempFile])
                        {
                            if (!Directory.Exists(Path.GetDirectoryName(programDataFile)))
                                Directory.CreateDirectory(Path.GetDirectoryName(programDataFile));

                            File.Copy(tempFile, programDataFile);

                            m_FilesToStatus[programDataFile] = true;
                        }
                    }
                }
                else if (m_DownloadLocation == DownloadLocations.Custom)
                {
                    // Custom locations have no fallback, so only the manifest's own PathToFile is
                    // checked.
                    CheckFile(element.PathToFile, element.Size, element.MD5, isForceMd5);
                }
            }
            catch (Exception e)
            {
                if (Logger != null)
                {
                    Logger(e.Message);
                    Logger(e.StackTrace);
                }
            }
        }
    }

    /// <summary>
    /// Drops failed entries so they leave BadFiles. The list is taken first because the dictionary
    /// cannot be changed while it is being enumerated.
    /// </summary>
    public static void ClearBadFiles()
    {
        foreach (String file in m_FilesToStatus.Where(x => !x.Value).Select(x => x.Key).ToList())
            m_FilesToStatus.Remove(file);
    }

    /// <summary>
    /// Returns false at once for a missing file, with nothing logged or deleted. An existing file
    /// that fails is logged and then deleted.
    /// </summary>
    private static Boolean ValidateFile(String file, Int64 expectedSize, String expectedMd5, Boolean isForceMd5)
    {
        if (File.Exists(file))
        {
            // The packed version (major*100+minor) is compared as a number: without the force
            // flag, systems older than 6.0 compare size only.
            if (!isForceMd5 && int.Parse(Utilities.GetOSVersion().Split(' ')[0]) < 600)
            {
                FileInfo fileInfo = new FileInfo(file);
                // The size is compared in whole kilobytes, rounded up. For example, a 1025-byte
                // file gives Ceiling(1.0009) = 2, so the expected size must be 2.
                Int64 kbSize = Convert.ToInt64(Math.Ceiling(fileInfo.Length / 1024.0));

                if (kbSize == expectedSize)
                    return true;
                else if (Logger != null)
                    Logger("Size does not match for {0}\n\t\tExpected: {1}\t\tActual: {2}", file, expectedSize, kbSize);
            }
            else
            {
                using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    Byte[] hash = new MD5CryptoServiceProvider().ComputeHash(fs);

                    fs.Close();

                    // BitConverter yields hyphen-separated uppercase hex, for example "0A-FF".
                    // Removing the hyphens gives "0AFF", and the comparison below ignores case.
                    String actualMd5 = BitConverter.ToString(hash).Replace("-", "");

                    if (actualMd5.Equals(expectedMd5, StringComparison.InvariantCultureIgnoreCase))
                        return true;
                    else if (Logger != null)
                        Logger("MD5 does not match for {0}\n\t\tExpected: {1}\t\tActual: {2}", file, expectedMd5, actualMd5);
                }
            }

            try
            {
                // Clearing attributes first lets read-only files be deleted. A delete failure is
                // only logged, and the result is still false.
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }
            catch (Exception e)
            {
                if (Logger != null)
                {
                    Logger("Unable to delete file: {0}", file);
                    Logger(e.Message);
                    Logger(e.StackTrace);
                }
            }
        }

        return false;
    }

    public static Boolean IsFileOk(String file)
    {
        return (m_FilesToStatus.ContainsKey(file) && m_FilesToStatus[file]);
    }
}
