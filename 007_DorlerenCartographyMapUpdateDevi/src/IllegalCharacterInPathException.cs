/*
 * An IOException subtype built only from a message and a causing exception; it has no other
 * constructors.
 */
using System;
using System.IO;

namespace Dorleren.Cartography.MapUpdate.Device.IO
{
    public class IllegalCharacterInPathException : IOException
    {
        public IllegalCharacterInPathException(string message, Exception cause) : base(message, cause)
        {
        }
    }
}
