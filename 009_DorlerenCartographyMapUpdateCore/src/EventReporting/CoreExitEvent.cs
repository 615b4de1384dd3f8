/*
 * Records how a session ended as an analytic event: its duration, its exit reason and the pages
 * viewed. FolderKey names the queued folder by exit reason. The copy constructor rebuilds the
 * duration and each page view. Serialize and Deserialize handle the base fields first and share
 * element names.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;


namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting
{
	[DataContract]
	public class CoreExitEvent : CoreAnalyticEvent, IGSerializable, IExtensibleDataObject
	{
		[DataMember]
		public CoreDuration Duration { get; set; }

		[DataMember]
		public CoreExitReason ExitReason { get; set; }

		[DataMember]
		public List<CorePageView> PageHistory { get; set; }

		public override string FolderKey
		{
			get
			{
				// An exit with reason Unspecified is filed under a folder ending in
				// "Exit_Unspecified".
				return string.Format( "Exit_{0}", ExitReason );
			}
		}

		public CoreExitEvent() : base()
		{
			Duration = new CoreDuration();
			ExitReason = CoreExitReason.Unspecified;
			PageHistory = new List<CorePageView>();
		}

		public CoreExitEvent( CoreExitEvent other ) : base( other )
		{
			Duration = new CoreDuration( other.Duration );
			ExitReason = other.ExitReason;
			PageHistory = other.PageHistory.CopyEach();
		}

		public override XElement Serialize( string elementName )
		{
			return base.Serialize( elementName )
				.AddElement( "Duration", Duration )
				.AddElement( "ExitReason", ExitReason )
				.AddList( "PageHistory", PageHistory );
		}

		public override void Deserialize( XElement xml )
		{
			base.Deserialize( xml );
			Duration = xml.ParseElementAnyNS<CoreDuration>( "Duration" );
			ExitReason = xml.ParseElementAnyNS<CoreExitReason>( "ExitReason" );
			// The "PageHistory" name must match the one passed to AddList in Serialize, or the
			// history is not read back.
			PageHistory = xml.ParseListAnyNS<CorePageView>( "PageHistory", string.Empty );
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
