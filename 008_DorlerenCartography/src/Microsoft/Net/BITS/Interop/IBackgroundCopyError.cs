/*
 * Read-only view of a BITS job error. GetError gives where it happened as a
 * BackgroundCopyErrorContext, plus the HRESULT. GetFile gives the file involved. The description
 * calls turn both into text for a language id.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Net.BITS.Interop {
    [GuidAttribute("19C613A0-FCB8-4F28-81AE-897C3D078F81")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImportAttribute()]
    internal interface IBackgroundCopyError {
        
        /// <summary>
        /// pContext says which layer failed, e.g. LocalFile or RemoteFile; pCode is the HRESULT.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetError([OutAttribute(), ComAliasNameAttribute("BG_ERROR_CONTEXT")] out BackgroundCopyErrorContext pContext, [OutAttribute(), MarshalAs(UnmanagedType.Error)] out int pCode);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetFile([OutAttribute(), MarshalAs(UnmanagedType.Interface)] out IBackgroundCopyFile pVal);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetErrorDescription([InAttribute()] uint LanguageId, [OutAttribute(), MarshalAs(UnmanagedType.LPWStr)] out string pErrorDescription);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetErrorContextDescription([InAttribute()] uint LanguageId, [OutAttribute(), MarshalAs(UnmanagedType.LPWStr)] out string pContextDescription);
        
        /// <summary>
        /// Protocol in use when the error occurred, such as http.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetProtocol([OutAttribute(), MarshalAs(UnmanagedType.LPWStr)] out string pProtocol);
    }
}
