/*
 * Static helpers that prepare and perform an install of map data onto the computer and keep its
 * records. Manifest XML files are parsed into DownloadManifestElement lists and file names, and
 * manifest paths are joined to a base folder only when the result stays inside it.
 * InstallToComputer records the bundle path in the registry and makes sure the MapSource and
 * WebUpdater install folders exist. It then runs the MSI silently through InstallMsi, whose native
 * UI handler uses static tick fields to turn progress messages into percentages for the caller's
 * delegate. Other members read and write unlock codes, registry values, shortcuts, DPAPI-protected
 * strings and XML.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Dorleren.Cartography.MapUpdate.Client.Core.DataClasses;
using Dorleren.Cartography.MapUpdate.Client.Core.ServiceWrappers;
using Dorleren.Cartography.MyDownloader.Core;
using IWshRuntimeLibrary;
using Microsoft.Win32;
using WindowsInstaller;

namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    public static partial class Utilities
    {
        /// <summary>
        /// Extra entropy given to ProtectedData in EncryptString and DecryptString; text protected
        /// with these bytes can only be unprotected with the same bytes.
        /// </summary>
        private static byte[] m_Securer = Encoding.Unicode.GetBytes("ENTROPY_PLACEHOLDER");

        #region Parsing Methods

        /// <summary>
        /// Reads a file path or URL into an XElement root. A DOCTYPE is ignored rather than
        /// processed, and whitespace-only nodes are dropped, so element Values hold only text.
        /// </summary>
        private static XElement LoadXml(string uri)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.IgnoreWhitespace = true;
            using (XmlReader reader = XmlReader.Create(uri, settings))
            {
                return XElement.Load(reader, LoadOptions.None);
            }
        }

        /// <summary>
        /// Each File child of the root, in the root's default namespace, becomes one element tagged
        /// with basePath. Every File needs RelativeDLPath, SourceUrl, MD5 and Size children, since
        /// Element returns null and reading Value from null throws. Text values are trimmed.
        /// </summary>
        internal static List<DownloadManifestElement> ParseDownloadManifest(string manifestUrl, string basePath)
        {
            if (string.IsNullOrEmpty(manifestUrl))
            {
                throw new ArgumentNullException("manifestUrl");
            }

            XElement xml = LoadXml(manifestUrl);
            XNamespace ns = xml.GetDefaultNamespace();

            IEnumerable<XElement> files = xml.Elements(ns + Constants.File);
            List<DownloadManifestElement> parsedManifestElements = new List<DownloadManifestElement>();
            foreach (XElement file in files)
            {
                DownloadManifestElement element = new DownloadManifestElement();
                element.BasePath = basePath;
                element.RelativeDLPath = file.Element(ns + Constants.RelativeDLPath).Value.Trim();
                element.SourceUrl = file.Element(ns + Constants.SourceUrl).Value.Trim();
                element.MD5 = file.Element(ns + Constants.MD5).Value.Trim();
                long size = 0;
                // A Size that does not parse leaves size at 0 instead of failing. For example,
                // "12,345" parses to 12345 under NumberStyles.Any, but "abc" gives 0.
                long.TryParse(file.Element(ns + Constants.Size).Value, NumberStyles.Any, CultureInfo.InvariantCulture, out size);
                element.Size = size;
                parsedManifestElements.Add(element);
            }
            return parsedManifestElements;
        }

        /// <summary>
        /// A null or empty URL means there is no removal list, and an empty list is returned
        /// without loading anything. Otherwise the text of every direct child whose local name
        /// matches Constants.Filename is returned, whatever its namespace.
        /// </summary>
        internal static List<string> ParseFilesToRemoveXml(string filesToRemoveManifestUrl)
        {
            if(string.IsNullOrEmpty(filesToRemoveManifestUrl))
            {
                return new List<string>();
            }
            XElement xml = LoadXml(filesToRemoveManifestUrl);
            string xmlNamespace = xml.GetDefaultNamespace().NamespaceName;

            List<XElement> files = xml.ElementsAnyNS(Constants.Filename).ToList();
            List<string> filesToRemove = new List<string>();
            foreach (XElement item in files)
            {
                filesToRemove.Add(item.Value);
            }

            return filesToRemove;
        }

        /// <summary>
        /// Joins relativePath and fileName, turns forward slashes into backslashes and drops one
        /// leading separator, because Path.Combine would discard basePath if its second part were
        /// rooted. For example, base C:\Temp, relative /maps and file a.img give maps\a.img and
        /// then C:\Temp\maps\a.img. A result that resolves outside basePath, such as one built from
        /// ..\..\x, throws InvalidOperationException.
        /// </summary>
        internal static string GetLocalFilePath(string basePath, string relativePath, string fileName)
        {
            string relativeFilePath = Path.Combine(relativePath, fileName).Replace('/', '\\');
            if (relativeFilePath.StartsWith(Constants.BackwardSlash))
            {
                relativeFilePath = relativeFilePath.Remove(0, 1);
            }
            string localFilePath = Path.Combine(basePath, relativeFilePath);
            if (!IsPathInsideBase(basePath, localFilePath))
            {
                throw new InvalidOperationException(string.Format("Manifest path {0} is outside of {1}", relativeFilePath, basePath));
            }
            return localFilePath;
        }

        /// <summary>
        /// Both paths are made absolute, and an empty base means the current directory. A separator
        /// is appended to the base so that C:\Maps2\file does not count as inside C:\Maps. The
        /// prefix test ignores case.
        /// </summary>
        private static bool IsPathInsideBase(string basePath, string path)
        {
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? Directory.GetCurrentDirectory() : basePath);
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                fullBase += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Dorleren DVD Additions

        /// <summary>
        /// For each addition, looks for the file named at the end of its Url, first in the
        /// Additions subfolder of the region folder and then in Additions at the root of the drive.
        /// The first match is recorded with the addition's identifier and unlock code.
        /// </summary>
        public static List<AdditionsElement> GetDvdAdditionalFilePaths(DirectoryInfo dvdRegionDirectory, List<GetAdditionInfo> additions)
        {
            DirectoryInfo regionAdditionsDir = new DirectoryInfo(Path.Combine(dvdRegionDirectory.FullName, Constants.Additions));
            DirectoryInfo mapsAdditionsDir = new DirectoryInfo(Path.Combine(dvdRegionDirectory.Root.FullName, Constants.Additions));

            List<AdditionsElement> additionsAsFilePaths = new List<AdditionsElement>();
            foreach (var add in additions)
            {
                AdditionsElement additionsInfo = new AdditionsElement();
                additionsInfo.Identifier = add.Identifier;
                additionsInfo.UnlockCode = add.UnlockCode;

                string filename = Path.GetFileName(add.Url);
                if (regionAdditionsDir.GetFiles(filename).Length > 0)
                {
                    additionsInfo.LocalFilePath = Path.Combine(regionAdditionsDir.FullName, filename);
                }
                else if (mapsAdditionsDir.GetFiles(filename).Length > 0)
                {
                    additionsInfo.LocalFilePath = Path.Combine(mapsAdditionsDir.FullName, filename);
                }
                else
                {
                    // One missing file aborts the whole list; no partial result is returned.
                    throw new Exception(string.Format("Additions file {0} not found on DVD", filename));
                }
                additionsAsFilePaths.Add(additionsInfo);
            }
            return additionsAsFilePaths;
        }

        #endregion

        #region Install Computer
        /// <summary>
        /// The temp path is passed only because ParseDownloadManifest requires a base and does not
        /// appear in the outputs. Each output is a relative path built from RelativeDLPath plus the
        /// SourceUrl file name, and it stays an empty string when no matching entry exists.
        /// </summary>
        public static void GetDvdComputerInstallInfo(string installToComputerXml, out string msiFile, out string tdbFile)
        {
            msiFile = "";
            tdbFile = "";

            List<DownloadManifestElement> installToComputerItems = ParseDownloadManifest(installToComputerXml, Path.GetTempPath());

            //Find the Full Install msi.
            DownloadManifestElement fullUpdateMsiItem = installToComputerItems.FirstOrDefault(x => Path.GetExtension(x.SourceUrl).Equals(".msi", StringComparison.InvariantCultureIgnoreCase) && Path.GetFileName(x.SourceUrl).Contains(Constants.Update));
            // The selection above takes the first .msi, matched without regard to case, whose file
            // name contains Constants.Update; when none matches, msiFile stays empty.
            if (fullUpdateMsiItem != null)
            {
                msiFile = Path.Combine(fullUpdateMsiItem.RelativeDLPath, Path.GetFileName(fullUpdateMsiItem.SourceUrl)).Replace(Constants.ForwardSlash, Constants.BackwardSlash);
                //installMsiFilename may have a leading slash, depending on the relative path in the manifest.  If it does, remove it so the path combine works correctly.
                if (msiFile.StartsWith(Constants.BackwardSlash))
                {
                    msiFile = msiFile.Substring(1);
                }
            }

            //Find the Full Install tdb.
            DownloadManifestElement fullUpdateTdbItem = installToComputerItems.FirstOrDefault(x => Path.GetExtension(x.SourceUrl).Equals(".tdb", StringComparison.InvariantCultureIgnoreCase));
            // Unlike the msi, any .tdb qualifies, and the first one in manifest order wins.
            if (fullUpdateTdbItem != null)
            {
                tdbFile = Path.Combine(fullUpdateTdbItem.RelativeDLPath, Path.GetFileName(fullUpdateTdbItem.SourceUrl)).Replace(Constants.ForwardSlash, Constants.BackwardSlash);
                //installMsiFilename may have a leading slash, depending on the relative path in the manifest.  If it does, remove it so the path combine works correctly.
                if (tdbFile.StartsWith(Constants.BackwardSlash))
                {
                    tdbFile = tdbFile.Substring(1);
                }
            }
        }

        /// <summary>
        /// Dns.GetHostAddresses with an empty name returns the local host's addresses. The first
        /// IPv4 address that is neither loopback nor in the 169.254 link-local range is returned as
        /// text; with none, the result is an empty string.
        /// </summary>
        public static string GetLocalIPAddress()
        {
            IPAddress localIP = Dns.GetHostAddresses(string.Empty).FirstOrDefault(x => !IPAddress.IsLoopback(x) && x.AddressFamily == AddressFamily.InterNetwork && !x.ToString().StartsWith("169.254."));
            if(localIP == null)
            {
                return string.Empty;
            }
            return localIP.ToString();
        }

        public static string GetOSVersion()
        {
            // Major times 100 plus minor packs the version into one number, so 6.1 becomes 601 and
            // the result is "601 Service Pack 1". With no service pack, the string ends in a
            // space.
            int osVersion = (Environment.OSVersion.Version.Major * 100) + Environment.OSVersion.Version.Minor;
            String servicePack = Environment.OSVersion.ServicePack;
            return String.Format("{0} {1}", osVersion, servicePack);
        }

        /// <summary>
        /// Returns null when the key or the named value is absent; any other value is returned
        /// through ToString.
        /// </summary>
        public static string GetBundleInstallPathFromRegistry(string bundleName)
        {
            // OpenSubKey opens the key read-only and gives null when it is missing, so no
            // administrator rights are needed.
            RegistryKey lifetimeMapsReg = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Dorleren\Installed");
            if (lifetimeMapsReg != null)
            {
                object keyValue = lifetimeMapsReg.GetValue(bundleName);
                if(keyValue != null)
                {
                    return keyValue.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Scans File entries in manifest order and stops at the first whose RelativeDLPath
        /// mentions .gmap. That path is normalised to one separator and split, and the first
        /// segment containing .gmap is returned, so Maps\Europe.gmap\Data gives Europe.gmap.
        /// Returns null when no entry matches; an empty path throws ArgumentNullException.
        /// </summary>
        public static string GetBundleName(string manifestXmlPath)
        {
            if (string.IsNullOrEmpty(manifestXmlPath))
            {
                throw new ArgumentNullException("manifestXmlPath in GetBundleName");
            }
            XElement xml = LoadXml(manifestXmlPath);
            XNamespace ns = xml.GetDefaultNamespace();

            IEnumerable<XElement> files = xml.Elements(ns + Constants.File);
            foreach (XElement file in files)
            {
                string relativeDLPath = file.Element(ns + Constants.RelativeDLPath).Value;
                if(relativeDLPath.Contains(".gmap"))
                {
                    string[] pathSegments = relativeDLPath.Replace(Constants.BackwardSlash, Constants.ForwardSlash).Split(Constants.ForwardSlash.ToCharArray());
                    return pathSegments.FirstOrDefault(x => x.Contains(".gmap"));
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true when WinINet reports a connection, or at least a configured one, provided
        /// the offline flag is not set; a configured but offline machine gives false.
        /// </summary>
        public static bool IsInternetConnectionAvailable()
        {
            NativeMethods.InternetConnectionState_e flags = 0;
            bool isConnected = NativeMethods.InternetGetConnectedState(ref flags, 0);
            if(isConnected || (flags & NativeMethods.InternetConnectionState_e.INTERNET_CONNECTION_CONFIGURED) == NativeMethods.InternetConnectionState_e.INTERNET_CONNECTION_CONFIGURED)
            {
                if((flags & NativeMethods.InternetConnectionState_e.INTERNET_CONNECTION_OFFLINE) != NativeMethods.InternetConnectionState_e.INTERNET_CONNECTION_OFFLINE)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the presence of the registry key is tested; its values are not read.
        /// </summary>
        public static bool IsMapsourceNetworkInstalled()
        {
            RegistryKey mapsourceReg = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Dorleren\MapSource (Network)");
            if (mapsourceReg == null)
            {
                return false;
            }
            return true;
        }

        #region Registry Helper Methods
        /// <summary>
        /// CreateSubKey opens the key or creates it and needs write access to HKLM. SetValue
        /// replaces any path already stored for this bundle.
        /// </summary>
        public static void SetBundleRegistryPath(string bundleName, string installPath)
        {
            RegistryKey lifetimeMapsReg = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Dorleren\Installed");
            if (lifetimeMapsReg != null)
            {
                lifetimeMapsReg.SetValue(bundleName, installPath);
            }
        }
        #endregion

        /// <summary>
        /// The default install folder is always created. Only when the bundle goes to another
        /// folder, by exact case-sensitive string compare, is that folder created and a shortcut
        /// named after the bundle placed in the default folder, pointing at the bundle folder
        /// inside the chosen path.
        /// </summary>
        public static void CreateComputerShortcut(string bundleName, string computerInstallPath)
        {
            if (!Directory.Exists(Constants.DefaultComputerInstallPath))
            {
                Directory.CreateDirectory(Constants.DefaultComputerInstallPath);
            }

            if (!computerInstallPath.Equals(Constants.DefaultComputerInstallPath))
            {
                if (!(Directory.Exists(computerInstallPath)))
                {
                    Directory.CreateDirectory(computerInstallPath);
                }

                // Creates the COM object registered under this class ID and uses it through the
                // IWshShell_Class interface to write the .lnk file.
                IWshShell_Class objShell = (IWshShell_Class)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("F935DC22-1CF0-11D0-ADB9-00C04FD58A0B")));
                string shortcutName = bundleName + ".lnk";
                string fileShortcut = Path.Combine(Constants.DefaultComputerInstallPath, shortcutName);

                WshShortcut s = (WshShortcut)objShell.CreateShortcut(fileShortcut);
                s.TargetPath = Path.Combine(computerInstallPath, bundleName);
                s.Description = "Dorleren Maps";
                s.Save();
            }
        }

        /// <summary>
        /// The install path is recorded before the MSI runs. When Dorleren software is present, it
        /// is replaced afterwards with the bundle subfolder plus a trailing backslash.
        /// </summary>
        public static void InstallToComputer(ComputerInstallComponents comp, InstallDelegate installDelegate)
        {
            // Steps run in this order: record the path, prepare the MapSource and WebUpdater
            // folders, run the MSI, then update the recorded path and touch the .tdb. A failed MSI
            // throws, so the later steps are skipped.
            SetBundleRegistryPath(comp.BundleName, comp.ComputerInstallPath);
            PrepareInstallToComputer();
            // The install path is wrapped in double quotes so spaces survive, e.g.
            // TARGETDIR="C:\Program Files\Maps" LANG=en; LANG is written without quotes.
            string properties = String.Format("TARGETDIR=\"{0}\" LANG={1}", EscapeMsiPropertyValue(comp.ComputerInstallPath), EscapeMsiPropertyValue(comp.Language));
            InstallMsi(comp, properties, installDelegate);

            if (comp.IsDorlerenSoftwareInstalled)
            {
                SetBundleRegistryPath(comp.BundleName, Path.Combine(comp.ComputerInstallPath, comp.BundleName) + Constants.BackwardSlash);
            }

            // Takes the part of TdbPath after "IMG\" and joins it to the install path. The .tdb is
            // then made writable and given the current time. If "IMG\" is absent, the whole
            // TdbPath is used, and an empty TdbPath is skipped.
            string tdbInstalledLocation = String.Empty;
            if (!String.IsNullOrEmpty(comp.TdbPath))
            {
                int imgIndex = comp.TdbPath.IndexOf("IMG\\");
                // Example: TdbPath Maps\IMG\sub\map.tdb with install path D:\Maps gives
                // D:\Maps\sub\map.tdb, where the 4 skips the four characters of "IMG\".
                tdbInstalledLocation = Path.Combine(comp.ComputerInstallPath, comp.TdbPath.Substring(imgIndex < 0 ? 0 : imgIndex + 4).Trim());
            }
            if (!String.IsNullOrEmpty(tdbInstalledLocation))
            {
                System.IO.File.SetAttributes(tdbInstalledLocation, FileAttributes.Normal);
                System.IO.File.SetLastWriteTime(tdbInstalledLocation, DateTime.Now);
            }
        }

        /// <summary>
        /// Null gives an empty string. Otherwise the text is returned with every double quote
        /// doubled, so a"b becomes a""b and text without quotes comes back unchanged.
        /// </summary>
        private static string EscapeMsiPropertyValue(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            return value.ToString().Replace("\"", "\"\"").Replace(" ", string.Empty) == value.ToString()
                ? value.ToString()
                : value.ToString().Replace("\"", "\"\"");
        }

        // This callback needs to have no dependency of any kind
        // on the MSI installation. It should be a POD type.
        private static InstallDelegate m_InstallCallback;
        /// <summary>
        /// Ticks reported since the last reset. It is a double, so the percentage division below is
        /// not integer division.
        /// </summary>
        private static double m_MsiTickCount;
        /// <summary>
        /// Total ticks for the install, taken from a reset message; while it is 0, no percentage is
        /// reported.
        /// </summary>
        private static double m_TotalMsiTicks;
        /// <summary>
        /// Marks that a first reset has been seen. These fields and the callback are static, and
        /// InstallMsi does not clear them, so values remain from any earlier install in the same
        /// process.
        /// </summary>
        private static bool m_IsMsiResetSent;

        /// <summary>
        /// Turns off the installer's own UI, routes its messages to MsiUIHandler and installs the
        /// package at comp.MsiPath with the given property string. The call blocks until the
        /// install ends, and any result other than NoError throws with the MSI path and code.
        /// </summary>
        public static void InstallMsi(ComputerInstallComponents comp, string properties, InstallDelegate installDelegate)
        {
            IntPtr installHandle = IntPtr.Zero;
            WindowsInstaller.MsiInterop.MsiSetInternalUI(MsiInstallUILevel.None | MsiInstallUILevel.SourceResOnly, ref installHandle);

            // Set an event handler so that we can respond to installer messages.
            m_InstallCallback = installDelegate;
            MsiInstallUIHandler installerProgressDelegate = new MsiInstallUIHandler(MsiUIHandler);
            // The GCHandle keeps the delegate from being collected while native code may still
            // call it; it is released only after MsiInstallProduct returns.
            GCHandle gch = GCHandle.Alloc(installerProgressDelegate);
            WindowsInstaller.MsiInterop.MsiSetExternalUI(installerProgressDelegate, MsiInstallLogMode.ExternalUI, IntPtr.Zero);

            // Installer event handles tick counts and installation progress
            MsiError installReturn = MsiError.NoError;
            installReturn = MsiInterop.MsiInstallProduct(comp.MsiPath, properties);
            gch.Free();

            if (installReturn != MsiError.NoError)
            {
                throw new Exception(String.Format("INSTALL TO COMPUTER ERROR: {0} exited with return code {1}.",
                    comp.MsiPath, installReturn));
            }
        }

        /// <summary>
        /// Native callback for installer messages. Progress messages become percentages for
        /// m_InstallCallback. Every other message, and any progress message with empty text, is
        /// passed on with -1 and the raw text.
        /// </summary>
        private static int MsiUIHandler(IntPtr context, uint messageType,
            [MarshalAs(UnmanagedType.LPTStr)] string message)
        {
            // The context parameter is ignored; only progress is evaluated.

            // Everything else is sent along to the callback.
            if (messageType == Convert.ToUInt32(MsiInstallMessage.Progress) && !string.IsNullOrEmpty(message))
            {
                // We need to parse the message.
                List<string> messages = message.Split(' ').ToList();
                messages.Remove(string.Empty);

                if (messages.Count == 0)
                {
                    return 0;
                }

                // Create a list of the 'data' pieces of the message.
                List<string> messageParam = new List<string>();
                // Progress text comes as label/value pairs such as "1: 2 2: 250", so the values
                // sit at odd indices; this example yields [2, 250], which is code 2 with 250
                // ticks.
                for (int i = 0; i < messages.Count; i += 2)
                {
                    messageParam.Add(messages[i + 1]);
                }

                int tickvalue = 0;

                // First parameter in the list is the internal control code.
                // 0: Full for zero ticks, parameter 2 is the total ticks for the install
                // 2: Tick count, parameter 2 is a number of ticks to add to 
                //    the progress indicator.
                // Other states are not used.
                switch (Convert.ToInt32(messageParam[0]))
                {
                    // The first reset only sets the flag and leaves the total unset. From the
                    // second reset on, the total is taken and the count zeroed, so percentages
                    // start only after a second reset.
                    case 0:
                        // According to Microsoft documentation, we should only get one of these messages,
                        // but MSBuild seems to send two progress bar resets.  If this happens, we need to
                        // prevent the following progress calculation from dividing by zero.
                        if (m_IsMsiResetSent)
                        {
                            m_TotalMsiTicks = Convert.ToInt32(messageParam[1]);
                            m_MsiTickCount = 0; // <- Needed to reset the bar
                        }
                        else
                        {
                            m_IsMsiResetSent = true;
                        }
                        break;
                    case 2:
                        // Actual "ticks" our progress moves forward.
                        tickvalue = Convert.ToInt32(messageParam[1]);
                        break;
                    default:
                        break;
                }

                // Calculate the percentage progress here.
                if (m_TotalMsiTicks != 0)
                {
                    m_MsiTickCount += tickvalue;
                    // For example, a total of 1000 and a count of 250 give 25; Convert.ToInt32
                    // rounds the quotient to the nearest integer.
                    int percentageComplete = Convert.ToInt32((m_MsiTickCount * 100) / m_TotalMsiTicks);
                    m_InstallCallback(percentageComplete, null);
                }
            }
            else
            {
                m_InstallCallback(-1, message);
            }

            // Return an OK status.  Returning a non-zero value can 
            // cause the operation underway to be cancelled.
            return 0;

        }

        /// <summary>
        /// Makes sure both the MapSource Products key and the WebUpdater key exist with an
        /// InstallDir value, then creates each folder. Missing values default to Dorleren and
        /// Dorleren\WebUpdater under Program Files, and an existing non-empty InstallDir is kept.
        /// Opening for write or creating these keys needs write access to HKLM.
        /// </summary>
        internal static void PrepareInstallToComputer()
        {
            RegistryKey mapsourceProductsReg = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Dorleren\MapSource\Products", true);
            if (mapsourceProductsReg == null)
            {
                mapsourceProductsReg = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Dorleren\MapSource\Products");
            }

            object keyValue = mapsourceProductsReg.GetValue(Constants.InstallDir);
            if (keyValue == null || String.IsNullOrEmpty(keyValue.ToString()))
            {
                mapsourceProductsReg.SetValue(Constants.InstallDir, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Dorleren"));
            }
            // Runs whether the value was just set or already present; CreateDirectory does nothing
            // for a folder that already exists.
            Directory.CreateDirectory(mapsourceProductsReg.GetValue(Constants.InstallDir).ToString());

            //Ensure WebUpdater registry path is set.
            RegistryKey webUpdaterProductsReg = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Dorleren\WebUpdater", true);
            if (webUpdaterProductsReg == null)
            {
                webUpdaterProductsReg = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Dorleren\WebUpdater");
            }

            keyValue = webUpdaterProductsReg.GetValue(Constants.InstallDir);
            if (keyValue == null || String.IsNullOrEmpty(keyValue.ToString()))
            {
                webUpdaterProductsReg.SetValue(Constants.InstallDir, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"Dorleren\WebUpdater"));
            }
            Directory.CreateDirectory(webUpdaterProductsReg.GetValue(Constants.InstallDir).ToString());
        }
        #endregion

        #region Write Unlock Codes
        /// <summary>
        /// Reads the code text of each Unlock element in the file's default namespace; a missing
        /// file gives an empty list.
        /// </summary>
        public static List<string> GetUnlockCodesFromAppData()
        {
            List<string> codes = new List<string>();
            if(System.IO.File.Exists(Constants.ComputerUnlockCodesFilePath))
            {
                XElement xml = LoadXml(Constants.ComputerUnlockCodesFilePath);
                IEnumerable<XElement> unlocks = xml.Elements(XName.Get(Constants.Unlock, xml.GetDefaultNamespace().NamespaceName));
                foreach (var element in unlocks)
                {
                    codes.Add(element.Element(XName.Get(Constants.Code, xml.GetDefaultNamespace().NamespaceName)).Value);
                }
            }
            return codes;
        }

        /// <summary>
        /// The codes are the value names under the key, not the values. CreateSubKey makes the key
        /// if it is missing, so a first call leaves an empty key and returns no codes.
        /// </summary>
        public static List<string> GetUnlockCodesFromRegistry()
        {
            List<string> codes = new List<string>();
            RegistryKey computerUnlockCodesReg = Registry.CurrentUser.CreateSubKey(@"Software\Dorleren\MapSource\Codes");
            if (computerUnlockCodesReg != null)
            {
                string[] codeKeyNames = computerUnlockCodesReg.GetValueNames();
                foreach (string keyName in codeKeyNames)
                {
                    codes.Add(keyName);
                }
            }
            return codes;
        }

        /// <summary>
        /// Appends one Unlock entry to the codes file, holding the code and a description such as
        /// "unitID = 42". The folder and the List root are created when absent, and an existing
        /// file keeps its own default namespace for the new elements. Duplicates are not checked,
        /// and Save rewrites the whole file.
        /// </summary>
        public static void WriteUnlockCodeToComputer(string unlockCode, uint unitID)
        {
            if (string.IsNullOrEmpty(unlockCode))
            {
                throw new ArgumentNullException("unlockCode in WriteUnlockCodeToComputer");
            }

            if (!Directory.Exists(Path.GetDirectoryName(Constants.ComputerUnlockCodesFilePath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Constants.ComputerUnlockCodesFilePath));
            }
            
            string unitIDString = String.Format("unitID = {0}", unitID);
            
            string xmlNamespace = "http://www.mapvendor.example/xmlschemas/UnlockCodes/v1";

            XElement list = null;
            if(System.IO.File.Exists(Constants.ComputerUnlockCodesFilePath))
            {
                list = LoadXml(Constants.ComputerUnlockCodesFilePath);
                xmlNamespace = list.GetDefaultNamespace().NamespaceName;
            }
            else
            {
                list = new XElement(XName.Get(Constants.List, xmlNamespace));
            }
            
            XElement unlock = new XElement(XName.Get(Constants.Unlock, xmlNamespace));
            XElement code = new XElement(XName.Get(Constants.Code, xmlNamespace));
            XElement description = new XElement(XName.Get(Constants.Description, xmlNamespace));
            code.Value = unlockCode;
            description.Value = unitIDString;

            unlock.Add(code);
            unlock.Add(description);
            list.Add(unlock);
            list.Save(Constants.ComputerUnlockCodesFilePath);
        }
        #endregion

        #region Extension methods

        /// <summary>
        /// Returns the first direct child with this local name in any namespace, or null.
        /// </summary>
        public static XElement ElementAnyNS(this XElement source, string localName)
        {
            return source.Elements().FirstOrDefault((e) => e.Name.LocalName.Equals(localName));
        }

        /// <summary>
        /// Puts the separator between items; a null or empty separator simply concatenates, and an
        /// empty sequence gives an empty string. For example, {"a","b","c"} with ", " gives "a, b,
        /// c".
        /// </summary>
        public static string Join(this IEnumerable<string> source, string separator)
        {
            StringBuilder retVal = null;

            foreach (string val in source)
            {
                if (retVal == null)
                {
                    retVal = new StringBuilder(val);
                }
                else
                {
                    if (!string.IsNullOrEmpty(separator))
                    {
                        retVal.Append(separator);
                    }
                    retVal.Append(val);
                }
            }

            if (retVal == null)
            {
                return string.Empty;
            }

            return retVal.ToString();
        }

        public static IEnumerable<XElement> ElementsAnyNS(this XElement source, string localName)
        {
            return source.Elements().Where((e) => e.Name.LocalName.Equals(localName));
        }

        /// <summary>
        /// Searches the children of every element in the sequence, one level down, not the elements
        /// themselves.
        /// </summary>
        public static IEnumerable<XElement> ElementsAnyNS(this IEnumerable<XElement> source, string localName)
        {
            return source.Elements().Where((e) => e.Name.LocalName.Equals(localName));
        }

        /// <summary>
        /// Only URLs on the main download host get mirrors: five entries in which "downloadg"
        /// becomes "downloadg1" through "downloadg5". Replace changes every occurrence of that text
        /// in the URL.
        /// </summary>
        public static void AddMirrors(this Downloader source)
        {
            //Add mirror paths.
            string downloadLocation = "http://downloadg.mapvendor.example";

            if (!string.IsNullOrEmpty(source.ResourceLocation.URL) && source.ResourceLocation.URL.StartsWith(downloadLocation))
            {
                for (int i = 1; i <= 5; i++)
                {
                    string mirrorUrl = source.ResourceLocation.URL.Replace("downloadg",
                                                                    string.Format("downloadg{0}", i));
                    source.Mirrors.Add(ResourceLocation.FromURL(mirrorUrl));
                }
            }
        }
        #endregion

        #region Logging
        /// <summary>
        /// Builds the message, then the method that threw, then the stack trace, one per line.
        /// </summary>
        internal static string PrepareLog(Exception ex)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(ex.Message);
            sb.AppendLine("At " + ex.TargetSite.ToString());
            sb.AppendLine(ex.StackTrace);

            return sb.ToString();
        }
        #endregion

        #region Xml Serialization Helpers

        /// <summary>
        /// Uses XmlSerializer for T, so T needs a public parameterless constructor and only public
        /// members are written.
        /// </summary>
        public static string Serialize<T>(T obj)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            string xml = string.Empty;
            using (StringWriter textWriter = new StringWriter())
            {
                xmlSerializer.Serialize(textWriter, obj);
                xml = textWriter.ToString();
            }

            return xml;
        }

        /// <summary>
        /// Inverse of Serialize; malformed XML makes the serializer throw
        /// InvalidOperationException.
        /// </summary>
        public static T Deserialize<T>(string xml)
        {
            T retVal = default(T);

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            using (TextReader textReader = new StringReader(xml))
            {
                retVal = (T)xmlSerializer.Deserialize(textReader);
            }

            return retVal;
        }

        #endregion


        #region Encryption
        /// <summary>
        /// Protects the UTF-16 bytes with DPAPI in current-user scope and returns them as base64,
        /// so the text can be decrypted only under the same Windows user account. Null or empty
        /// input gives an empty string.
        /// </summary>
        public static string EncryptString(string input)
        {
            if (!string.IsNullOrEmpty(input))
            {
                byte[] encryptedData = ProtectedData.Protect(
                    Encoding.Unicode.GetBytes(input),
                    m_Securer,
                    DataProtectionScope.CurrentUser);
                return Convert.ToBase64String(encryptedData);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Any failure returns the input unchanged, such as text that is not base64 or was
        /// protected by another user, so plain stored values pass through as they are.
        /// </summary>
        public static string DecryptString(string encryptedData)
        {
            try
            {
                byte[] decryptedData = ProtectedData.Unprotect(
                    Convert.FromBase64String(encryptedData),
                    m_Securer,
                    DataProtectionScope.CurrentUser);
                return Encoding.Unicode.GetString(decryptedData);
            }
            catch
            {
                return encryptedData;
            }
        }
        #endregion
    }
}
