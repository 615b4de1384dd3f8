/*
 * Serializable description of ConnectIq apps: an outer type holds a maximum app count and a
 * sequence of nested per-app records, each with name, store id, app id, app type, version and file
 * name. DataContract serialization reads and writes the private fields directly, while the
 * properties have protected setters, so values are set only by constructors, subclasses or
 * deserialization.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.MapUpdate.Device.DataTypes
{
	[DataContract]
	public class IQAppsDataType
	{
		[DataMember]
		private int m_maxApps;

		[DataMember]
		private IEnumerable<IQAppDataType> m_apps;
	
		public int MaxApps
		{
			get { return m_maxApps; }
			protected set { m_maxApps = value; }
		}

		public IEnumerable<IQAppDataType> Apps
		{
			get { return m_apps; }
			protected set { m_apps = value; }
		}

		public IQAppsDataType(int maxApps, IEnumerable<IQAppDataType> apps)
		{
			MaxApps = maxApps;
			Apps = apps;
		}

		/// <summary>
		/// The nested class carries its own DataContract, so its DataMember fields serialize
		/// along with the outer type.
		/// </summary>
		[DataContract]
		public class IQAppDataType
		{
			[DataMember]
			private string m_appName;

			[DataMember]
			private string m_storeId;

			[DataMember]
			private string m_appId;

			/// <summary>
			/// AppDataType has no member with value zero, so an unset field holds a value outside
			/// the named members.
			/// </summary>
			[DataMember]
			private AppDataType m_appType;

			[DataMember]
			private int m_version;

			[DataMember]
			private string m_fileName;

			public string AppName
			{
				get { return m_appName; }
				protected set { m_appName = value; }
			}

			public string StoreId
			{
				get { return m_storeId; }
				protected set { m_storeId = value; }
			}

			public string AppId
			{
				get { return m_appId; }
				protected set { m_appId = value; }
			}

			public AppDataType AppType
			{
				get { return m_appType; }
				protected set { m_appType = value; }
			}

			public int Version
			{
				get { return m_version; }
				protected set { m_version = value; }
			}

			public string FileName
			{
				get { return m_fileName; }
				protected set { m_fileName = value; }
			}

			public IQAppDataType(string appName, string storeId, string appId, AppDataType appType, int version, string fileName)
			{
				AppName = appName;
				StoreId = storeId;
				AppId = appId;
				AppType = appType;
				Version = version;
				FileName = fileName;
			}
		}
	}
}
