/*
 * Holds app records as immutable objects that DataContractSerializer reads from and writes to XML,
 * and groups them by kind into one collection. IqApp keeps five values that are set once, either
 * by its constructor or by the serializer, which fills the private readonly fields directly
 * without running any constructor. IqCollection keeps four sequences: apps, widgets, data fields
 * and watch faces. Any of them may be null, either because it was built with nulls or because the
 * element was absent from the XML. Its properties turn null into an empty list and hand out a
 * fresh read-only copy on every read. Both ToString methods build indented multi-line text, and
 * IqApp's text includes the result of the IqUtils.IsPreloaded extension on its app ID.
 */
namespace Dorleren.Cartography.MapUpdate.Device.DataTypes.ConnectIq
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;

    /// <summary>
    /// Represents an app hosted in the Connect IQ store, and the
    /// associated fields that describe it.
    /// </summary>
    [DataContract(Name = "App", Namespace = "")]
    public class IqApp
    {
        /// <summary>
        /// Order fixes the XML element order as Name, Id, FileName, Version, Disabled.
        /// DataContractSerializer expects this order when reading, so renumbering changes the
        /// format, and XML written in the old order may load with fields left at their defaults.
        /// </summary>
        [DataMember(Name = "Name", Order = 0)]
        private readonly string m_name;

        /// <summary>
        /// The XML element is named Id while the property is AppId; the value is kept as raw text
        /// and only parsed inside IqUtils.IsPreloaded.
        /// </summary>
        [DataMember(Name = "Id", Order = 1)]
        private readonly string m_appId;

        [DataMember(Name = "FileName", Order = 2)]
        private readonly string m_fileName;

        /// <summary>
        /// Read as an int, so a non-numeric Version element fails the whole deserialization instead
        /// of leaving zero.
        /// </summary>
        [DataMember(Name = "Version", Order = 3)]
        private readonly int m_version;

        /// <summary>
        /// Left false when the Disabled element is missing, because the serializer does not run the
        /// constructor.
        /// </summary>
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
        /// No argument is checked: null strings are stored as given, print as empty text in
        /// ToString, and a null appId makes IsPreloaded return false.
        /// </summary>
        public IqApp(
            string name,
            string appId,
            string filename,
            int version,
            bool isDisabled)
        {
            this.m_name = name;
            this.m_appId = appId;
            this.m_fileName = filename;
            this.m_version = version;
            this.m_isDisabled = isDisabled;
        }

        /// <summary>
        /// Creates a user friendly, multiline description of the IqApp.
        /// </summary>
        /// <returns>A string describing the IqApp</returns>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();

            stringBuilder.AppendLine("{");
            stringBuilder.AppendFormat("\tName: {0}\n", this.m_name);
            stringBuilder.AppendFormat("\tApp ID: {0}\n", this.m_appId);
            stringBuilder.AppendFormat("\tFileName: {0}\n", this.m_fileName);
            stringBuilder.AppendFormat("\tVersion: {0}\n", this.m_version);
            stringBuilder.AppendFormat("\tIsDisabled: {0}\n", this.m_isDisabled);
            // IsPreloaded is true only when the ID, with hyphens removed, starts with a fixed
            // prefix, parses as a GUID and compares at or below a fixed boundary GUID. StartsWith
            // is case-sensitive here, so an ID written in lowercase hex yields false.
            stringBuilder.AppendFormat("\tIsPreloaded: {0}\n", this.IsPreloaded());
            stringBuilder.AppendLine("}");

            return stringBuilder.ToString();
        }
    }

    /// <summary>
    /// A collection of Apps, Widgets, DataFields and WatchFaces
    /// </summary>
    [DataContract(Name = "ROOT", Namespace = "")]
    public class IqCollection
    {
        /// <summary>
        /// These fields can be null: the constructor stores whatever it gets, Empty passes nulls,
        /// and the serializer leaves a field null when its element is absent, so read them only
        /// through the properties.
        /// </summary>
        [DataMember(Name = "Apps", Order = 0)]
        private readonly IEnumerable<IqApp> m_apps;

        [DataMember(Name = "Widgets", Order = 1)]
        private readonly IEnumerable<IqWidget> m_widgets;

        [DataMember(Name = "DataFields", Order = 2)]
        private readonly IEnumerable<IqDataField> m_dataFields;

        [DataMember(Name = "WatchFaces", Order = 3)]
        private readonly IEnumerable<IqWatchFace> m_watchFaces;

        public System.Collections.ObjectModel.ReadOnlyCollection<IqApp> Apps
        {
            // Each read copies the stored sequence with ToList. Callers therefore cannot change
            // the stored sequence through the result, a returned collection does not follow later
            // changes to the list passed in, and a lazily evaluated sequence runs again on every
            // read.
            get
            {
                // Null becomes an empty sequence, so a collection with no Apps element reports
                // zero apps instead of throwing.
                IEnumerable<IqApp> nonNullApps = this.m_apps ?? Enumerable.Empty<IqApp>();
                return new System.Collections.ObjectModel.ReadOnlyCollection<IqApp>(nonNullApps.ToList());
            }
        }

        /// <summary>
        /// Same null-to-empty and copy-on-read handling as Apps.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<IqWidget> Widgets
        {
            get
            {
                IEnumerable<IqWidget> nonNullApps = this.m_widgets ?? Enumerable.Empty<IqWidget>();
                return new System.Collections.ObjectModel.ReadOnlyCollection<IqWidget>(nonNullApps.ToList());
            }
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<IqDataField> DataFields
        {
            get
            {
                IEnumerable<IqDataField> nonNullApps = this.m_dataFields ?? Enumerable.Empty<IqDataField>();
                return new System.Collections.ObjectModel.ReadOnlyCollection<IqDataField>(nonNullApps.ToList());
            }
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<IqWatchFace> WatchFaces
        {
            get
            {
                IEnumerable<IqWatchFace> nonNullApps = this.m_watchFaces ?? Enumerable.Empty<IqWatchFace>();
                return new System.Collections.ObjectModel.ReadOnlyCollection<IqWatchFace>(nonNullApps.ToList());
            }
        }

        /// <summary>
        /// Builds a new instance on every call, so two Empty results are different objects; all
        /// four properties of it return empty collections.
        /// </summary>
        public static IqCollection Empty
        {
            get
            {
                return new IqCollection(null, null, null, null);
            }
        }

        /// <summary>
        /// Sequences are stored by reference, with no copy or null check; nulls are handled only
        /// later, in the getters.
        /// </summary>
        public IqCollection(IEnumerable<IqApp> apps, IEnumerable<IqWidget> widgets, IEnumerable<IqDataField> dataFields, IEnumerable<IqWatchFace> watchFaces)
        {
            this.m_apps = apps;
            this.m_widgets = widgets;
            this.m_dataFields = dataFields;
            this.m_watchFaces = watchFaces;
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            // GetHashCode is not overridden in this class, so the header shows the default object
            // hash, which only loosely tells instances apart.
            stringBuilder.AppendFormat("IqCollection [{0}]\n", this.GetHashCode());
            stringBuilder.AppendLine("{");
            // Every property read builds a new list, so Any and the foreach each copy the
            // sequence, and empty kinds get no section at all. Example: with two apps and nothing
            // else, the output is the header, an Apps block holding two IqApp blocks, and the
            // closing brace.
            if (this.Apps.Any())
            {
                stringBuilder.AppendLine("Apps");
                stringBuilder.AppendLine("{");
                foreach (var curApp in this.Apps)
                {
                    // Appends the IqApp's own multi-line text, which brings its own braces.
                    stringBuilder.Append(curApp);
                }

                stringBuilder.AppendLine("}");
            }
            if (this.Widgets.Any())
            {
                stringBuilder.AppendLine("IqCollection - Widgets");
                stringBuilder.AppendLine("{");
                foreach (var curApp in this.Widgets)
                {
                    stringBuilder.Append(curApp);
                }

                stringBuilder.AppendLine("}");
            }
            if (this.DataFields.Any())
            {
                stringBuilder.AppendLine("IqCollection - DataFields");
                stringBuilder.AppendLine("{");
                foreach (var curApp in this.DataFields)
                {
                    stringBuilder.Append(curApp);
                }

                stringBuilder.AppendLine("}");
            }
            if (this.WatchFaces.Any())
            {
                stringBuilder.AppendLine("IqCollection - WatchFaces");
                stringBuilder.AppendLine("{");
                foreach (var curApp in this.WatchFaces)
                {
                    stringBuilder.Append(curApp);
                }

                stringBuilder.AppendLine("}");
            }

            stringBuilder.AppendLine("}");
            return stringBuilder.ToString();
        }
    }
}
