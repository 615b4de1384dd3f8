namespace Dorleren.Cartography.MapUpdate.Device.DataTypes.ConnectIq
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    using System.Text;

    /// <summary>
    /// Represents an app hosted in the Connect IQ store, and the
    /// associated fields that describe it.
    /// </summary>
    [DataContract(Name = "WatchFace", Namespace = "")]
    public class IqWatchFace
    {
        /// <summary>
        /// Same contract shape as IqApp and IqDataField but with root name "WatchFace"; names and
        /// orders must stay stable for stored data.
        /// </summary>
        [DataMember(Name = "Name", Order = 0)]
        private readonly string m_name;

        [DataMember(Name = "Id", Order = 1)]
        private readonly string m_appId;

        [DataMember(Name = "FileName", Order = 2)]
        private readonly string m_fileName;

        [DataMember(Name = "Version", Order = 3)]
        private readonly int m_version;

        [DataMember(Name = "Disabled", Order = 4)]
        private readonly bool m_isDisabled;

        /// <summary>
        /// Gets the human readable name of the app.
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
        /// Gets the name of the app file from the server.
        /// </summary>
        public string FileName
        {
            get { return this.m_fileName; }
        }

        /// <summary>
        /// Gets the minimum required API level for this app.
        /// </summary>
        public int Version
        {
            get { return this.m_version; }
        }

        /// <summary>
        /// Gets a value indicating whether the app is disabled.
        /// </summary>
        public bool IsDisabled
        {
            get { return this.m_isDisabled; }
        }

        /// <summary>
        /// Stores values unchecked; AppId may be null, which IsPreloaded treats as not preloaded.
        /// </summary>
        public IqWatchFace(string name, string appId, string filename, int version, bool isDisabled)
        {
            this.m_name = name;
            this.m_appId = appId;
            this.m_fileName = filename;
            this.m_version = version;
            this.m_isDisabled = isDisabled;
        }

        /// <summary>
        /// Returns a new instance because the fields are readonly; the original is left unchanged.
        /// </summary>
        public IqWatchFace AsEnabled()
        {
            return new IqWatchFace(this.m_name, this.m_appId, this.m_fileName, this.m_version, false);
        }

        /// <summary>
        /// Copy with only the disabled flag set to true; every other field is carried over as is.
        /// </summary>
        public IqWatchFace AsDisabled()
        {
            return new IqWatchFace(this.m_name, this.m_appId, this.m_fileName, this.m_version, true);
        }

        /// <summary>
        /// Creates a user friendly, multiline description of the IqWatchFace.
        /// </summary>
        /// <returns>A string describing the IqWatchFace</returns>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();

            stringBuilder.AppendLine("{");
            stringBuilder.AppendFormat("\tName: {0}\n", this.m_name);
            stringBuilder.AppendFormat("\tApp ID: {0}\n", this.m_appId);
            stringBuilder.AppendFormat("\tFileName: {0}\n", this.m_fileName);
            stringBuilder.AppendFormat("\tVersion: {0}\n", this.m_version);
            stringBuilder.AppendFormat("\tIsDisabled: {0}\n", this.m_isDisabled);
            // Uses the IqUtils extension, so the value reflects the AppId prefix and border rule.
            stringBuilder.AppendFormat("\tIsPreloaded: {0}\n", this.IsPreloaded());
            stringBuilder.AppendLine("}");

            return stringBuilder.ToString();
        }
    }
}
