namespace Dorleren.Cartography.MapUpdate.Device.DataTypes
{
    using System;

    /// <summary>
    /// Class to reports when a device has been attached or removed by unit ID.
    /// </summary>
    public class DeviceEventArgs : EventArgs
    {
        /// <summary>
        /// Gets identifier for the attached storage device.
        /// </summary>
        public long UnitID { get; private set; }

        /// <summary>
        /// Carries the unit ID of the device that was attached or removed.
        /// </summary>
        public DeviceEventArgs(long unitID)
        {
            this.UnitID = unitID;
        }
    }
}
