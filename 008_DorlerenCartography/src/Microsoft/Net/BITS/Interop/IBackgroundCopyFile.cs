/*
 * One file of a BITS job: its remote URL, local path and per-file transfer progress.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Net.BITS.Interop {
    [GuidAttribute("01B7BD23-FB88-4A77-8490-5891D3E4653A")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImportAttribute()]
    internal interface IBackgroundCopyFile {
        
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetRemoteName([OutAttribute(), MarshalAs(UnmanagedType.LPWStr)] out string pVal);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetLocalName([OutAttribute(), MarshalAs(UnmanagedType.LPWStr)] out string pVal);
        
        /// <summary>
        /// Fills the byte counts and the Completed flag for this single file.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetProgress([OutAttribute()] out BackgroundCopyFileProgress pVal);
    }
}
