/*
 * An IOException subtype with the three usual constructors (none, message, message plus inner
 * exception), so handlers that catch IOException also catch it.
 */
using System.IO;

namespace Dorleren.Cartography.MapUpdate.Device.IO
{
    public class AntConnectionFailedException : IOException
    {
        public AntConnectionFailedException()
        {
        }

        public AntConnectionFailedException(string message) : base(message)
        {
        }

        public AntConnectionFailedException(string message, System.Exception inner) : base(message, inner)
        {
        }
    }
}
