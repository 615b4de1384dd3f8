// Stand-in for ANT_Managed_Library.ANT_Exception of the ANT managed library (not served by any
// registry): the error the library throws when the stick or channel fails.
using System;

namespace ANT_Managed_Library
{
    public class ANT_Exception : Exception
    {
        public ANT_Exception(string message) : base(message)
        {
        }

        internal static ANT_Exception NoStick()
        {
            return new ANT_Exception("No ANT USB stick is attached.");
        }
    }
}
