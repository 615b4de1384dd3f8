using Dorleren.Cartography.MapUpdate.Device.IO;

namespace Dorleren.Cartography.MapUpdate.CoreService.Device
{
    /// <summary>
    /// Provides an IDeviceIO instance for the CoreService.
    /// </summary>
    public static class CoreDeviceIO
    {
        /// <summary>
        /// Gets or sets the IDeviceIO singleton instance.
        /// </summary>
        public static IDeviceIO Instance
        {
            // Has no default value; it stays null until something assigns it.
            get;

            set;
        }
    }
}
