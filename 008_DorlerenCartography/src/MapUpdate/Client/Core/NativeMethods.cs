using System;
using System.Runtime.InteropServices;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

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

        /// <summary>
        /// Flags of SetThreadExecutionState: ES_CONTINUOUS keeps the state until the next call,
        /// ES_SYSTEM_REQUIRED keeps the system from sleeping.
        /// </summary>
        [Flags]
        internal enum ExecutionState : uint
        {
            ES_SYSTEM_REQUIRED = 0x00000001,
            ES_CONTINUOUS = 0x80000000
        }

        [DllImport("kernel32.dll", EntryPoint = "SetThreadExecutionState", SetLastError = true)]
        private static extern ExecutionState SetThreadExecutionStateNative(ExecutionState esFlags);

        /// <summary>
        /// Tells Windows whether the system must stay awake; returns the previous state, or 0 when
        /// it failed. Where kernel32 lacks the call (not Windows), nothing is kept awake and 0 is
        /// returned, so the caller's work goes on.
        /// </summary>
        internal static ExecutionState SetThreadExecutionState(ExecutionState esFlags)
        {
            try
            {
                return SetThreadExecutionStateNative(esFlags);
            }
            catch (Exception e)
            {
                if (!(e is DllNotFoundException || e is EntryPointNotFoundException))
                    throw;
                GLog.Warning("SetThreadExecutionState({0}) is not available here: {1}", esFlags, e.Message);
                return 0;
            }
        }
    }

}
