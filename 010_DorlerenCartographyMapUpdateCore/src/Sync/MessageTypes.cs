/*
 * Models the messages a device sync exchanges as JSON. DeviceMessage holds the shared header
 * fields plus a raw MetaData object. ConvertToConcrete turns it into a typed subclass. Each
 * subclass constructor first copies the header through the base copy constructor, then reads its
 * own fields out of the source message's MetaData.
 */
using System;
using System.Collections.Generic;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync
{
	using DeviceID = Int64;

	public class DeviceMessage : IJsonMetaObject
	{
		[JsonProperty("messageId")]
		public int MessageID { get; set; }

		[JsonProperty("messageType")]
		public string MessageType { get; set; }
		
		[JsonProperty("messageStatus")]
		public string MessageStatus { get; set; }

		[JsonProperty("deviceId")]
		public DeviceID UnitID { get; set; }

		[JsonProperty("deviceName")]
		public string DeviceName { get; set; }

		[JsonProperty("firmwareVersion")]
		public string FirmwareVersion { get; set; }

		[JsonProperty("wifiSetup")]
		public bool IsWifiSetUp { get; set; }

		[JsonProperty("deviceXmlDataType")]
		public string DeviceXmlDataType { get; set; }

		[JsonProperty("metaData")]
		public JObject MetaData { get; set; }

		public DeviceMessage() { }

		/// <summary>
		/// Copies only the header values. Subclass constructors chain here and read their extra
		/// data from other.MetaData, not from this instance.
		/// </summary>
		public DeviceMessage(DeviceMessage other)
		{
			this.MessageID = other.MessageID;
			this.MessageType = other.MessageType;
			this.MessageStatus = other.MessageStatus;
			this.UnitID = other.UnitID;
			this.DeviceName = other.DeviceName;
			this.FirmwareVersion = other.FirmwareVersion;
			this.DeviceXmlDataType = other.DeviceXmlDataType;
			this.IsWifiSetUp = other.IsWifiSetUp;
		}

		/// <summary>
		/// Lower-cases MessageType before matching, so "Software-Update" also yields
		/// DeviceSoftwareMessage. Any other value, listed or unknown, yields DeviceFileMessage. A
		/// null MessageType throws at ToLowerInvariant.
		/// </summary>
		public object ConvertToConcrete()
		{
			switch(MessageType.ToLowerInvariant())
			{
				case "software-update":
				{
					return new DeviceSoftwareMessage(this);
				}
				// These named types share the default branch, so they are handled exactly like
				// unrecognised types.
				case "activities":
				case "courses":
				case "workouts":
				case "personal-records":
				case "schedules":
				case "settings":
				case "goals":
				case "device-settings":
				case "language-settings":
				case "user-profile":
				case "sports":
				default:
				{
					return new DeviceFileMessage(this);
				}
			}
		}
	}

	public class DeviceFileMessage : DeviceMessage
	{
		public string FileType { get; set; }

		public string MessageUrl { get; set; }

		public bool IsUrlAbsolute { get; set; }

		public string MessageName { get; set; }

		public string GroupName { get; set; }

		public int Priority { get; set; }

		public int MetaDataID { get; set; }

		/// <summary>
		/// Missing string keys give null and a missing "absolute" gives false. "priority" and
		/// "metaDataId" are cast to non-nullable int, so the cast throws if either is absent. A
		/// null MetaData throws on the first lookup.
		/// </summary>
		public DeviceFileMessage(DeviceMessage other)
			: base(other)
		{
			this.FileType = (string)other.MetaData["fileType"];
			this.MessageUrl = (string)other.MetaData["messageUrl"];
			this.IsUrlAbsolute = (bool?)other.MetaData["absolute"] ?? false;
			this.MessageName = (string)other.MetaData["messageName"];
			this.GroupName = (string)other.MetaData["groupName"];
			this.Priority = (int)other.MetaData["priority"];
			this.MetaDataID = (int)other.MetaData["metaDataId"];
		}
	}

	public class DeviceSoftwareMessage : DeviceMessage
	{
		public string PartNumber { get; set; }

		public string Version { get; set; }

		public string Path { get; set; }

		public Int64 FileSize { get; set; }

		public string ServerPath { get; set; }

		public string FileName { get; set; }

		public string FileNameOnDevice { get; set; }

		public string ProductName { get; set; }

		public string DataType { get; set; }

		public string Notes { get; set; }

		public string Instructions { get; set; }

		public List<ChangeLogItem> ChangeLog { get; set; }

		/// <summary>
		/// Reads the software details from the source message's MetaData; absent keys stay null
		/// (FileSize 0).
		/// </summary>
		public DeviceSoftwareMessage(DeviceMessage other)
			: base(other)
		{
			this.PartNumber = (string)other.MetaData["partNumber"];
			this.Version = (string)other.MetaData["version"];
			this.Path = (string)other.MetaData["path"];
			this.FileSize = (long?)other.MetaData["fileSize"] ?? 0;
			this.ServerPath = (string)other.MetaData["serverPath"];
			this.FileName = (string)other.MetaData["fileName"];
			this.FileNameOnDevice = (string)other.MetaData["fileNameOnDevice"];
			this.ProductName = (string)other.MetaData["productName"];
			this.DataType = (string)other.MetaData["dataType"];
			this.Notes = (string)other.MetaData["notes"];
			this.Instructions = (string)other.MetaData["instructions"];
			// An absent "changeLog" key becomes an empty list rather than null, so ChangeLog can
			// be enumerated without a null check.
			var changeLog = other.MetaData["changeLog"];
			this.ChangeLog = changeLog == null ? new List<ChangeLogItem>() : changeLog.ToObject<List<ChangeLogItem>>();
		}
	}

	/// <summary>
	/// Filled by ToObject from the "changeLog" array. It has no JsonProperty attributes, so
	/// Newtonsoft matches JSON names to these property names, ignoring case by default.
	/// </summary>
	public class ChangeLogItem
	{
		public Int64 MessageID { get; set; }

		public string PartNumber { get; set; }

		public string FromVersion { get; set; }

		public string ToVersion { get; set; }

		public string ChangeDetail { get; set; }

		public ChangeLogItem() { }
	}
}
