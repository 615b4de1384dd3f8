/*
 * Reports the end of one stage of an update. It carries optional info blocks for the device, the
 * kind of update, and each of the download, build and install stages. Stage selects which stage
 * block the computed Duration, Result and Error read from. These three are not data members and
 * Serialize does not write them, so after Deserialize they are derived again from the stage block.
 * The copy constructor copies each block that is present and keeps absent ones null. FolderKey
 * files the event under the stage name when CoreEventReporter.LogAnalyticEvent queues it.
 */
using System.Runtime.Serialization;
using System.Xml.Linq;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Serialization;


namespace Dorleren.Cartography.MapUpdate.CoreLibrary.EventReporting
{
	[DataContract]
	public class CoreUpdateStageEndedEvent : CoreAnalyticEvent, IGSerializable, IExtensibleDataObject
	{
		[DataMember]
		public string UpdateKey { get; set; }

		[DataMember]
		public CoreUpdateType UpdateType { get; set; }

		[DataMember]
		public CoreAnalyticUpdateStage Stage { get; set; }

		/// <summary>
		/// Null when the selected stage has no info block, or when Stage is not download, build or
		/// install. For example, Stage = Build with BuildInfo null gives null even if DownloadInfo
		/// is set.
		/// </summary>
		public CoreDuration Duration
		{
			get
			{
				switch ( Stage )
				{
					case CoreAnalyticUpdateStage.Download:
					{
						if ( DownloadInfo == null )
						{
							return null;
						}

						return DownloadInfo.Duration;
					}

					case CoreAnalyticUpdateStage.Build:
					{
						if ( BuildInfo == null )
						{
							return null;
						}

						return BuildInfo.Duration;
					}

					case CoreAnalyticUpdateStage.Install:
					{
						if ( InstallInfo == null )
						{
							return null;
						}

						return InstallInfo.Duration;
					}

					default:
						return null;
				}
			}
		}

		/// <summary>
		/// Uses the same stage choice as Duration but falls back to CoreResult.Unspecified instead
		/// of null, so callers can compare it without a null check.
		/// </summary>
		public CoreResult Result
		{
			get
			{
				switch ( Stage )
				{
					case CoreAnalyticUpdateStage.Download:
					{
						if ( DownloadInfo == null )
						{
							return CoreResult.Unspecified;
						}

						return DownloadInfo.Result;
					}

					case CoreAnalyticUpdateStage.Build:
					{
						if ( BuildInfo == null )
						{
							return CoreResult.Unspecified;
						}

						return BuildInfo.Result;
					}

					case CoreAnalyticUpdateStage.Install:
					{
						if ( InstallInfo == null )
						{
							return CoreResult.Unspecified;
						}

						return InstallInfo.Result;
					}

					default:
						return CoreResult.Unspecified;
				}
			}
		}

		/// <summary>
		/// Uses the same stage choice; a null result means either the stage has no block or its
		/// block holds a null Error.
		/// </summary>
		public CoreException Error
		{
			get
			{
				switch ( Stage )
				{
					case CoreAnalyticUpdateStage.Download:
					{
						if ( DownloadInfo == null )
						{
							return null;
						}

						return DownloadInfo.Error;
					}

					case CoreAnalyticUpdateStage.Build:
					{
						if ( BuildInfo == null )
						{
							return null;
						}

						return BuildInfo.Error;
					}

					case CoreAnalyticUpdateStage.Install:
					{
						if ( InstallInfo == null )
						{
							return null;
						}

						return InstallInfo.Error;
					}

					default:
						return null;
				}
			}
		}

		/// <summary>
		/// The info blocks below are all optional; the default constructor leaves each one null and
		/// the caller fills in only the ones that apply.
		/// </summary>
		[DataMember]
		public CoreAnalyticDeviceInfo DeviceInfo { get; set; }

		[DataMember]
		public CoreAnalyticAppUpdateInfo AppUpdateInfo { get; set; }

		[DataMember]
		public CoreAnalyticSoftwareUpdateInfo SoftwareUpdateInfo { get; set; }

		[DataMember]
		public CoreAnalyticMapUpdateInfo MapUpdateInfo { get; set; }

		[DataMember]
		public CoreAnalyticGarageUpdateInfo GarageUpdateInfo { get; set; }

		[DataMember]
		public CoreAnalyticDownloadInfo DownloadInfo { get; set; }

		[DataMember]
		public CoreAnalyticBuildInfo BuildInfo { get; set; }

		[DataMember]
		public CoreAnalyticInstallInfo InstallInfo { get; set; }

		public override string FolderKey
		{
			get
			{
				// Stage Download gives a folder suffix of "StageEnded_Download".
				return string.Format( "StageEnded_{0}", Stage );
			}
		}

