using System;
using System.Runtime.InteropServices;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreService
{
    /// <summary>
    /// kernel32 calls of the service.
    /// </summary>
    internal static class NativeMethods
    {
        [Flags]
        internal enum ExecutionState : uint
        {
            EsSystemRequired = 0x00000001,
            EsContinuous = 0x80000000
        }

        [DllImport("kernel32.dll", EntryPoint = "SetThreadExecutionState", SetLastError = true)]
        private static extern ExecutionState SetThreadExecutionStateNative(ExecutionState esFlags);

        /// <summary>
        /// Tells Windows whether the system may sleep (EsContinuous alone clears an earlier
        /// request). Where kernel32 is missing (Mono on Linux) this only logs a warning.
        /// </summary>
        internal static ExecutionState SetThreadExecutionState(ExecutionState esFlags)
        {
            try
            {
                return SetThreadExecutionStateNative(esFlags);
            }
            catch (Exception exception)
            {
                if (!(exception is DllNotFoundException || exception is EntryPointNotFoundException))
                    throw;
                GLog.Warning("Cannot set the thread execution state: {0}", exception.Message);
                return 0;
            }
        }
    }
}
