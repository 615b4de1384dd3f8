namespace Dorleren.Cartography.MapUpdate.Device.DataTypes.ConnectIq
{
    using System.Runtime.Serialization;
    using System.Text;

    /// <summary>
    /// Represents an app hosted in the Connect IQ store, and the
    /// associated fields that describe it.
    /// </summary>
    [DataContract(Name = "DataField", Namespace = "")]
    public class IqDataField
    {
        /// <summary>
        /// Data member names and orders form the serialized contract, so renaming or reordering
        /// them breaks reading previously stored collections.
        /// </summary>
        [DataMember(Name = "Name", Order = 0)]
        private readonly string m_name;

        [DataMember(Name = "Id", Order = 1)]
        private readonly string m_appId;

        [DataMember(Name = "FileName", Order = 2)]
        private readonly string m_fileName;

        /// <summary>
        /// Holds whatever integer the caller or the serialized data supplies; no range is enforced
        /// here.
        /// </summary>
        [DataMember(Name = "Version", Order = 3)]
        private readonly int m_version;

        /// <summary>
        /// Fields are readonly, so an instance never changes after construction or deserialization.
        /// </summary>
        [DataMember(Name = "Disabled", Order = 4)]
        private readonly bool m_isDisabled;

        /// <summary>
        /// Gets the human readable name of the data field.
        /// </summary>
        public string Name
        {
            get { return this.m_name; }
        }

        /// <summary>
        /// Unique identify for the app
        /// </summary>
        public string AppId
        {
            get { return this.m_appId; }
        }

        /// <summary>
        /// Gets the name of the data field file from the server.
        /// </summary>
        public string FileName
        {
            get { return this.m_fileName; }
        }

        /// <summary>
        /// Gets the minimum required API level for this data field.
        /// </summary>
        public int Version
        {
            get { return this.m_version; }
        }

        /// <summary>
        /// Gets a value indicating whether the data field is disabled.
        /// </summary>
        public bool IsDisabled
        {
            get { return this.m_isDisabled; }
        }

        /// <summary>
        /// Constructor to create an app
        /// </summary>
        /// <param name="name">The human name of the app</param>
        /// <param name="appId">A UUID for the app</param>
        /// <param name="filename">The file name for the app</param>
        /// <param name="version">The version of the app</param>
        /// <param name="isDisabled">If the app is disabled by the user</param>
        public IqDataField(
            string name,
            string appId,
            string filename,
            int version,
            bool isDisabled)
        {
            // Values are stored as given, with no null or format checks, so AppId may be null or
            // empty.
            this.m_name = name;
            this.m_appId = appId;
            this.m_fileName = filename;
            this.m_version = version;
            this.m_isDisabled = isDisabled;
        }

        /// <summary>
        /// Creates a user friendly, multiline description of the IqDataField.
        /// </summary>
        /// <returns>A string describing the IqDataField</returns>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();

            stringBuilder.AppendLine("{");
            stringBuilder.AppendFormat("\tName: {0}\n", this.m_name);
            stringBuilder.AppendFormat("\tApp ID: {0}\n", this.m_appId);
            stringBuilder.AppendFormat("\tFileName: {0}\n", this.m_fileName);
            stringBuilder.AppendFormat("\tVersion: {0}\n", this.m_version);
            stringBuilder.AppendFormat("\tIsDisabled: {0}\n", this.m_isDisabled);
            // IsPreloaded is derived from AppId on every call, not stored, so it is never written
            // by the serializer.
            stringBuilder.AppendFormat("\tIsPreloaded: {0}\n", IqUtils.IsPreloaded(this));
            stringBuilder.AppendLine("}");

            return stringBuilder.ToString();
        }
    }
}
