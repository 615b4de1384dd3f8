/*
 * Gives callers a separate IOException subtype to catch; both constructors only pass the message,
 * and any inner exception, on to IOException.
 */
namespace Dorleren.Cartography.MapUpdate.Device.DataTypes
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;

    public class AuthIOException : IOException
    {
        public AuthIOException(string message, Exception cause)
            : base(message, cause)
        {
        }

        public AuthIOException(string message)
            : base(message)
        {
        }
    }
}
