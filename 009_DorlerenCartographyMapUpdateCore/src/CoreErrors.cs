using System;

namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Exception for any failure during a call to CoreService.
    /// <para>Do not wrap FaultExceptions in this type, or call this type from inside
    /// an iteration of try/catch statements for FaultException types.</para>
    /// </summary>
    public class CoreServiceCallFailedException : Exception
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public CoreServiceCallFailedException() :
            base("Call to CoreService failed.")
        {}

        /// <summary>
        /// Construct an exception with a message.
        /// </summary>
        /// <param name="message">Message for the exception.</param>
        public CoreServiceCallFailedException(string message) :
            base(message)
        {}

        /// <summary>
        /// Construct an exception with a message and wrap another exception.
        /// </summary>
        /// <param name="message">Message for the exception.</param>
        /// <param name="innerException">Exception to wrap.</param>
        public CoreServiceCallFailedException(string message, Exception innerException) :
            base(message, innerException)
        {}

        /// <summary>
        /// Construct an exception that wraps another exception.
        /// </summary>
        /// <param name="innerException">Exception to wrap.</param>
        public CoreServiceCallFailedException(Exception innerException) :
            base("Call to CoreService failed.", innerException)
        {}
    }

    /// <summary>
    /// Exceptions for any unavailability of the CoreService.
    /// <para>Do not wrap FaultExceptions in this type, or call this type from inside
    /// an iteration of try/catch statements for FaultException types.</para>
    /// </summary>
    public class CoreServiceUnavailableException : Exception
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public CoreServiceUnavailableException() :
            base("CoreService is unavailable.")
        {}

        /// <summary>
        /// Construct an exception with a message.
        /// </summary>
        /// <param name="message">Message for the exception.</param>
        public CoreServiceUnavailableException(string message) :
            base(message)
        {}

        /// <summary>
        /// Construct an exception with a message and wrap another exception.
        /// </summary>
        /// <param name="message">Message for the exception.</param>
        /// <param name="innerException">Exception to wrap.</param>
        public CoreServiceUnavailableException(string message, Exception innerException) :
            base(message, innerException)
        {}

        /// <summary>
        /// Construct an exception that wraps another exception.
        /// </summary>
        /// <param name="innerException">Exception to wrap.</param>
        public CoreServiceUnavailableException(Exception innerException) :
            base("CoreService is unavailable.", innerException)
        {}
    }
}
