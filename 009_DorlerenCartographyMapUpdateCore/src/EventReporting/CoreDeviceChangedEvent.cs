/*
 * Records a change to the device as an analytic event with a device snapshot, the kind of change
 * and a UTC timestamp. CoreEventReporter.LogAnalyticEvent writes it to disk. FolderKey supplies
 * the last part of the queued folder's name. Serialize and Deserialize handle the base fields
 * first, then these three, using the same element names. The copy constructor gives the copy its
 * own device info.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;


namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting
{
	[DataContract]
	public class CoreDeviceChangedEvent : CoreAnalyticEvent, IGSerializable, IExtensibleDataObject
	{
		[DataMember]
		public DateTime Timestamp { get; set; }

		[DataMember]
		public CoreAnalyticDeviceInfo DeviceInfo { get; set; }

		[DataMember]
		public CoreDeviceChangeType ChangeType { get; set; }

		public override string FolderKey
		{
			get
			{
				// With ChangeType left at Unspecified the folder suffix is
				// "DeviceChanged_Unspecified"; the enum's name, not its number, goes into the
				// string.
				return string.Format( "DeviceChanged_{0}", ChangeType );
			}
		}

		public CoreDeviceChangedEvent() : base()
		{
			Timestamp = DateTime.UtcNow;
			DeviceInfo = new CoreAnalyticDeviceInfo();
			ChangeType = CoreDeviceChangeType.Unspecified;
		}

		public CoreDeviceChangedEvent( CoreDeviceChangedEvent other ) : base( other )
		{
			Timestamp = other.Timestamp;
			DeviceInfo = new CoreAnalyticDeviceInfo( other.DeviceInfo );
			ChangeType = other.ChangeType;
		}

		public override XElement Serialize( string elementName )
		{
			// Written as "Device", not "DeviceInfo"; Deserialize reads the same name, so the two
			// must change together.
			return base.Serialize( elementName )
				.AddElement( "Timestamp", Timestamp )
				.AddElement( "Device", DeviceInfo )
				.AddElement( "ChangeType", ChangeType );
		}

		public override void Deserialize( XElement xml )
		{
			base.Deserialize( xml );
			Timestamp = xml.ParseElementAnyNS<DateTime>( "Timestamp" );
			DeviceInfo = xml.ParseElementAnyNS<CoreAnalyticDeviceInfo>( "Device" );
			ChangeType = xml.ParseElementAnyNS<CoreDeviceChangeType>( "ChangeType" );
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
