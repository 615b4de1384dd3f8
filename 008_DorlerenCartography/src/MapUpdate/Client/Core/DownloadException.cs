/*
 * Exception subclass with no added members. Its four constructors pass the message, inner
 * exception or serialization data straight to Exception, so it can be caught apart from other
 * errors.
 */
using System;
using System.Runtime.Serialization;

namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    public class DownloadException : Exception
    {
        public DownloadException() { }

        public DownloadException(string message) : base(message) { }

        public DownloadException(string message, Exception innerException) : base(message, innerException) { }

        public DownloadException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
