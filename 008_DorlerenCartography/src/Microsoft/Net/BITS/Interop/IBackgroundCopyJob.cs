/*
 * Managed view of a BITS job. Files are added with AddFile or AddFileSet. The job then ends with
 * Complete, which makes the downloaded files usable, or Cancel, which discards them. GetId,
 * GetType_ and GetProgress read its state.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;

namespace Microsoft.Net.BITS.Interop {

    [GuidAttribute("37668D37-507E-4160-9316-26306D150B12")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeLibTypeAttribute(TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    [ComImportAttribute()]
    internal interface IBackgroundCopyJob {

        /// <summary>
        /// cFileCount says how many BG_FILE_INFO entries start at pFileSet, which is passed by ref
        /// as the first element.
        /// </summary>
        [DispIdAttribute(1)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void AddFileSet([InAttribute(), ComAliasNameAttribute("Microsoft.Net.BITS.Interop.wireDWORD")] uint cFileCount, [InAttribute()] ref BG_FILE_INFO pFileSet);
        
        /// <summary>
        /// Adds one remote URL with its local destination path.
        /// </summary>
        [DispIdAttribute(2)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void AddFile([InAttribute(), MarshalAs(UnmanagedType.LPWStr)] string RemoteUrl, [InAttribute(), MarshalAs(UnmanagedType.LPWStr)] string LocalName);
        
        [DispIdAttribute(3)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void EnumFiles([OutAttribute(), MarshalAs(UnmanagedType.Interface)] out IEnumBackgroundCopyFiles pEnum);

        [DispIdAttribute(6)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Cancel();
        
        [DispIdAttribute(7)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Complete();
        
        [DispIdAttribute(8)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetId([OutAttribute(), ComAliasNameAttribute("Microsoft.Net.BITS.Interop.wireGUID")] out Guid pVal);
        
        /// <summary>
        /// Named GetType_ so it is not confused with object.GetType on the managed side.
        /// </summary>
        [DispIdAttribute(9)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetType_([OutAttribute(), ComAliasNameAttribute("Microsoft.Net.BITS.Interop.wireBG_JOB_TYPE")] out BackgroundCopyJobType pVal);
        
        /// <summary>
        /// Totals across all files of the job; BackgroundCopyFileProgress holds the per-file
        /// figures.
        /// </summary>
        [DispIdAttribute(10)]
        [MethodImplAttribute(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetProgress([OutAttribute()] out BackgroundCopyJobProgress pVal);
    }
}
