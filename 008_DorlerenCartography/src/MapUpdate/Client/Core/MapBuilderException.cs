/*
 * Exception subclass with no added members. Its four constructors forward the message, inner
 * exception or serialization data unchanged to Exception, so callers can catch it on its own.
 */
using System;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    public class MapBuilderException : Exception
    {
        public MapBuilderException() { }

        public MapBuilderException(string message) : base(message) { }

        public MapBuilderException(string message, Exception innerException) : base(message, innerException) { }

        public MapBuilderException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
