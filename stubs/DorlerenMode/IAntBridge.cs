// Stand-in for DorlerenMode.IAntBridge and AntBridgeException of the C++/CLI DorlerenMode module
// (its native half, 017, cannot be built): the ANT transport the module's ANT link sends its
// frames through, implemented by the caller over its ANT host.
using System;

namespace DorlerenMode
{
    public interface IAntBridge
    {
        /// <summary>
        /// Sends data to the ANT device and returns its reply; waits at most timeout ms.
        /// </summary>
        byte[] ManualTransfer(uint deviceID, byte[] data, uint timeout);
    }

    /// <summary>
    /// Thrown by a bridge; Code is the link error the module reports (6: connection failed,
    /// 9: authentication failed).
    /// </summary>
    public class AntBridgeException : Exception
    {
        public int Code { get; private set; }

        public AntBridgeException(int code, string message, Exception innerException) : base(message, innerException)
        {
            Code = code;
        }
    }
}
