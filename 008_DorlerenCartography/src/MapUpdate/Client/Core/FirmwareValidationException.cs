namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    using System;
    using Dorleren.Cartography.MapUpdate.Client.Core.Properties;

    /// <summary>
    /// Excption thrown if there was a failure in firmware validation
    /// </summary>
    public class FirmwareValidationException : Exception
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public FirmwareValidationException()
        {
        }

        /// <summary>
        /// Explicit constructor
        /// </summary>
        /// <param name="message">error msg</param>
        public FirmwareValidationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Explicit constructor
        /// </summary>
        /// <param name="message">error msg</param>
        /// <param name="innerException">inner excption</param>
        public FirmwareValidationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Explicit constructor
        /// </summary>
        /// <param name="innerException">inner excption</param>
        public FirmwareValidationException(Exception innerException)
            : base(Resources.InterrogatorFailed, innerException)
        {
        }
    }
}
