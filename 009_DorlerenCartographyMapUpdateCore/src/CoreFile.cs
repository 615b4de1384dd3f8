using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Internet;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// A file of an update: where it is on the server (a path relative to one of the hosts that
    /// serve it) and where it goes on this computer (a path relative to LocalBasePath), with its
    /// expected size and MD5. Validity is checked against the local file and remembered until the
    /// next check.
    /// </summary>
    [DataContract]
    public class CoreFile : IGLoggable, IExtensibleDataObject
    {
        private ExtensionDataObject m_extensionDataObjectValue;
        private FileValidity m_validity;

        [DataMember]
        public CoreFileType Type { get; set; }

        /// <summary>
        /// Path of the file on a host, without a leading '/', e.g. "maps/x/gmap.img".
        /// </summary>
        [DataMember]
        public string RemoteRelativePath { get; set; }

        /// <summary>
        /// Hosts that serve the file, each as scheme and authority, e.g. "https://cdn.example".
        /// </summary>
        [DataMember]
        public List<CoreHost> AvailableHosts { get; set; }

        /// <summary>
        /// The host the file is fetched from; null when none has been chosen.
        /// </summary>
        [DataMember]
        public CoreHost CurrentHost { get; set; }

        /// <summary>
        /// Folder the file is stored under on this computer.
        /// </summary>
        [DataMember]
        public string LocalBasePath { get; set; }

        /// <summary>
        /// Path of the file below LocalBasePath, e.g. "x.gmap\gmap.img".
        /// </summary>
        [DataMember]
        public string LocalRelativePath { get; set; }

        /// <summary>
        /// Size in KB, rounded up; 0 when unknown.
        /// </summary>
        [DataMember]
        public long ExpectedKB { get; set; }

        /// <summary>
        /// MD5 of the content as hex digits; empty or null when unknown.
        /// </summary>
        [DataMember]
        public string ExpectedMd5 { get; set; }

        /// <summary>
        /// The download server wants a URL token for this file.
        /// </summary>
        [DataMember]
        public bool RequiresToken { get; set; }

        /// <summary>
        /// Why the last download of the file failed; kept by the service only.
        /// </summary>
        public Exception Error { get; set; }

        /// <summary>
        /// Full URL of the file on the current host, or the relative path while no host is chosen.
        /// </summary>
        public string RemoteFullPath
        {
            get { return CurrentHost == null ? RemoteRelativePath : GUrl.SafeCombine(CurrentHost.Address, RemoteRelativePath); }
        }

        public string RemoteFileName
        {
            get
            {
                var path = RemoteRelativePath ?? string.Empty;
                var query = path.IndexOf('?');
                return Path.GetFileName((query < 0 ? path : path.Substring(0, query)).Replace('\\', '/').Split('/').Last());
            }
        }

        public string LocalFullPath
        {
            get { return GPath.SafeCombine(LocalBasePath, LocalRelativePath); }
        }

        public string LocalFileName
        {
            get { return Path.GetFileName((LocalRelativePath ?? string.Empty).Replace('\\', '/').Split('/').Last()); }
        }

        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionDataObjectValue; }
            set { m_extensionDataObjectValue = value; }
        }

        #region Constructors

        public CoreFile(CoreFileType type)
        {
            Type = type;
            RemoteRelativePath = string.Empty;
            AvailableHosts = new List<CoreHost>();
            CurrentHost = null;
            LocalBasePath = string.Empty;
            LocalRelativePath = string.Empty;
            ExpectedKB = 0;
            ExpectedMd5 = string.Empty;
            RequiresToken = false;
            m_validity = FileValidity.Unknown;
        }

        /// <summary>
        /// The hosts are copied, so a host marked failed in the copy stays usable in the source.
        /// </summary>
        public CoreFile(CoreFile other)
        {
            Type = other.Type;
            RemoteRelativePath = other.RemoteRelativePath;
            AvailableHosts = other.AvailableHosts == null ? new List<CoreHost>() : other.AvailableHosts.Select(x => new CoreHost(x)).ToList();
            CurrentHost = other.CurrentHost == null ? null : new CoreHost(other.CurrentHost);
            LocalBasePath = other.LocalBasePath;
            LocalRelativePath = other.LocalRelativePath;
            ExpectedKB = other.ExpectedKB;
            ExpectedMd5 = other.ExpectedMd5;
            RequiresToken = other.RequiresToken;
            Error = other.Error;
            m_validity = other.m_validity;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The URL to fetch the file from. No URL token source is part of this library, so a file
        /// that requires a token is requested by its plain URL as well.
        /// </summary>
        public string GetTokenizedRemotePath()
        {
            return RemoteFullPath;
        }

        /// <summary>
        /// With checkVerifyFile set, checks the local file (it exists, has the expected size and,
        /// when one is given, the expected MD5) and remembers the result; otherwise returns the
        /// result of the last check, Unknown before the first.
        /// </summary>
        public FileValidity GetValidity(bool checkVerifyFile)
        {
            if (checkVerifyFile)
            {
                m_validity = CheckLocalFile();
            }

            return m_validity;
        }

        private FileValidity CheckLocalFile()
        {
            var path = LocalFullPath;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return FileValidity.Invalid;
            }

            if (!string.IsNullOrEmpty(ExpectedMd5))
            {
                var md5 = GFile.GetMd5(path, false);
                return string.Equals(md5, ExpectedMd5.Trim(), StringComparison.OrdinalIgnoreCase) ? FileValidity.Valid : FileValidity.Invalid;
            }

            if (ExpectedKB > 0)
            {
                var kb = (long)Math.Ceiling(new FileInfo(path).Length / 1024.0);
                return kb == ExpectedKB ? FileValidity.Valid : FileValidity.Invalid;
            }

            return FileValidity.Valid;
        }

        /// <summary>
        /// Reads the file list of a download manifest: an XML document whose root holds one File
        /// element per file, with RelativeDLPath (the folder below the install folder), SourceUrl,
        /// MD5 and Size (bytes) children. Each becomes a ManifestContent file served by the host
        /// of its SourceUrl.
        /// </summary>
        public static List<CoreFile> LoadFilesFromManifestUrl(string manifestUrl)
        {
            using (var scope = new GLogScope())
            {
                scope.Log(manifestUrl, "manifestUrl");

                XElement xml;
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, IgnoreWhitespace = true };
                using (var reader = XmlReader.Create(manifestUrl, settings))
                {
                    xml = XElement.Load(reader, LoadOptions.None);
                }

                var files = new List<CoreFile>();
                foreach (var element in xml.ElementsAnyNS("File"))
                {
                    var sourceUrl = (element.ElementAnyNS("SourceUrl") == null ? string.Empty : element.ElementAnyNS("SourceUrl").Value).Trim();
                    var relativeDLPath = (element.ElementAnyNS("RelativeDLPath") == null ? string.Empty : element.ElementAnyNS("RelativeDLPath").Value).Trim();
                    var md5 = element.ElementAnyNS("MD5") == null ? string.Empty : element.ElementAnyNS("MD5").Value.Trim();
                    long size;
                    long.TryParse(element.ElementAnyNS("Size") == null ? string.Empty : element.ElementAnyNS("Size").Value, NumberStyles.Any, CultureInfo.InvariantCulture, out size);

                    var file = new CoreFile(CoreFileType.ManifestContent);
                    file.AvailableHosts = CoreUrl.GetHosts(sourceUrl);
                    file.CurrentHost = file.AvailableHosts.FirstOrDefault();
                    file.RemoteRelativePath = file.CurrentHost == null ? sourceUrl : GUrl.GetRelativePath(sourceUrl);
                    file.LocalRelativePath = GPath.SafeCombine(relativeDLPath, file.RemoteFileName);
                    file.ExpectedMd5 = md5;
                    file.ExpectedKB = (long)Math.Ceiling(size / 1024.0);
                    files.Add(file);
                }

                scope.Log("{0} files in the manifest, {1}KB", files.Count, files.Sum(x => x.ExpectedKB));
                return files;
            }
        }

        public void Log(GLogWriter writer)
        {
            writer.Log(Type, "Type");
            writer.Log(RemoteRelativePath, "RemoteRelativePath");
            writer.Log(CurrentHost, "CurrentHost");
            writer.Log(LocalBasePath, "LocalBasePath");
            writer.Log(LocalRelativePath, "LocalRelativePath");
            writer.Log(ExpectedKB, "ExpectedKB");
            writer.Log(ExpectedMd5, "ExpectedMd5");
            writer.Log(RequiresToken, "RequiresToken");
        }

        #endregion
    }
}
