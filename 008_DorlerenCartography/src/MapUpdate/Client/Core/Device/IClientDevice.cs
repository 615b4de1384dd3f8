using Dorleren.Cartography.MapUpdate.Client.Core.Services;
using Dorleren.Cartography.MapUpdate.Device.DataTypes;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Device
{
    /// <summary>
    /// <para>MapUpdate platform device. This interface is the same as <see cref="Dorleren.Cartography.MapUpdate.Device.DataTypes.IDevice"/>
    ///  with the additional members defined in <see cref="Dorleren.Cartography.MapUpdate.Client.Core"/>.</para>
    /// </summary>
    public interface IClientDevice : IClientDeviceInfo, IAttachedDeviceData, IDevice, IDeviceInfo, IDeviceIdentifier, IMountable
    {
        /// <summary>
        /// The user-friendly firmware version string for this device (e.g. "2.10")
        /// </summary>
        string DisplayFirmwareVersion { get; }

        /// <summary>
        /// True when the device is connected
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// true if this device has an ANT identifier (its' UnitID belongs to the USB-stick range)
        /// </summary>
        bool IsAntDevice { get; }

        /// <summary>
        /// true if the app needs to obtain new OAuth data (e.g. needs to call
        /// <see cref="IOAuthService.ObtainRequestTokenAsync"/>)
        /// </summary>
        bool NeedsNewOAuthData { get; }

        /// <summary>
        /// true if this device needs to authenticate its' user (because, for example, this version
        /// of the app wasn't previously authenticated with this device). If true, we should look
        /// into other ways to authenticate the user. Or ask them - if possible. If not, prompt
        /// them to reconnect the device. (UNLESS HOST since we may (should) always have this setting set)
        /// </summary>
        bool NeedsReAuthentication { get; }

    }
}
