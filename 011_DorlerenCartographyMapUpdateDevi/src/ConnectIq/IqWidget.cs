using System;
using System.Runtime.Serialization;
using System.Text;

namespace Dorleren.Cartography.MapUpdate.Device.DataTypes.ConnectIq
{
    /// <summary>
    /// Connect IQ data type
    /// </summary>
    [DataContract(Name = "Widget", Namespace = "")]
    public class IqWidget
    {
        /// <summary>
        /// The name set by the developer for the widget.
        /// </summary>
        [DataMember(Name = "Name", Order = 0)]
        private readonly string m_name;
        public string Name { get { return m_name;}}

        /// <summary>
        /// The app id for the widget app
        /// </summary>
        [DataMember(Name = "Id", Order = 1)]
        private readonly string m_appId;
        public string AppId { get { return m_appId; } }

        /// <summary>
        /// The file name for the widget.
        /// </summary>
        [DataMember(Name = "FileName", Order = 2)]
        private readonly string m_fileName;
        public string FileName { get { return m_fileName; } }

        /// <summary>
        /// The version of the current app installed on the device.
        /// </summary>
        [DataMember(Name = "Version", Order = 3)]
        private readonly int m_version;
        public int Version { get { return m_version; } }

        /// <summary>
        /// A value indicating whether the widget has been disabled and should not be loaded.
        /// </summary>
        [DataMember(Name = "Disabled", Order = 4)]
        private readonly bool m_isDisabled;
        public bool IsDisabled { get { return m_isDisabled; } }

        /// <summary>
        /// Device Widget model constructor.
        /// </summary>
        /// <param name="name">The widget name.</param>
        /// <param name="appId">The widget app ID.</param>
        /// <param name="filename">The widget filename.</param>
        /// <param name="version">The widget version reported by the device.</param>
        /// <param name="isDisabled">True if disabled reported by the device.</param>
        public IqWidget(string name, string appId, string filename, int version, bool isDisabled)
        {
            // All fields are readonly and set only here, so a widget's state cannot change after
            // it is created.
            m_name = name;
            m_appId = appId;
            m_fileName = filename;
            m_version = version;
            m_isDisabled = isDisabled;
        }

        /// <summary>
        /// The output is a multi-line brace block with one tab-indented "Key: value" line per
        /// field, meant for logs and not for parsing. IsPreloaded is computed on each call and is
        /// not a stored field.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("{");
            // Lines are ended with "\n" explicitly, while the opening and closing braces use
            // AppendLine and so get the platform newline. The line endings can therefore be mixed.
            builder.AppendFormat("\tName: {0}\n", m_name);
            builder.AppendFormat("\tApp ID: {0}\n", m_appId);
            builder.AppendFormat("\tFileName: {0}\n", m_fileName);
            builder.AppendFormat("\tVersion: {0}\n", m_version);
            builder.AppendFormat("\tIsDisabled: {0}\n", m_isDisabled);
            builder.AppendFormat("\tIsPreloaded: {0}\n", IqUtils.IsPreloaded(this));
            builder.AppendLine("}");

            return builder.ToString();
        }
    }
}
