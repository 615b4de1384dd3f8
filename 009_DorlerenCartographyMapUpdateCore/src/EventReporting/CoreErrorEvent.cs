using System;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;


namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting
{
	/// <summary>
	/// An error reported via the Core Event Reporter.
	/// </summary>
	[DataContract]
	public class CoreErrorEvent : IGSerializable, IExtensibleDataObject
	{
		/// <summary>
		/// The code component where the error was logged.
		/// </summary>
		[DataMember]
		public string ApplicationComponent { get; set; }

		/// <summary>
		/// The version of the code where the error was logged.
		/// </summary>
		[DataMember]
		public string ApplicationVersion { get; set; }

		/// <summary>
		/// The time at which the error was logged.
		/// </summary>
		[DataMember]
		public DateTime Timestamp { get; set; }

		/// <summary>
		/// A message containing a description of the event.
		/// </summary>
		[DataMember]
		public string Message { get; set; }

		/// <summary>
		/// Anything that could be used to reference this particular event, such as a database ID.
		/// </summary>
		[DataMember( Order = 0 )]
		public string ReferenceCode { get; set; }

		/// <summary>
		/// The error or exception associated with the event.
		/// </summary>
		[DataMember]
		public CoreException Error { get; set; }

		/// <summary>
		/// Defaults ensure that a bare event still serializes with non-null text fields and a
		/// non-null Error.
		/// </summary>
		public CoreErrorEvent()
		{
			ApplicationComponent = "Unspecified";
			ApplicationVersion = "Unspecified";
			// Local time, not UTC, matching the Queued_ folder names built by CoreEventReporter.
			Timestamp = DateTime.Now;
			Message = string.Empty;
			ReferenceCode = string.Empty;
			Error = new CoreException();
		}

		/// <summary>
		/// Error is rebuilt through the CoreException copy constructor; the other members are
		/// strings, DateTime or value copies.
		/// </summary>
		public CoreErrorEvent( CoreErrorEvent other )
		{
			ApplicationComponent = other.ApplicationComponent;
			ApplicationVersion = other.ApplicationVersion;
			Timestamp = other.Timestamp;
			Message = other.Message;
			ReferenceCode = other.ReferenceCode;
			Error = new CoreException( other.Error );
		}

		/// <summary>
		/// Not derived from CoreAnalyticEvent, so the XML starts from a fresh element instead of
		/// base.Serialize.
		/// </summary>
		public XElement Serialize( string elementName )
		{
			return new XElement( elementName )
				.AddElement( "ApplicationComponent", ApplicationComponent )
				.AddElement( "ApplicationVersion", ApplicationVersion )
				.AddElement( "Timestamp", Timestamp )
				.AddElement( "Message", Message )
				.AddElement( "ReferenceCode", ReferenceCode )
				.AddElement( "Error", Error );
		}

		/// <summary>
		/// Each element is looked up by name in any namespace. The element names must match the
		/// ones written in Serialize.
		/// </summary>
		public void Deserialize( XElement xml )
		{
			ApplicationComponent = xml.ParseElementAnyNS<string>( "ApplicationComponent" );
			ApplicationVersion = xml.ParseElementAnyNS<string>( "ApplicationVersion" );
			Timestamp = xml.ParseElementAnyNS<DateTime>( "Timestamp" );
			Message = xml.ParseElementAnyNS<string>( "Message" );
			ReferenceCode = xml.ParseElementAnyNS<string>( "ReferenceCode" );
			Error = xml.ParseElementAnyNS<CoreException>( "Error" );
		}

		#region IExtensibleDataObject Members

		/// <summary>
		/// Holds members unknown to this contract so that a DataContract round trip keeps them.
		/// </summary>
		private ExtensionDataObject m_extensionDataObjectValue;

		public ExtensionDataObject ExtensionData
		{
			get
			{
				return m_extensionDataObjectValue;
			}

			set
			{
				m_extensionDataObjectValue = value;
			}
		}

		#endregion
	}
}
