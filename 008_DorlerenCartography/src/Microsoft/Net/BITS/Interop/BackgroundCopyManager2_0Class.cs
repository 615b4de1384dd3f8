/*
 * COM class wrapper for the BITS manager. It is marked ComImport with a CLSID, so constructing it
 * with new asks COM to create the BITS manager object. The runtime forwards each extern method to
 * that object. Calls made through IBackgroundCopyManager use that interface's slot order, not the
 * order of members here.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Net.BITS.Interop {
    [GuidAttribute("6D18AD12-BDE3-4393-B311-099C346E6DF9")]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [TypeLibTypeAttribute(TypeLibTypeFlags.FCanCreate)]
    [ComImportAttribute()]
    internal class BackgroundCopyManager2_0Class : BackgroundCopyManager2_0, IBackgroundCopyManager {
        
        /// <summary>
        /// DisplayName labels the job; the new job's GUID and interface come back as out values.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void CreateJob([InAttribute(), MarshalAs(UnmanagedType.LPWStr)] string DisplayName, [InAttribute(), ComAliasNameAttribute("BG_JOB_TYPE")] BackgroundCopyJobType Type, [ComAliasNameAttribute("GUID")] out Guid pJobId, [MarshalAs(UnmanagedType.Interface)] out IBackgroundCopyJob ppJob);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void EnumJobs([InAttribute()] uint dwFlags, [MarshalAs(UnmanagedType.Interface)] out IEnumBackgroundCopyJobs ppenum);
        
        /// <summary>
        /// hResult is the error code to explain; LanguageId picks the language of the returned
        /// text.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GetErrorDescription([InAttribute(), MarshalAs(UnmanagedType.Error)] int hResult, [InAttribute()] uint LanguageId, [MarshalAs(UnmanagedType.LPWStr)] out string pErrorDescription);
        
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GetJob([InAttribute(), ComAliasNameAttribute("GUID")] ref Guid jobID, [MarshalAs(UnmanagedType.Interface)] out IBackgroundCopyJob ppJob);
    }
}
