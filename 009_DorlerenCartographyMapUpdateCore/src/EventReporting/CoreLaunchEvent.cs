/*
 * Records how the application was launched as an analytic event with its own UTC timestamp.
 * FolderKey adds the launch method to the queued folder's name. Serialize and Deserialize add the
 * two fields after the base class's, using the same element names in both.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;


namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting
{
	[DataContract]
	public class CoreLaunchEvent : CoreAnalyticEvent, IGSerializable, IExtensibleDataObject
	{
		[DataMember]
		public DateTime Timestamp { get; set; }

		[DataMember]
		public CoreLaunchMethod LaunchMethod { get; set; }

		public override string FolderKey
		{
			get
			{
				return string.Format( "Launch_{0}", LaunchMethod );
			}
		}

		public CoreLaunchEvent() : base()
		{
			// This is UTC, while CoreEventReporter names the queued folder from local time taken
			// when the event is logged, so the two times can differ.
			Timestamp = DateTime.UtcNow;
			LaunchMethod = CoreLaunchMethod.Unspecified;
		}

		public CoreLaunchEvent( CoreLaunchEvent other ) : base( other )
		{
			Timestamp = other.Timestamp;
			LaunchMethod = other.LaunchMethod;
		}

		public override XElement Serialize( string elementName )
		{
			return base.Serialize( elementName )
				.AddElement( "Timestamp", Timestamp )
				.AddElement( "LaunchMethod", LaunchMethod );
		}

		public override void Deserialize( XElement xml )
		{
			base.Deserialize( xml );
			Timestamp = xml.ParseElementAnyNS<DateTime>( "Timestamp" );
			LaunchMethod = xml.ParseElementAnyNS<CoreLaunchMethod>( "LaunchMethod" );
		}

		#region IExtensibleDataObject Members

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
