/*
 * Exception subclass with a message-only constructor besides the default.
 */
using System;
namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    public class TokenException : Exception
    {
        public TokenException() { }

        public TokenException(string msg) : base(msg) { }
    }
}
