using System;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.MapUpdate.Device.DataTypes
{
	/// <summary>
	/// The device update file data type.
	/// </summary>
	[DataContract]
	public class DeviceUpdateFile
	{
		/// <summary>
		/// The part number.
		/// </summary>
		[DataMember]
		private string m_partNumber;

		/// <summary>
		/// The file path.
		/// </summary>
		[DataMember]
		private string m_filePath;

		/// <summary>
		/// The file name.
		/// </summary>
		[DataMember]
		private string m_fileName;

		/// <summary>
		/// The major version.
		/// </summary>
		[DataMember]
		private int m_majorVersion;

		/// <summary>
		/// The minor version.
		/// </summary>
		[DataMember]
		private int m_minorVersion;

		/// <summary>
		/// The description.
		/// </summary>
		[DataMember]
		private string m_description;

		/// <summary>
		/// The part number.
		/// </summary>
		public string PartNumber
		{
			get { return m_partNumber; }
			// Setters are protected, so after construction only a subclass can change these
			// values.
			protected set { m_partNumber = value; }
		}

		/// <summary>
		/// The file path.
		/// </summary>
		public string FilePath
		{
			get { return m_filePath; }
			// Leading and trailing slashes of either kind are trimmed, so "\Firmware\" and
			// "/Firmware" both store "Firmware". A null, empty or whitespace-only path is stored
			// as given, without trimming.
			protected set
			{
				// Ensure that leading and trailing forward and backward slashes are trimmed from the path before setting.
				m_filePath = string.IsNullOrWhiteSpace(value)
					 ? value
					 : value.Trim(new[] { '\\', '/' });
			}
		}

		/// <summary>
		/// The file name
		/// </summary>
		public string FileName
		{
			get { return m_fileName; }
			protected set { m_fileName = value; }
		}

		/// <summary>
		/// The major version.
		/// </summary>
		public int MajorVersion
		{
			get { return m_majorVersion; }
			protected set { m_majorVersion = value; }
		}

		/// <summary>
		/// The minor version.
		/// </summary>
		public int MinorVersion
		{
			get { return m_minorVersion; }
			protected set { m_minorVersion = value; }
		}

		/// <summary>
		/// The description
		/// </summary>
		public string Description
		{
			get { return m_description; }
			protected set { m_description = value; }
		}

		/// <summary>
		/// The decimal equivalent of the version numbers.
		/// </summary>
		public int CombinedVersion
		{
			// The major version is scaled by 100, so major 3 with minor 45 gives 345. A minor
			// version of 100 or more runs into the next major, so 2.105 and 3.5 both give 305.
			get { return (MajorVersion*100) + MinorVersion; }
		}

		/// <summary>
		/// The device update file constructor.
		/// </summary>
		/// <param name="partNumber">The part number.</param>
		/// <param name="filePath">The path to the update file.</param>
        /// <param name="fileName">The file name.</param>
		/// <param name="majorVersion">The major version.</param>
		/// <param name="minorVersion">The minor version.</param>
		public DeviceUpdateFile(string partNumber, string filePath, string fileName, int majorVersion, int minorVersion)
		{
			PartNumber = partNumber;
		    FilePath = filePath;
		    FileName = fileName;
			MajorVersion = majorVersion;
			MinorVersion = minorVersion;
		}

		/// <summary>
		/// The device update file constructor.
		/// </summary>
		/// <param name="partNumber">The part number.</param>
		/// <param name="filePath">The path to the update file.</param>
        /// <param name="fileName">The file name.</param>
		/// <param name="majorVersion">The major version.</param>
		/// <param name="minorVersion">The minor version.</param>
		/// <param name="description">The description.</param>
		public DeviceUpdateFile(string partNumber, string filePath, string fileName, int majorVersion, int minorVersion, string description)
		{
			// Description is set only by this overload. The other constructor leaves it null.
			PartNumber = partNumber;
		    FilePath = filePath;
		    FileName = fileName;
			MajorVersion = majorVersion;
			MinorVersion = minorVersion;
			Description = description;
		}
	}
}
