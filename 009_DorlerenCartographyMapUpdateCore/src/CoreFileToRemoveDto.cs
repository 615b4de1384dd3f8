using System;
using System.Runtime.Serialization;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Data Transfer Object that intentionally mirrors the functionallity o FileToRemove. This
    /// exists so that services can easily communicate this type of information in a serializable way.
    /// The dedicated sync client also holds a reference to a dto we can use to really use, but here
    /// we avoid Equals, ToString and GetHashCode, since they just add noise.
    /// </summary>
    [DataContract]
    public class CoreFileToRemoveDto : IGLoggable, IExtensibleDataObject
    {
        /// <summary>
        /// Holds members from a newer contract version so they survive a round trip through this
        /// older type.
        /// </summary>
        private ExtensionDataObject m_extensionDataObjectValue;

        /// <summary>
        /// Identifier of the file, can be a file name (e.g. GBCHImage.img) or a static file id (e.g. RegionGUIDFileId)
        /// </summary>
        [DataMember]
        public string Identifier { get; set; }

        /// <summary>
        /// Identify wether an update name belongs to printed or readable information
        /// </summary>
        [DataMember]
        public bool IsFileName { get; set; }

        /// <summary>
        /// Size in bytes of file to remove
        /// </summary>
        [DataMember]
        public long SizeInBytes { get; set; }


        #region IExtensibleDataObject Interface Support
        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionDataObjectValue; }
            set { m_extensionDataObjectValue = value; }
        }
        #endregion


        /// <summary>
        /// Construct an instance with defaults.
        /// </summary>
        public CoreFileToRemoveDto()
        {
            // Identifier starts empty, not null, which matches the value-taking constructor below.
            Identifier = String.Empty;
            IsFileName = false;
            SizeInBytes = 0;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other">instance to copy</param>
        public CoreFileToRemoveDto(CoreFileToRemoveDto other)
        {
            // Copies the values as they are, so a null Identifier stays null here.
            Identifier = other.Identifier;
            IsFileName = other.IsFileName;
            SizeInBytes = other.SizeInBytes;
        }

        /// <summary>
        /// Constructs an instance with the given params
        /// </summary>
        public CoreFileToRemoveDto(string identifier, bool isFileName, long sizeInBytes)
        {
            // A null identifier becomes an empty string, so Identifier is never null after this
            // constructor.
            Identifier = identifier ?? String.Empty;
            IsFileName = isFileName;
            SizeInBytes = sizeInBytes;
        }

        #region IGLoggable Interface Support

        /// <summary>
        /// Log the contents of this class using GLogger
        /// </summary>
        public void Log(GLogWriter writer)
        {
            // Writes all three fields, so the log matches what goes over the wire.
            writer.Log(Identifier, "Identifier");
            writer.Log(IsFileName, "IsFileName");
            writer.Log(SizeInBytes, "SizeInBytes");
        }

        #endregion
    }

}
