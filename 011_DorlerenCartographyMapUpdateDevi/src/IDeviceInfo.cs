namespace Dorleren.Cartography.MapUpdate.Device.DataTypes
{
	/// <summary>
	/// Basic information on an attached device: its identity and where it is mounted.
	/// </summary>
	public interface IDeviceInfo : IDeviceIdentifier, IMountable
	{
	}
}
