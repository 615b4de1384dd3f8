using System;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.MapUpdate.Client.Core.MapUpdate
{
    /// <summary>
    /// Exception thrown if attempting to initilize the routine erase/write map
    /// update operation.
    /// </summary>
    public class InvalidMapInstallException : Exception
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public InvalidMapInstallException() : base("Could not determine how to install map update.")
        {
        }

        /// <summary>
        /// Explicit constructor
        /// </summary>
        /// <param name="message">message describing the cause of the exception</param>
        public InvalidMapInstallException(string message) : base(message)
        {
        }

        /// <summary>
        /// Explicit constructor
        /// </summary>
        /// <param name="message">message describing the cause of the exception</param>
        /// <param name="inner">the exception that is the cause of the current exception</param>
        public InvalidMapInstallException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Explicit constructor
        /// </summary>
        /// <param name="info">The information necessary to serialize or deserialize an object.</param>
        /// <param name="context">Defines the source and destination of a given serialized stream, and provides an additional
        /// caller-defined context.</param>
        protected InvalidMapInstallException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
