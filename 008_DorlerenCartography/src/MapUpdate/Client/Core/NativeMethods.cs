using System.Runtime.InteropServices;

namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    public static class NativeMethods
    {
        /// <summary>
        /// Returns true when WinINet sees a connection and fills lpdwFlags with state flags;
        /// dwReserved must be zero.
        /// </summary>
        [DllImport("wininet.dll", CharSet = CharSet.Auto)]
        internal static extern bool InternetGetConnectedState(ref InternetConnectionState_e lpdwFlags, int dwReserved);

        /// <summary>
        /// Flags combine, e.g. LAN with PROXY gives 0x06.
        /// </summary>
        internal enum InternetConnectionState_e : int
        {
            INTERNET_CONNECTION_MODEM = 0x1,
            INTERNET_CONNECTION_LAN = 0x02,
            INTERNET_CONNECTION_PROXY = 0x04,
            INTERNET_CONNECTION_MODEM_BUSY = 0x08,
            INTERNET_CONNECTION_OFFLINE = 0x20,
            INTERNET_CONNECTION_CONFIGURED = 0x40
        }
    }

}
