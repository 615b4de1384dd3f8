using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// DTO for a download schedule.
    /// </summary>
    [DataContract]
    public class CoreDownloadScheduleDto : IGSerializable, IGLoggable, IExtensibleDataObject
    {
        #region ActiveHours Property

        /// <summary>
        /// Gets or sets the active hours for each day of a week.
        /// </summary>
        [DataMember]
        public bool[][] ActiveHours { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a download schedule with default values for active hours.
        /// <para>Required for serialization.</para>
        /// </summary>
        public CoreDownloadScheduleDto()
        {
            // The data contract serializer skips constructors, so a received instance has
            // ActiveHours exactly as sent, not this 7x24 default.
            Initialize();
        }

        /// <summary>
        /// Constructs a download schedule from the given active hours.
        /// </summary>
        /// <param name="activeHours">Active hours to set.</param>
        public CoreDownloadScheduleDto(bool[][] activeHours)
        {
            Initialize();
            // Copies values rather than references, so later changes to the caller's arrays do not
            // reach this schedule. The source needs at least seven rows of 24; extras are ignored,
            // fewer throw.
            Copy(activeHours);
        }

        /// <summary>
        /// Constructs a download schedule from an existing download
        /// schedule.
        /// </summary>
        /// <param name="other">Existing download schedule from which to copy.</param>
        public CoreDownloadScheduleDto(CoreDownloadScheduleDto other)
        {
            Initialize();
            Copy(other.ActiveHours);
        }

        #endregion

        #region IGSerializable Implementation

        /// <summary>
        /// Serializes the download schedule to an XML element tree.
        /// </summary>
        /// <param name="elementName">Name of element.</param>
        /// <returns>XML element tree.</returns>
        public XElement Serialize(string elementName)
        {
            XElement root = new XElement(elementName);
            for (int i = 0; i < 7; ++i)
            {
                // Assumes seven rows. Each day becomes 24 digits, hour 0 first: a day active only
                // from 08:00 to 17:59 gives 000000001111111111000000. A row of another length
                // would still be written but ignored on reading.
                bool[] day = ActiveHours[i];
                // ReSharper disable SpecifyACultureInStringConversionExplicitly
                string dayStr = day.StringJoin("", d => d ? 1 : 0);
                // ReSharper restore SpecifyACultureInStringConversionExplicitly
                root.Add(new XElement(string.Format("Day{0}", i), dayStr));
            }
            return root;
        }

        /// <summary>
        /// Deserializes the download schedule from an XML element tree.
        /// </summary>
        /// <param name="xml">XML element tree containing serialized data.</param>
        public void Deserialize(XElement xml)
        {
            for (int i = 0; i < 7; ++i)
            {
                string elementName = string.Format("Day{0}", i);
                string values = xml.ElementAnyNS(elementName).Value;
                // A day whose text has any other length is skipped and keeps its current hours,
                // which are all active on a fresh instance.
                if (values != null && values.Length == 24)
                {
                    for (int j = 0; j < 24; ++j)
                    {
                        // Writes into the existing rows, so ActiveHours must already be seven
                        // arrays of at least 24; any character but '1' reads as inactive.
                        ActiveHours[i][j] = (values[j] == '1');
                    }
                }
            }
        }
        #endregion

        #region IGLoggable Implementation

        /// <summary>
        /// Logs the contents of the download schedule.
        /// </summary>
        /// <param name="writer">Log writer.</param>
        public void Log(GLogWriter writer)
        {
            for (int i = 0; i < 7; ++i)
            {
                StringBuilder sb = new StringBuilder();
                // Produces one log line per day, such as "0: [" followed by the 24 digits and "]".
                sb.Append(i);
                sb.Append(": [");
                // ReSharper disable SpecifyACultureInStringConversionExplicitly
                sb.Append(ActiveHours[i].StringJoin("", d => d ? 1 : 0));
                // ReSharper restore SpecifyACultureInStringConversionExplicitly
                sb.Append("]");
                writer.Log(sb.ToString());
            }
        }

        #endregion

        #region IExtensibleDataObject Implementation

        /// <summary>
        /// Gets or sets the <see cref="ExtensionDataObject">ExtensionDataObject</see>.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get { return m_extensionDataObjectValue; }
            set { m_extensionDataObjectValue = value; }
        }
        private ExtensionDataObject m_extensionDataObjectValue;

        #endregion

        #region Private Methods

        /// <summary>
        /// Initializes the download schedule with default values.
        /// </summary>
        private void Initialize()
        {
            ActiveHours = new bool[7][];
            for (int i = 0; i < 7; ++i)
            {
                ActiveHours[i] = new bool[24];
                for (int j = 0; j < 24; ++j)
                {
                    ActiveHours[i][j] = true; // 24/7
                }
            }
        }

        /// <summary>
        /// Copies the given active hours to the download schedule.
        /// </summary>
        /// <param name="activeHours">Active hours to set.</param>
        private void Copy(bool[][] activeHours)
        {
            for (int i = 0; i < 7; ++i)
            {
                for (int j = 0; j < 24; ++j)
                {
                    ActiveHours[i][j] = activeHours[i][j];
                }
            }
        }
        #endregion
    }
}
