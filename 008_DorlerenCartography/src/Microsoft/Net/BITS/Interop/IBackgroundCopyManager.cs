/*
 * Entry point of BITS: it creates jobs, fetches one by GUID, enumerates jobs and turns an HRESULT
 * into text. BackgroundCopyManager2_0Class implements it.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Net.BITS.Interop {
    /// <summary>
    /// Method order sets the vtable slot each call uses, so members keep the native order:
    /// CreateJob, GetJob, EnumJobs, GetErrorDescription.
    /// </summary>
    [GuidAttribute("5CE34C0D-0DC9-4C1F-897C-DAA1B78CEE7C")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeLibTypeAttribute(TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    [ComImportAttribute()]
    internal interface IBackgroundCopyManager {
        
        /// <summary>
        /// The DispId values are not in call order; on an IUnknown interface only the declaration
        /// order decides which native slot is called. Type picks Download, Upload or UploadReply.
        /// </summary>
        [DispIdAttribute(1)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void CreateJob([InAttribute(), MarshalAs(UnmanagedType.LPWStr)] string DisplayName, [InAttribute(), ComAliasNameAttribute("Microsoft.Net.BITS.Interop.wireBG_JOB_TYPE")] BackgroundCopyJobType Type, [ComAliasNameAttribute("Microsoft.Net.BITS.Interop.wireGUID")] out Guid pJobId, [OutAttribute(), MarshalAs(UnmanagedType.Interface)] out IBackgroundCopyJob ppJob);
        
        /// <summary>
        /// Looks up an existing job by its GUID, passed by ref as a native GUID pointer.
        /// </summary>
        [DispIdAttribute(4)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetJob([InAttribute(), ComAliasNameAttribute("Microsoft.Net.BITS.Interop.wireGUID")] ref Guid jobID, [OutAttribute(), MarshalAs(UnmanagedType.Interface)] out IBackgroundCopyJob ppJob);
        
        /// <summary>
        /// dwFlags chooses which jobs to list; 0 lists the caller's own jobs.
        /// </summary>
        [DispIdAttribute(2)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void EnumJobs([InAttribute(), ComAliasNameAttribute("Microsoft.Net.BITS.Interop.wireBG_JOB_ENUM")] uint dwFlags, [OutAttribute(), MarshalAs(UnmanagedType.Interface)] out IEnumBackgroundCopyJobs ppenum);
        
        /// <summary>
        /// Converts an HRESULT from any BITS call into text in the given language.
        /// </summary>
        [DispIdAttribute(3)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetErrorDescription([InAttribute(), MarshalAs(UnmanagedType.Error)] int hResult, [InAttribute()] uint LanguageId, [OutAttribute(), MarshalAs(UnmanagedType.LPWStr)] out string pErrorDescription);
    }
}
