namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    using System;
    using Dorleren.Cartography.MapUpdate.Client.Core.Properties;

    /// <summary>
    /// Excption thrown when the device is diconnected
    /// </summary>
    public class DeviceDisconnectedException : Exception
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public DeviceDisconnectedException()
        {
        }

        /// <summary>
        /// Explicit constructor
        /// </summary>
        /// <param name="message">error msg</param>
        public DeviceDisconnectedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Explicit constructor
        /// </summary>
        /// <param name="message">error msg</param>
        /// <param name="innerException">inner excption</param>
        public DeviceDisconnectedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Explicit constructor
        /// </summary>
        /// <param name="innerException">inner excption</param>
        public DeviceDisconnectedException(Exception innerException)
            : base(Resources.DeviceDisconnected, innerException)
        {
        }
    }
}
