/*
 * Exception type with the four usual constructors: no arguments, a message, a message with an
 * inner exception, and a protected constructor that rebuilds the exception from SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Exceptions
{
    public class InvalidReferenceCodeException : Exception
    {
        public InvalidReferenceCodeException()
        {
        }

        public InvalidReferenceCodeException(string message) 
            : base(message)
        {
        }

        public InvalidReferenceCodeException(string message, Exception inner) 
            : base(message, inner)
        {
        }

        /// <summary>
        /// Deserialization calls this constructor, and the base class restores the message and
        /// inner exception from the stored info.
        /// </summary>
        protected InvalidReferenceCodeException(
            SerializationInfo info, 
            StreamingContext context)
            : base(info, context)
        {
        }
    }
}
