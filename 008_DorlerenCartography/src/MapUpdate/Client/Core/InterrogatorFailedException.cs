namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    using System;
    using Dorleren.Cartography.MapUpdate.Client.Core.Properties;

    /// <summary>
    /// Excption thrown if there was a failure with Interrogator
    /// </summary>
    public class InterrogatorFailedException : Exception
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public InterrogatorFailedException()
        {
        }

        /// <summary>
        /// Explicit constructor
        /// </summary>
        /// <param name="message">error msg</param>
        public InterrogatorFailedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Explicit constructor
        /// </summary>
        /// <param name="message">error msg</param>
        /// <param name="innerException">inner excption</param>
        public InterrogatorFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Explicit constructor
        /// </summary>
        /// <param name="innerException">inner excption</param>
        public InterrogatorFailedException(Exception innerException)
            : base(Resources.InterrogatorFailed, innerException)
        {
        }
    }
}