		public CoreUpdateStageEndedEvent() : base()
		{
			UpdateKey = string.Empty;
			// Map is the default update type, unlike Stage, which starts as Unspecified.
			UpdateType = CoreUpdateType.Map;
			Stage = CoreAnalyticUpdateStage.Unspecified;
			DeviceInfo = null;
			AppUpdateInfo = null;
			SoftwareUpdateInfo = null;
			MapUpdateInfo = null;
			GarageUpdateInfo = null;
			DownloadInfo = null;
			BuildInfo = null;
			InstallInfo = null;
		}

		public CoreUpdateStageEndedEvent( CoreUpdateStageEndedEvent other ) : base( other )
		{
			UpdateKey = other.UpdateKey;
			UpdateType = other.UpdateType;
			Stage = other.Stage;
			// Each block is rebuilt through its own copy constructor only when present, so a null
			// in the source stays null in the copy.
			DeviceInfo = other.DeviceInfo == null ? null : new CoreAnalyticDeviceInfo( other.DeviceInfo );
			AppUpdateInfo = other.AppUpdateInfo == null ? null : new CoreAnalyticAppUpdateInfo( other.AppUpdateInfo );
			SoftwareUpdateInfo = other.SoftwareUpdateInfo == null ? null : new CoreAnalyticSoftwareUpdateInfo( other.SoftwareUpdateInfo );
			MapUpdateInfo = other.MapUpdateInfo == null ? null : new CoreAnalyticMapUpdateInfo( other.MapUpdateInfo );
			GarageUpdateInfo = other.GarageUpdateInfo == null ? null : new CoreAnalyticGarageUpdateInfo( other.GarageUpdateInfo );
			DownloadInfo = other.DownloadInfo == null ? null : new CoreAnalyticDownloadInfo( other.DownloadInfo );
			BuildInfo = other.BuildInfo == null ? null : new CoreAnalyticBuildInfo( other.BuildInfo );
			InstallInfo = other.InstallInfo == null ? null : new CoreAnalyticInstallInfo( other.InstallInfo );
		}

		public override XElement Serialize( string elementName )
		{
			// Element names here match the property names and the names Deserialize reads.
			// Duration, Result and Error are left out because they are computed from Stage.
			return base.Serialize( elementName )
				.AddElement( "UpdateKey", UpdateKey )
				.AddElement( "UpdateType", UpdateType )
				.AddElement( "Stage", Stage )
				.AddElement( "DeviceInfo", DeviceInfo )
				.AddElement( "AppUpdateInfo", AppUpdateInfo )
				.AddElement( "SoftwareUpdateInfo", SoftwareUpdateInfo )
				.AddElement( "MapUpdateInfo", MapUpdateInfo )
				.AddElement( "GarageUpdateInfo", GarageUpdateInfo )
				.AddElement( "DownloadInfo", DownloadInfo )
				.AddElement( "BuildInfo", BuildInfo )
				.AddElement( "InstallInfo", InstallInfo );
		}

		public override void Deserialize( XElement xml )
		{
			base.Deserialize( xml );
			UpdateKey = xml.ParseElementAnyNS<string>( "UpdateKey" );
			UpdateType = xml.ParseElementAnyNS<CoreUpdateType>( "UpdateType" );
			// Stage is read before the stage blocks, but the computed properties only read it when
			// called, so the order here does not affect them.
			Stage = xml.ParseElementAnyNS<CoreAnalyticUpdateStage>( "Stage" );
			DeviceInfo = xml.ParseElementAnyNS<CoreAnalyticDeviceInfo>( "DeviceInfo" );
			AppUpdateInfo = xml.ParseElementAnyNS<CoreAnalyticAppUpdateInfo>( "AppUpdateInfo" );
			SoftwareUpdateInfo = xml.ParseElementAnyNS<CoreAnalyticSoftwareUpdateInfo>( "SoftwareUpdateInfo" );
			MapUpdateInfo = xml.ParseElementAnyNS<CoreAnalyticMapUpdateInfo>( "MapUpdateInfo" );
			GarageUpdateInfo = xml.ParseElementAnyNS<CoreAnalyticGarageUpdateInfo>( "GarageUpdateInfo" );
			DownloadInfo = xml.ParseElementAnyNS<CoreAnalyticDownloadInfo>( "DownloadInfo" );
			BuildInfo = xml.ParseElementAnyNS<CoreAnalyticBuildInfo>( "BuildInfo" );
			InstallInfo = xml.ParseElementAnyNS<CoreAnalyticInstallInfo>( "InstallInfo" );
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
