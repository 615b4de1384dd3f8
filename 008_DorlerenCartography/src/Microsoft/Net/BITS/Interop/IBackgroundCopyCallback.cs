/*
 * COM callback interface that BITS calls on job events. It matches the notify flags: Transferred,
 * Error and Modification lead to the three methods below.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Net.BITS.Interop {
    [GuidAttribute("97EA99C7-0186-4AD4-8DF9-C5B4E0ED6B22")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImportAttribute()]
    internal interface IBackgroundCopyCallback {
        
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void JobTransferred([InAttribute(), MarshalAs(UnmanagedType.Interface)] IBackgroundCopyJob pJob);
        
        /// <summary>
        /// pError describes the failure and comes with the job it belongs to.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void JobError([InAttribute(), MarshalAs(UnmanagedType.Interface)] IBackgroundCopyJob pJob, [InAttribute(), MarshalAs(UnmanagedType.Interface)] IBackgroundCopyError pError);
        
        /// <summary>
        /// Called when the job changes in any way; dwReserved is reserved.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void JobModification([InAttribute(), MarshalAs(UnmanagedType.Interface)] IBackgroundCopyJob pJob, [InAttribute()] uint dwReserved);
    }
}
