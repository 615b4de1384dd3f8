// Stands in for the WindowsInstaller interop library (MsiInterop and its enums): the msi.dll calls
// the client uses to run an installer package with its own progress handler. msi.dll exists on
// Windows only; elsewhere the calls throw DllNotFoundException.
using System;
using System.Runtime.InteropServices;

namespace WindowsInstaller
{
    /// <summary>
    /// Receives the installer's messages; a non-zero return tells the installer the message was
    /// handled (and IDCANCEL stops the install).
    /// </summary>
    public delegate int MsiInstallUIHandler(IntPtr context, uint messageType, [MarshalAs(UnmanagedType.LPTStr)] string message);

    /// <summary>
    /// INSTALLUILEVEL values.
    /// </summary>
    [Flags]
    public enum MsiInstallUILevel : uint
    {
        None = 2,
        SourceResOnly = 0x100
    }

    /// <summary>
    /// INSTALLLOGMODE flags: which messages go to the external handler.
    /// </summary>
    [Flags]
    public enum MsiInstallLogMode : uint
    {
        /// <summary>
        /// Every message an external user interface shows: fatal exit, error, warning, user,
        /// info, resolve source, out of disk space, action start and data, progress, common data,
        /// initialize, terminate and show dialog.
        /// </summary>
        ExternalUI = 0x0001 | 0x0002 | 0x0004 | 0x0008 | 0x0010 | 0x0040 | 0x0080 | 0x0100 | 0x0200 | 0x0400 | 0x0800 | 0x1000 | 0x2000 | 0x4000
    }

    /// <summary>
    /// INSTALLMESSAGE types, in the high byte of a handler's messageType.
    /// </summary>
    public enum MsiInstallMessage : uint
    {
        Progress = 0x0A000000
    }

    /// <summary>
    /// Windows Installer return codes.
    /// </summary>
    public enum MsiError : uint
    {
        NoError = 0
    }

    public static class MsiInterop
    {
        [DllImport("msi.dll", CharSet = CharSet.Auto)]
        public static extern MsiInstallUILevel MsiSetInternalUI(MsiInstallUILevel level, ref IntPtr window);

        [DllImport("msi.dll", CharSet = CharSet.Auto)]
        public static extern MsiInstallUIHandler MsiSetExternalUI(MsiInstallUIHandler handler, MsiInstallLogMode filter, IntPtr context);

        [DllImport("msi.dll", CharSet = CharSet.Auto)]
        public static extern MsiError MsiInstallProduct(string product, string commandLine);
    }
}
