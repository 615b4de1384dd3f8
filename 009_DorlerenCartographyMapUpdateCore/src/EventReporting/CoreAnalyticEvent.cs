using System.Runtime.Serialization;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;


namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting
{
	/// <summary>
	/// Base of the usage events that CoreEventReporter queues and the service transmits. The queued
	/// file holds the event under its type name, so each derived type writes the base members
	/// first through base.Serialize.
	/// </summary>
	[DataContract]
	[KnownType( typeof( CoreLaunchEvent ) )]
	[KnownType( typeof( CoreExitEvent ) )]
	[KnownType( typeof( CoreDeviceChangedEvent ) )]
	[KnownType( typeof( CoreUpdateStageEndedEvent ) )]
	public abstract class CoreAnalyticEvent : IGSerializable
	{
		[DataMember]
		public string ApplicationComponent { get; set; }

		[DataMember]
		public string ApplicationVersion { get; set; }

		/// <summary>
		/// Suffix of the queued folder name, e.g. "Exit_Unspecified".
		/// </summary>
		public abstract string FolderKey { get; }

		protected CoreAnalyticEvent()
		{
			ApplicationComponent = "Unspecified";
			ApplicationVersion = "Unspecified";
		}

		protected CoreAnalyticEvent( CoreAnalyticEvent other )
		{
			ApplicationComponent = other.ApplicationComponent;
			ApplicationVersion = other.ApplicationVersion;
		}

		public virtual XElement Serialize( string elementName )
		{
			return new XElement( elementName )
				.AddElement( "ApplicationComponent", ApplicationComponent )
				.AddElement( "ApplicationVersion", ApplicationVersion );
		}

		public virtual void Deserialize( XElement xml )
		{
			ApplicationComponent = xml.ParseElementAnyNS<string>( "ApplicationComponent" );
			ApplicationVersion = xml.ParseElementAnyNS<string>( "ApplicationVersion" );
		}
	}
}
