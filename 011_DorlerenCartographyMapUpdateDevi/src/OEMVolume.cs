using System.Runtime.Serialization;

namespace Dorleren.Cartography.MapUpdate.Device.DataTypes
{
	/// <summary>
	/// The OEMVolume data type.
	/// </summary>
	[DataContract]
	public class OEMVolume
	{
		/// <summary>
		/// The volume name.
		/// </summary>
		[DataMember]
		public string Name { get; set; }

		/// <summary>
		/// The volume id.
		/// </summary>
		[DataMember]
		public long ID { get; set; }

		/// <summary>
		/// The free space.
		/// </summary>
		[DataMember]
		public long FreeSpace { get; set; }

		/// <summary>
		/// The permissions.
		/// </summary>
		[DataMember]
		public short Permissions { get; set; }

		/// <summary>
		/// The OEMVolume data type constructor.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="id">The identifier.</param>
		/// <param name="freeSpace">The free space.</param>
		/// <param name="permissions">The permissions.</param>
		public OEMVolume(string name, long id, long freeSpace, short permissions)
		{
			Name = name;
			ID = id;
			FreeSpace = freeSpace;
			Permissions = permissions;
		}
	}
}
