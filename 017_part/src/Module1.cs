internal partial class Module1
{
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int cvf;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static b.Progress.State cvi;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static bool cvk;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static b.Progress.State cvn;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int cvp;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static b.Progress.State cvs;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static b.Progress.State cvv;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe void* cwk;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int cwl;

    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint=@"DecodePointer")]
    [System.Security.SecurityCritical]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* DecodePointer(void* Ptr);

    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint=@"EncodePointer")]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [System.Security.SecurityCritical]
    public static extern unsafe void* EncodePointer(void* Ptr);

    /// <summary>
    /// Calls with ThisCall pass the first pointer argument as the object that the native member
    /// works on. ewm is called with a container's own address in two places: just before each
    /// vector-style release in this class frees the element block (cxb, dbi, dbl and the others),
    /// and in ecr, edx and ejk before the end pointer is moved back.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ewm(std._Container_base0* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe glo.Assert_t* ewn(glo.Assert_t* p0, sbyte* p1, ushort p2);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ewo(std.exception* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* ewp(uint p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.exception* ewq(std.exception* p0, std.exception* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe glo.Exception_t* ewr(glo.Exception_t* p0, glo.Exception_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ews(glo.Exception_t* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ewt(sbyte* p0);

    /// <summary>
    /// Copies by byte count and allows the source and destination ranges to overlap. dcs, eqr and
    /// eso convert element counts to bytes before calling it, so the third argument here is never
    /// an element count.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* memmove(void* p0, void* p1, uint p2);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ewu(sbyte* p0);

    /// <summary>
    /// Allocation entry point used by eah and by the ena to eno and etu allocators. Each caller
    /// tests the result for null before using it.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* @new(uint p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void ewv();

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxDetectRethrow(void* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void eww(void* p0);

    /// <summary>
    /// Frees a block by address. The release helpers below pass it the first word of a container or
    /// holder. The two-argument delete further down is a separate method whose body is empty.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void delete(void* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.ci* ewx(std.ci* p0, ushort p1);

    /// <summary>
    /// dbg calls ewy twice on the same object. The first result is discarded, and the second is the
    /// pointer handed to delete.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* ewy(std.dg* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* ewz(std.dg* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* exa(std.dg* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void exb(std.dg* p0, char* p1, char* p2, char* p3);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* exc(std.dg* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void exd(std.dg* p0, char* p1, char* p2);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void exd(std.dg* p0, char* p1, char* p2, char* p3);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
    internal static extern unsafe char exe(std.dh* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.dh* exf(std.dh* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.ci* exg(std.ci* p0, std.dg* p1, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p2, int p3);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.dg* exh(std.dg* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe long exi(std.dg* p0, char* p1, long p2);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ushort exj(std.dg* p0, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)] char p1);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe long exk(std.ios_base* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe long exk(std.ios_base* p0, long p1);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* exl(std.dg* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void exm(std.dg* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void exn(std.ci* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* exo(std.dg* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void exp(std.ci* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.dg* exq(std.dh* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void exr(std.dh* p0, int p1, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p2);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.ci* exs(std.ci* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.ci* ext(std.dh* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern bool exu();

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int exv(std.ios_base* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool exw(std.ios_base* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void exx(thr.Progress_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void exy(bin.ifstream* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe bin.ifstream* exz(bin.ifstream* p0, std.p* p1, fil.FileIntf_t.ShareMode_t p2, int p3);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ant.IoLink_t* eya(ant.IoLink_t* p0, ant.DeviceManager_t* p1, thr.CancelRequested_t* p2, win.DebugServer_t* p3);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe win.DebugServer_t* eyb(win.DebugServer_t* p0, std.p* p1, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void eyc(ioa.FileSender_t* p0, ushort p1, uint p2, bin.istream* p3, thr.cq* p4, glo.bi p5);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void eyd(ioa.FileSender_t* p0, ushort p1, thr.cq* p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void eye(ioa.FileSender_t* p0, ushort p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void eyf(glo.Terminate_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe win.Error_t* eyg(win.Error_t* p0, sbyte* p1, ushort p2);

    /// <summary>
    /// czp calls this for any stored handle value other than -1 and writes -1 right after. A second
    /// czp on the same wrapper therefore does nothing.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CloseHandle(void* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void eyh(glo.Timeout_t* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* __RTDynamicCast(void* p0, int p1, void* p2, void* p3, int p4);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool eyi(win.Version_t* p0, win.Version_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool eyj(ioa.Protocols_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool eyk(ioa.Protocols_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool eyl(ioa.Protocols_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool eym(ioa.Protocols_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool eyn(ioa.Protocols_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool eyo(ioa.Protocols_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool eyp(ioa.Protocols_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool eyq(ioa.Protocols_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool eyr(ioa.Protocols_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void eys([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p0, sbyte* p1, ushort p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void eyt(glo.CommunicationsError_t* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void eyu(std.dh* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void eyv(win.AppMetaDataContainer_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe win.Version_t* cza(win.Version_t* p0, std.p* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int eyw();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.p* ddc(std.p* p0, sbyte* p1, int* p2, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p3);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe fdb.CourseWithCoursePoints_t* eyx(fdb.CourseWithCoursePoints_t* p0, fdb.CourseWithCoursePoints_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe fdb.WorkoutWithSport_t* eyy(fdb.WorkoutWithSport_t* p0, fdb.WorkoutWithSport_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe wd1.AbstractStepPtr_t* eyz(wd1.AbstractStepPtr_t* p0, wd1.AbstractStepPtr_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tc2.AbstractStepPtr_t* eza(tc2.AbstractStepPtr_t* p0, tc2.AbstractStepPtr_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tc1.AbstractStepPtr_t* ezb(tc1.AbstractStepPtr_t* p0, tc1.AbstractStepPtr_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ezc(win.DebugServer_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe win.CriticalSection_t* ezd();

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.ThisCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void eze(std._Container_base0* p0, std._Container_base0* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tc2.AbstractSourcePtr_t* ezf(tc2.AbstractSourcePtr_t* p0, tc2.AbstractSourcePtr_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.p* ezg(std.p* p0, glo.Time_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ezh(xml.DomElement_t* p0, std.p* p1, std.p* p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe xml.DomElement_t* ezi(xml.DomDocument_t* p0, xml.DomElement_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ezj(xml.DomElement_t* p0, xercesc_3_1.DOMAttr* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe xercesc_3_1.DOMAttr* ezk(xml.DomDocument_t* p0, std.p* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ezl(xml.DomElement_t* p0, xml.DomElement_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ezl(xml.DomElement_t* p0, xercesc_3_1.DOMNode* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe xercesc_3_1.DOMText* ezm(xml.DomDocument_t* p0, std.p* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ezn(xml.DomElement_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe xml.OptXercesString_t* ezo(xml.DomElement_t* p0, xml.OptXercesString_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe xml.OptXercesString_t* ezp(xml.DomElement_t* p0, xml.OptXercesString_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe xml.DomElement_t* ezq(xml.DomDocument_t* p0, xml.DomElement_t* p1, xml.OptXercesString_t* p2, xml.OptXercesString_t* p3, std.p* p4);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ezr(xml.DomDocument_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe xml.DomDocument_t* ezs(xml.DomDocument_t* p0, xml.DomElement_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ezt(ioa.Channel_t* p0, ioa.ProductInventory_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool ezu(ioa.Protocols_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ftx.CalorieBurnData_t* ezv(fdb.UserProfileActivities_t* p0, ftx.CalorieBurnData_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool ezw(fdb.UserProfileActivities_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ftx.UserProfile_t* ezx(fdb.UserProfileData_t* p0, ftx.UserProfile_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ezy(ftx.Channel_t* p0, ftx.UserProfile_t* p1, thr.fc* p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ezz(tcx.UserProfileDocument_t* p0, fdb.UserProfileData_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tcx.UserProfileDocument_t* faa(tcx.UserProfileDocument_t* p0, std.p* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe fdb.UserProfileData_t* fab(fdb.UserProfileData_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void fac(tcx.ActivityGoalsDocument_t* p0, fdb.ActivityGoals_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tcx.ActivityGoalsDocument_t* fad(tcx.ActivityGoalsDocument_t* p0, std.p* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe fdb.ActivityGoals_t* fae(fdb.ActivityGoals_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void faf(ftx.Channel_t* p0, ftx.Courses_t* p1, thr.fc* p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void fag(fdb.CourseData_t* p0, ftx.CourseLimits_t* p1, fdb.CourseData_t* p2, thr.CancelRequested_t* p3, thr.fc* p4);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void fah(ftx.Channel_t* p0, fdb.CourseData_t* p1, thr.fc* p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ftx.CourseLimits_t* fai(ftx.Channel_t* p0, ftx.CourseLimits_t* p1, thr.fc* p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void faj(tcx.CourseDocument_t* p0, fdb.CourseData_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tcx.CourseDocument_t* fak(tcx.CourseDocument_t* p0, std.p* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void fal(ftx.Channel_t* p0, std.mr* p1, std.ms* p2, thr.fc* p3);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe glo.GpsTime_t* fam(glo.GpsTime_t* p0, glo.Time_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void fan(fdb.WorkoutData_t* p0, fdb.WorkoutData_t* p1, ftx.WorkoutLimits_t* p2, thr.CancelRequested_t* p3, thr.fc* p4);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void fao(ftx.Channel_t* p0, fdb.WorkoutData_t* p1, thr.fc* p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ftx.WorkoutLimits_t* fap(ftx.Channel_t* p0, ftx.WorkoutLimits_t* p1, thr.fc* p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void faq(fdb.WorkoutData_t* p0, fdb.WorkoutFolder_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint far(fdb.WorkoutFolder_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void fas(tcx.WorkoutDocument_t* p0, fdb.WorkoutFolder_t* p1, glo.mq* p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void fat(fdb.WorkoutFolder_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe fdb.WorkoutFolder_t* fau(fdb.WorkoutFolder_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tcx.WorkoutDocument_t* fav(tcx.WorkoutDocument_t* p0, std.p* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe fdb.WorkoutData_t* faw(fdb.WorkoutData_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void fax(ftx.Channel_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void fay(fdb.FitnessData_t* p0, thr.CancelRequested_t* p1, std.p* p2, thr.fc* p3);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void faz(fdb.FitnessData_t* p0, ftx.FitnessData_t* p1, fdb.Creator_t* p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void fba(ftx.Channel_t* p0, std.na* p1, std.mo* p2, std.mp* p3, thr.fc* p4);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ftx.Channel_t* fbb(ftx.Channel_t* p0, iol.Link_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe thr.CancelRequestedFunctor_t* fbc(thr.CancelRequestedFunctor_t* p0, thr.Object_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.nf* fbd(fdb.FitnessTrack_t* p0, std.nf* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.p* fbe(glo.Time_t* p0, std.p* p1, glo.Time_t.DateFormatFlag_t p2, glo.Time_t.TimeFormatFlag_t p3);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void fbf(fdb.Course_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe win.DebugServer_t* fbg();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe wx1.DurationPtr_t* fbh(wx1.DurationPtr_t* p0, wx1.DurationPtr_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe wx1.ZonePtr_t* fbi(wx1.ZonePtr_t* p0, wx1.ZonePtr_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void fbj(wx1.ZonePtr_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void fbk(xml.Wildcards_t* p0, xml.DomElement_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void fbl(wx1.DurationPtr_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.p* fbm(std.p* p0, char* p1, char* p2, sbyte* p3, ushort p4);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void fbn(glo.GpsTime_t* p0, bin.ostream* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void fbo(glo.GpsTime_t* p0, bin.istream* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void fbp(ftx.String_t* p0, bin.ostream* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void fbq(ftx.String_t* p0, bin.istream* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ftx.Cadence_t* fbr(ftx.Cadence_t* p0, byte* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe glo.Time_t* fbs(glo.Time_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void fbt(win.DebugServer_t* p0, sbyte* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tc2.Application_t* fbu(tc2.AbstractSourcePtr_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe fdb.ApplicationSource_t* fbv(fdb.ApplicationSource_t* p0, tc2.Application_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool fbw(tc2.AbstractSourcePtr_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe tc2.Device_t* fbx(tc2.AbstractSourcePtr_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe fdb.DeviceSource_t* fby(fdb.DeviceSource_t* p0, tc2.Device_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool fbz(tc2.AbstractSourcePtr_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe glo.OutOfRange_t* fca(glo.OutOfRange_t* p0, sbyte* p1, ushort p2, std.p* p3);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.p* fcb(std.p* p0, char* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.p* fcc(std.p* p0, std.p* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.p* fcb(std.p* p0, std.p* p1);

    /// <summary>
    /// deq wraps this. The critical section must have been entered on the same thread, and each
    /// enter needs exactly one matching leave.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void LeaveCriticalSection(_RTL_CRITICAL_SECTION* p0);

    /// <summary>
    /// Pairs with LeaveCriticalSection through deq. On the same thread, the number of enters must
    /// equal the number of leaves, or the section stays owned.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void EnterCriticalSection(_RTL_CRITICAL_SECTION* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe bin.ostream* fcd(bin.ostream* p0, byte p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.p* ddc(std.p* p0, std.q* p1, int* p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe bin.istream* fce(bin.istream* p0, sbyte* p1, uint p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe bin.istream* fcf(bin.istream* p0, byte* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe bin.ostream* fcd(bin.ostream* p0, uint p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe bin.istream* fcf(bin.istream* p0, uint* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe iol.Frame_t* ddj(iol.Frame_t* p0, ushort p1, iol.FrameStream_t* p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe bin.ostream* fcd(bin.ostream* p0, std.p* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe bin.ostream* fcd(bin.ostream* p0, ushort p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe bin.ostream* fcd(bin.ostream* p0, short p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe bin.istream* fcf(bin.istream* p0, std.p* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int fcg();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe bin.istream* fcf(bin.istream* p0, ushort* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe bin.istream* fcf(bin.istream* p0, short* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe bin.stringstream* fch(bin.stringstream* p0, std.u* p1, int p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe glo.CommunicationsError_t* fci(glo.CommunicationsError_t* p0, sbyte* p1, ushort p2, std.p* p3);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void fcj(iol.Frame_t* p0, std.ci* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static extern unsafe bool fck(glo.Time_t* p0, glo.Time_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void fcl(bin.ostream* p0, glo.bk* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void fcm(bin.istream* p0, glo.bk* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe win.Timer_t* fcn(win.Timer_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe thr.Progress_t* fco(thr.Progress_t* p0, uint p1, uint p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.p* fcp(glo.TimeSpan_t* p0, std.p* p1, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p2);

    /// <summary>
    /// Fills the Duration_t passed second from the Timer_t passed first. ert and esb call it on a
    /// timer located 48 bytes into their own object and return the filled duration.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe win.Duration_t* fcq(win.Timer_t* p0, win.Duration_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void fcr(win.Timer_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void fcs(thr.Progress_t* p0, uint p1, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p2);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void fct(thr.Progress_t* p0, uint p1);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SetEvent(void* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* CreateEventW(_SECURITY_ATTRIBUTES* p0, int p1, int p2, char* p3);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint SizeofResource(HINSTANCE__* p0, HRSRC__* p1);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* LockResource(void* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* LoadResource(HINSTANCE__* p0, HRSRC__* p1);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HRSRC__* FindResourceW(HINSTANCE__* p0, char* p1, char* p2);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HINSTANCE__* GetModuleHandleW(char* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void fcu(iou.RgnPkgSender_t* p0, bin.ifstream* p1, thr.cq* p2, thr.CancelRequested_t* p3);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void fcv(glo.InvalidInput_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe iou.UsbLink_t* fcw(iou.UsbLink_t* p0, thr.CancelRequested_t* p1, std.p* p2, iou.UsbLink_t.PacketCheckingMode_t p3, win.Duration_t p4);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe glo.InvalidInput_t* fcx(glo.InvalidInput_t* p0, std.p* p1, sbyte* p2, ushort p3);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint fcy(ioa.Channel_t* p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ioa.Channel_t* fcz(ioa.Channel_t* p0, iol.Link_t* p1);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* _getFiberPtrId();

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void _amsg_exit(int p0);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);

    /// <summary>
    /// evk calls this only while cwd is set, and then marks native startup as uninitialized. A
    /// second evk therefore skips it.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [System.Runtime.InteropServices.DllImport("", EntryPoint=@"", SetLastError=true, CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();

    /// <summary>
    /// The same address is reinterpreted, not adjusted, as the glo exception base. That works only
    /// because the base part sits at the start of the thr exception, and ews then destroys it.
    /// </summary>
    internal static unsafe void cws(thr.Exception_t* e)
    {
        ews((glo.Exception_t*)e);
    }

    /// <summary>
    /// A std.u is released the same way as the other three-word containers: cxb frees the block and
    /// zeroes the words.
    /// </summary>
    internal static unsafe void cwx(std.u* e)
    {
        cxb(e);
    }

    /// <summary>
    /// Returns the object the wrapper's GCHandle currently targets, cast to IAntBridge. The wrapper
    /// must have been set up by dat and not yet freed by dau. A null target comes back as null; a
    /// target of another type makes the cast throw.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe DorlerenMode.IAntBridge cwy(w* e)
    {
        // The handle value is stored in, and read from, a 32-bit word. The wrapper layout
        // therefore assumes 4-byte pointers.
        System.IntPtr target;
        target = new System.IntPtr(*(int*)e);
        System.Runtime.InteropServices.GCHandle handle;
        // The conversion rebuilds the same handle dat allocated, so no new handle is created here
        // and nothing needs freeing.
        handle = (System.Runtime.InteropServices.GCHandle)target;
        return (DorlerenMode.IAntBridge)handle.Target;
    }

    /// <summary>
    /// Releases a three-word container (pointers at offsets 0, 4 and 8) without any per-element
    /// cleanup, so it only suits element types that need none. Afterwards all three words are zero,
    /// so a second call returns at the first test.
    /// </summary>
    internal static unsafe void cxb(std.u* e)
    {
        // A zero first word means no block is owned, so neither ewm nor delete runs.
        if (*(int*)e == 0) return;
        // ewm runs while the container still holds its pointers, before the block is freed.
        ewm((std._Container_base0*)e);
        delete(*(int*)e);
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)((nint)e + 8) = 0;
    }

    /// <summary>
    /// The runtime_error is passed at the same address to ewo, which destroys it through its
    /// exception base.
    /// </summary>
    internal static unsafe void cxl(std.runtime_error* e)
    {
        ewo((std.exception*)e);
    }

    /// <summary>
    /// Builds a narrow string in place at e from the zero-terminated bytes at _Ptr. The words at
    /// offsets 16 and 20 are zeroed first so that cxs sees an empty object rather than leftover
    /// memory. The bytes are then counted and handed to cxn. For "abc" the scan stops three bytes
    /// in and the length is 3; an empty string gives 0.
    /// </summary>
    internal static unsafe std.q* cxo(std.q* e, sbyte* _Ptr)
    {
        *(int*)((nint)e + 16) = 0;
        *(int*)((nint)e + 20) = 0;
        // The false argument is the construction-time call; cxp passes true on release.
        cxs(e, false, 0u);
        sbyte* end;
        uint length;
        // The first byte is tested before the do-while loop because that loop steps forward before
        // it tests. Without this guard, an empty string would be read past its terminator.
        if (*_Ptr == 0) 
        {
            length = 0u;
        }
        else
        {
            end = _Ptr;
            do
            {
                end++;
            } while (*end != 0);
            // The length is the byte distance from _Ptr to the terminator. The terminator itself
            // is not counted.
            length = (uint)(int)((nint)end - (nint)_Ptr);
        }

        // cxn receives the start pointer and the counted length, not a terminated string.
        cxn(e, _Ptr, length);
        return e;
    }

    /// <summary>
    /// Release counterpart of cxo. It calls cxs with true, where cxo passes false.
    /// </summary>
    internal static unsafe void cxp(std.q* e)
    {
        cxs(e, true, 0u);
    }

    /// <summary>
    /// Two-argument delete with an empty body. The try/finally failure paths in dce, dcs, dxy and
    /// dxz call it, and it frees nothing, so those paths leave the storage with whoever owns it.
    /// </summary>
    internal static unsafe void delete(void* pointer, void* place)
    {
    }

    /// <summary>
    /// Returns true when either of the two lowest bits of the state word at offset 4 is set, and
    /// false only when both are clear. For example, state 2 or 3 gives true, while state 4 alone
    /// gives false.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool cxv(bin.ios* e)
    {
        int t, s;
        s = *(int*)((nint)e + 4);
        // Only bits 1 and 2 are tested; every higher bit of the state word is ignored.
        if ((s & 2) == 0 && (byte)(s & 1) == 0) 
        {
            t = 0;
        }
        else
        {
            t = 1;
        }
        return (byte)t != 0;
    }

    /// <summary>
    /// Works on the member that starts 80 bytes into e. dag runs on it first, then eyu, and that
    /// order is kept. The offset must match the layout of std.ch.
    /// </summary>
    internal static unsafe void cxy(std.ch* e)
    {
        // The member is reached by fixed offset, not by a field, so the layout must not change
        // without updating this constant.
        std.ch* buffer = (std.ch*)((nint)e + 80);
        dag(buffer);
        eyu((std.dh*)buffer);
    }

    /// <summary>
    /// The iol exception is destroyed through its communications-error base at the same address.
    /// </summary>
    internal static unsafe void cyc(iol.Exception_t* e)
    {
        eyt((glo.CommunicationsError_t*)e);
    }

    /// <summary>
    /// Destruction of a bad-frame error goes through the same eyt routine as cyc, relying on the
    /// same shared base at offset 0.
    /// </summary>
    internal static unsafe void cye(iol.BadFrame_t* e)
    {
        eyt((glo.CommunicationsError_t*)e);
    }

    /// <summary>
    /// Nothing is released for the non-copyable base.
    /// </summary>
    internal static unsafe void cyf(glo.NonCopyable_t* e)
    {
    }

    /// <summary>
    /// Only the member at offset 4 is released, through daj; the first four bytes of the frame are
    /// left alone.
    /// </summary>
    internal static unsafe void cyg(iol.Frame_t* e)
    {
        daj((glo.ct*)((nint)e + 4));
    }

    /// <summary>
    /// Copies four 16-bit fields (8 bytes in all) from aOtherVersion into e and returns e, so calls
    /// can be chained. The extern cza declared above is a separate overload that takes a string.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe win.Version_t* cza(win.Version_t* e, win.Version_t* aOtherVersion)
    {
        *(ushort*)e = *(ushort*)aOtherVersion;
        *(ushort*)((nint)e + 2) = *(ushort*)((nint)aOtherVersion + 2);
        *(ushort*)((nint)e + 4) = *(ushort*)((nint)aOtherVersion + 4);
        *(ushort*)((nint)e + 6) = *(ushort*)((nint)aOtherVersion + 6);
        return e;
    }

    /// <summary>
    /// -1 is the 'no handle' value. A handle is closed at most once because -1 is stored right
    /// after CloseHandle. A value of 0 is not treated as empty and is passed to CloseHandle.
    /// </summary>
    internal static unsafe void czp(win.Handle_t* e)
    {
        uint t;
        t = (uint)(*(int*)e);
        // uint.MaxValue is the unsigned view of the -1 written below, so a wrapper already
        // released returns here.
        if (t == uint.MaxValue) return;
        // The result of CloseHandle is not checked; the word is reset to -1 either way.
        CloseHandle(t);
        *(int*)e = -1;
    }

    /// <summary>
    /// Reinterprets the holder as a std.dc and releases it with daw.
    /// </summary>
    internal static unsafe void czt(glo.cp* e)
    {
        daw((std.dc*)e);
    }

    /// <summary>
    /// The event is released through its handle base with czo, at the same address.
    /// </summary>
    internal static unsafe void dad(win.Event_t* e)
    {
        czo((win.Handle_t*)e);
    }

    /// <summary>
    /// Frees a std.ck (a vector of 4-byte values, as dxy shows) through dbl.
    /// </summary>
    internal static unsafe void dam(std.ck* e)
    {
        dbl(e);
    }

    /// <summary>
    /// Destroys the region records and frees their block through dbo.
    /// </summary>
    internal static unsafe void dao(std.cl* e)
    {
        dbo(e);
    }

    /// <summary>
    /// Releases the single owned string through dbt, which also clears the pointer.
    /// </summary>
    internal static unsafe void das(glo.da* e)
    {
        dbt(e);
    }

    /// <summary>
    /// Creates a GCHandle with no target and stores its value in the first four bytes of e. This
    /// must happen before dav or cwy read those bytes back, and dau must free the handle later, or
    /// it stays allocated.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe w* dat(w* e)
    {
        System.IntPtr handle;
        // Alloc(null) gives a normal, unpinned handle whose Target dav can replace at any time.
        handle = (nint)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(int*)e = handle.ToPointer();
        return e;
    }

    /// <summary>
    /// Frees the handle and zeroes the word. After this, dav and cwy cannot be used on e until dat
    /// runs again.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void dau(w* e)
    {
        System.IntPtr target;
        target = new System.IntPtr(*(int*)e);
        System.Runtime.InteropServices.GCHandle handle;
        handle = (System.Runtime.InteropServices.GCHandle)target;
        // Free is called once per dat. Calling dau twice would convert the zeroed word back into a
        // handle.
        handle.Free();
        *(int*)e = 0;
    }

    /// <summary>
    /// Points the wrapper's handle at value and returns e. The handle value itself does not change,
    /// so native code holding e sees the new object on its next read.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe w* dav(w* e, DorlerenMode.IAntBridge value)
    {
        System.IntPtr target;
        target = new System.IntPtr(*(int*)e);
        System.Runtime.InteropServices.GCHandle handle;
        handle = (System.Runtime.InteropServices.GCHandle)target;
        // Assigning Target replaces the object without allocating a new handle.
        handle.Target = value;
        return e;
    }

    /// <summary>
    /// Same as dau for the dd wrapper used by eru, erv and erw: frees the handle, then zeroes the
    /// word.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void dax(dd* e)
    {
        System.IntPtr target;
        target = new System.IntPtr(*(int*)e);
        System.Runtime.InteropServices.GCHandle handle;
        handle = (System.Runtime.InteropServices.GCHandle)target;
        handle.Free();
        *(int*)e = 0;
    }

    /// <summary>
    /// Frees a std.de block through dbu without per-element cleanup.
    /// </summary>
    internal static unsafe void day(std.de* e)
    {
        dbu(e);
    }

    /// <summary>
    /// Finds the _Count characters at _Ptr inside e, starting at character _Off, and returns the
    /// index of the first match or uint.MaxValue. The data is stored inside e when the capacity
    /// word at offset 20 is below 8; otherwise the first word points to it. The size is at offset
    /// 16.
    /// </summary>
    internal static unsafe uint dbe(std.p* e, char* _Ptr, uint _Off, uint _Count)
    {
        // An empty pattern matches at _Off itself, provided _Off is not past the end. _Off equal
        // to the size is allowed and returns the size.
        if (_Count == 0u && _Off <= (uint)(*(int*)((nint)e + 16))) 
        {
            return _Off;
        }

        // An _Off at or beyond the size skips straight to the not-found result.
        uint _Size = (uint)(*(int*)((nint)e + 16));
        if (_Off < _Size) 
        {
            uint left = _Size - _Off;
            if (_Count <= left) 
            {
                // left becomes the number of start positions where a match still fits. Example:
                // size 10, _Off 2, _Count 3 leaves 8 characters, so 8 - 3 + 1 = 6 starts (indexes
                // 2 to 7). A _Count larger than what remains skips the loop.
                left = 1u - _Count + left;
                char* data;
                // Capacity 8 or more means the characters live in a separate block whose address
                // is the first word; below 8 they sit inside the object itself.
                if (8u <= (uint)(*(int*)((nint)e + 20))) 
                {
                    data = *(int*)e;
                }
                else
                {
                    data = (char*)e;
                }

                // _Off is doubled to turn characters into bytes, since each character is two
                // bytes.
                char* next = (char*)((int)(_Off * 2u) + (nint)data);
                while (left != 0u)
                {
                    char* match = next;
                    uint scan = left;
                    ushort first = *(ushort*)_Ptr;
                    // This loop scans only for the first pattern character. scan counts the start
                    // positions left, and running out means no match is possible.
                    while (*(ushort*)match != first)
                    {
                        match = (char*)((nint)match + 2);
                        scan = scan - 1u;
                        if (scan == 0u) 
                        {
                            return uint.MaxValue;
                        }
                    }

                    // A first-character hit is confirmed by comparing all _Count characters with
                    // dck.
                    if (dck(match, _Ptr, _Count) == 0) 
                    {
                        char* start;
                        // The start of the data is fetched again with the same capacity test, so
                        // the index is measured from character 0, not from _Off.
                        if (8u <= (uint)(*(int*)((nint)e + 20))) 
                        {
                            start = *(int*)e;
                        }
                        else
                        {
                            start = (char*)e;
                        }

                        // The byte distance from the start is halved to give a character index.
                        return (uint)(int)((nint)match - (nint)start >> 1);
                    }

                    // After a failed full comparison, left drops by the positions skipped plus the
                    // one just tried, and the search resumes one character past the failed match.
                    // Example: left 6 with the hit 2 characters after next gives 6 - 2 - 1 = 3.
                    left = (uint)(int)(-1 - ((nint)match - (nint)next >> 1) + (int)left);
                    next = (char*)((nint)match + 2);
                }
            }
        }

        // Reached when _Off is past the end or when the pattern is longer than what remains.
        return uint.MaxValue;
    }

    /// <summary>
    /// When bit 0 of the flag word at offset 60 is set, it calls exc if exl returns non-null and
    /// exa otherwise, then frees the pointer ewy returns. Whether or not the bit was set, it next
    /// hands null pointers to exb and exd, zeroes the word at 56 and clears bit 0. A second dbg
    /// therefore skips the free.
    /// </summary>
    internal static unsafe void dbg(std.cs* e)
    {
        // Bit 0 at offset 60 marks that a block must be freed; it is cleared at the end of the
        // method.
        if ((*(int*)((nint)e + 60) & 1) != 0) 
        {
            if (exl((std.dg*)e) != null) 
            {
                exc((std.dg*)e);
            }
            else
            {
                exa((std.dg*)e);
            }

            ewy((std.dg*)e);
            // The pointer passed to delete comes from this second ewy call.
            delete(ewy((std.dg*)e));
        }

        // Nulls go to exb and exd after any free, so the object no longer refers to released
        // storage.
        exb((std.dg*)e, null, null, null);
        exd((std.dg*)e, null, null);
        *(int*)((nint)e + 56) = 0;
        *(int*)((nint)e + 60) = *(int*)((nint)e + 60) & -2;
    }

    /// <summary>
    /// Releases a vector of 24-byte strings. dbx destroys each element before the block is freed,
    /// and then the three pointer words are zeroed.
    /// </summary>
    internal static unsafe void dbi(std.cj* e)
    {
        if (*(int*)e == 0) return;
        ewm((std._Container_base0*)e);
        // Elements are destroyed while the block is still allocated; reversing these two steps
        // would read freed memory.
        dbx(e, *(int*)e, *(int*)((nint)e + 4));
        delete(*(int*)e);
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)((nint)e + 8) = 0;
    }

    /// <summary>
    /// Stores _Parg in the first word as an iterator position. _Pvector is neither read nor stored.
    /// </summary>
    internal static unsafe std.cc* dbj(std.cc* e, std.p* _Parg, std._Container_base0* _Pvector)
    {
        *(int*)e = _Parg;
        return e;
    }

    /// <summary>
    /// Frees a std.ck block without per-element cleanup; its elements are plain 4-byte values.
    /// </summary>
    internal static unsafe void dbl(std.ck* e)
    {
        if (*(int*)e == 0) return;
        ewm((std._Container_base0*)e);
        delete(*(int*)e);
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)((nint)e + 8) = 0;
    }

    /// <summary>
    /// Destroys each 88-byte RegionInfo_t in [_First, _Last) with cym, and returns at once on an
    /// empty range. _Last must lie a whole number of 88-byte steps after _First, or the loop never
    /// meets it.
    /// </summary>
    internal static unsafe void dbn(std.cl* e, ioa.RegionInfo_t* _First, ioa.RegionInfo_t* _Last)
    {
        ioa.RegionInfo_t* s;
        s = _First;
        if (s == _Last) return;
        do
        {
            cym(s);
            // The stride of 88 must equal the record size used by dxz and dbo.
            s = (ioa.RegionInfo_t*)((nint)s + 88);
        } while (s != _Last);
    }

    /// <summary>
    /// Releases a vector of region records, running dbn on every element before the block is freed.
    /// </summary>
    internal static unsafe void dbo(std.cl* e)
    {
        if (*(int*)e == 0) return;
        ewm((std._Container_base0*)e);
        // The range passed in is first through end (words 0 and 4), not the capacity limit at word
        // 8, so only constructed records are destroyed.
        dbn(e, *(int*)e, *(int*)((nint)e + 4));
        delete(*(int*)e);
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)((nint)e + 8) = 0;
    }

    /// <summary>
    /// Stores _Parg in the first word as an iterator position; _Pvector is ignored.
    /// </summary>
    internal static unsafe std.ce* dbp(std.ce* e, ioa.RegionInfo_t* _Parg, std._Container_base0* _Pvector)
    {
        *(int*)e = _Parg;
        return e;
    }

    /// <summary>
    /// Same as dbp for an iterator over InventoryType_t values.
    /// </summary>
    internal static unsafe std.cd* dbq(std.cd* e, ioa.RegionInfo_t.InventoryType_t* _Parg, std._Container_base0* _Pvector)
    {
        *(int*)e = _Parg;
        return e;
    }

    /// <summary>
    /// Releases a vector of workout steps: dby destroys each step, then the block is freed and the
    /// words zeroed.
    /// </summary>
    internal static unsafe void dbs(std.cx* e)
    {
        if (*(int*)e == 0) return;
        ewm((std._Container_base0*)e);
        dby(e, *(int*)e, *(int*)((nint)e + 4));
        delete(*(int*)e);
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)((nint)e + 8) = 0;
    }

    /// <summary>
    /// Releases an owning pointer to one string. A null pointer only leaves the word zero.
    /// Otherwise dda with true releases the string's storage, the object itself is freed, and the
    /// word is cleared.
    /// </summary>
    internal static unsafe void dbt(glo.da* e)
    {
        std.p* t;
        t = *(int*)e;
        // A null pointer gives a cleared word and no other work.
        if (t == null) 
        {
            *(int*)e = 0;
            return;
        }

        // The string's own buffer is released before the object that holds it is freed.
        dda(t, true, 0u);
        delete(t);
        *(int*)e = 0;
    }

    /// <summary>
    /// Frees a std.de block without per-element cleanup and zeroes its three words.
    /// </summary>
    internal static unsafe void dbu(std.de* e)
    {
        if (*(int*)e == 0) return;
        ewm((std._Container_base0*)e);
        delete(*(int*)e);
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)((nint)e + 8) = 0;
    }

    /// <summary>
    /// Translates _Mode bits into another flag layout; the object e is not read. Examples: mode 1
    /// gives 0 | 2 = 2, mode 3 gives 0, mode 2 gives 4, mode 0 gives 4 | 2 = 6, and mode 13 gives 0
    /// | 2 | 8 | 16 = 26.
    /// </summary>
    internal static unsafe int dbw(std.cs* e, int _Mode)
    {
        int flags = 0;
        int initial;
        // Bit 1 chooses the starting value: 0 when set, 4 when clear.
        if ((_Mode & 1) != 0) 
        {
            initial = flags;
        }
        else
        {
            initial = 4;
        }

        flags = initial;
        // A clear bit 2 adds 2. Bit 8 then maps to 8, and bit 4 maps to 16.
        if ((_Mode & 2) == 0) 
        {
            flags = flags | 2;
        }

        if ((_Mode & 8) != 0) 
        {
            flags = flags | 8;
        }

        if ((_Mode & 4) != 0) 
        {
            flags = flags | 16;
        }

        return flags;
    }

    /// <summary>
    /// Releases each 24-byte string in the range with dda(..., true, 0). The 24-byte stride matches
    /// the string layout used throughout: data or pointer at 0, size at 16, capacity at 20.
    /// </summary>
    internal static unsafe void dbx(std.cj* e, std.p* _First, std.p* _Last)
    {
        std.p* s;
        s = _First;
        if (s == _Last) return;
        do
        {
            dda(s, true, 0u);
            // _Last must be a whole number of 24-byte steps after _First, or the loop never meets
            // it.
            s = (std.p*)((nint)s + 24);
        } while (s != _Last);
    }

    /// <summary>
    /// Each Step_t is 52 bytes and begins with a string; only that leading string is released for
    /// each element.
    /// </summary>
    internal static unsafe void dby(std.cx* e, ftx.Workout_t.Step_t* _First, ftx.Workout_t.Step_t* _Last)
    {
        ftx.Workout_t.Step_t* s;
        s = _First;
        if (s == _Last) return;
        do
        {
            dda((std.p*)s, true, 0u);
            s = (ftx.Workout_t.Step_t*)((nint)s + 52);
        } while (s != _Last);
    }

    /// <summary>
    /// Equality test. It passes _Right's data and length, together with all of _Left, to the
    /// five-argument dcd, and is true only when that returns 0.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool dcb(std.p* _Left, std.p* _Right)
    {
        int t;
        uint on;
        char* _First1;
        on = (uint)(*(int*)((nint)_Right + 16));
        if (8u <= *(int*)((nint)_Right + 20)) 
        {
            _First1 = *(int*)_Right;
        }
        else
        {
            _First1 = (char*)_Right;
        }

        // The comparison covers the whole of _Left, from index 0 for its full size.
        t = dcd(_Left, 0u, (uint)(*(int*)((nint)_Left + 16)), _First1, on);
        return (byte)(t == 0 ? 1 : 0) != 0;
    }

    /// <summary>
    /// Three-way comparison of e with _Right over e's full length, done by the five-argument
    /// overload. emn reads a negative result as less-than, and dcb reads zero as equal.
    /// </summary>
    internal static unsafe int dcd(std.p* e, std.p* _Right)
    {
        char* on;
        uint t;
        t = (uint)(*(int*)((nint)_Right + 16));
        if (8u <= *(int*)((nint)_Right + 20)) 
        {
            on = *(int*)_Right;
        }
        else
        {
            on = (char*)_Right;
        }

        return dcd(e, 0u, (uint)(*(int*)((nint)e + 16)), on, t);
    }

    /// <summary>
    /// Copy-constructs a string at _Ptr from _Val. It zeroes the size and capacity words, lets dda
    /// reset the string to empty, then dcp copies all of _Val (from offset 0 with count
    /// uint.MaxValue). t records that construction finished.
    /// </summary>
    internal static unsafe void dce(std.di* e, std.p* _Ptr, std.p* _Val)
    {
        std.p* s;
        bool t;
        s = _Ptr;
        t = false;
        try 
        {
            // A null _Ptr leaves nothing to construct; t is set so the finally does nothing.
            if (_Ptr == null) 
            {
                t = true;
                return;
            }

            *(int*)((nint)_Ptr + 16) = 0;
            *(int*)((nint)_Ptr + 20) = 0;
            // dda runs before dcp so that dcp starts from a valid empty string rather than raw
            // memory.
            dda(_Ptr, false, 0u);
            dcp(_Ptr, _Val, 0u, uint.MaxValue);
            t = true;
        }
        finally
        {
            // Runs only when dda or dcp threw. It calls the empty two-argument delete, which
            // releases nothing.
            if (!t) 
            {
                delete(s, _Ptr);
            }
        }
    }

    /// <summary>
    /// A step is destroyed by releasing the string at its start.
    /// </summary>
    internal static unsafe void dci(ftx.Workout_t.Step_t* e)
    {
        dda((std.p*)e, true, 0u);
    }

    /// <summary>
    /// Compares _Count UTF-16 units one by one as unsigned 16-bit values. It returns -1 or 1 at the
    /// first difference and 0 when all match. It stops at _Count, not at a terminator, so zeros are
    /// compared like any other unit. Example: "ab" against "ac" with count 2 gives -1 at the second
    /// unit.
    /// </summary>
    internal static unsafe int dck(char* _First1, char* _First2, uint _Count)
    {
        // A zero count is equal without reading either pointer.
        if (_Count == 0u) 
        {
            return 0;
        }

        uint left = _Count;
        char* first = _First1;
        char* second = _First2;
        while (0u < left)
        {
            if (*(ushort*)first != *(ushort*)second) 
            {
                // The sign comes from the first differing unit only; later units are never read.
                return *(ushort*)first < *(ushort*)second ? -1 : 1;
            }

            first = (char*)((nint)first + 2);
            second = (char*)((nint)second + 2);
            left = left - 1u;
        }

        return 0;
    }

    /// <summary>
    /// Constructs e from a zero-terminated wide string. It zeroes the size words and lets dda set
    /// up an empty string, then passes the counted length and the pointer to dcp.
    /// </summary>
    internal static unsafe std.p* dcq(std.p* e, char* _Ptr)
    {
        char* t;
        *(int*)((nint)e + 16) = 0;
        *(int*)((nint)e + 20) = 0;
        // e starts as raw memory, so it is reset before dcp writes into it.
        dda(e, false, 0u);
        uint s;
        // Same guard as in cxo: the do-while would otherwise read past a lone terminator.
        if (*(ushort*)_Ptr == 0) 
        {
            s = 0u;
        }
        else
        {
            t = _Ptr;
            do
            {
                t++;
            } while (*(short*)t != 0);
            // The byte distance to the terminator, halved, is the length in characters. For
            // example, "hi" spans 4 bytes and gives 2.
            s = (uint)(int)((nint)t - (nint)_Ptr >> 1);
        }

        // dcp receives an explicit length, so the terminator is not copied by count.
        dcp(e, _Ptr, s);
        return e;
    }

    /// <summary>
    /// Moves _Right's contents into e, which must not hold a live heap buffer. Short strings
    /// (capacity below 8) live inline, so size + 1 characters, terminator included, are copied.
    /// Long strings hand over the heap pointer, and _Right's first word is zeroed so that only e
    /// owns it. Size and capacity are copied last, and dda then leaves _Right empty but usable.
    /// </summary>
    internal static unsafe void dcs(std.p* e, std.p* _Right)
    {
        // This test decides between copying the inline characters and taking over the heap
        // pointer.
        if ((uint)(*(int*)((nint)_Right + 20)) < 8u) 
        {
            // Example: size 3 copies 4 characters, which is 8 bytes after the shift.
            uint count = (uint)(*(int*)((nint)_Right + 16) + 1);
            if (count != 0u) 
            {
                memmove(e, _Right, count << 1);
            }
        }
        else
        {
            // The try/finally only guards storing the pointer. Its failure path calls the empty
            // two-argument delete.
            char** place = (char**)e;
            bool done = false;
            try 
            {
                if (e != null) 
                {
                    *(int*)e = *(int*)_Right;
                }

                done = true;
            }
            finally
            {
                if (!done) 
                {
                    delete(place, e);
                }
            }

            *(int*)_Right = 0;
        }

        *(int*)((nint)e + 16) = *(int*)((nint)_Right + 16);
        *(int*)((nint)e + 20) = *(int*)((nint)_Right + 20);
        // Resetting _Right after taking its pointer keeps the two strings from both freeing the
        // same block.
        dda(_Right, false, 0u);
    }

    /// <summary>
    /// Move assignment. Assigning a string to itself leaves it unchanged; otherwise e's storage is
    /// released first so that dcs can take over _Right's.
    /// </summary>
    internal static unsafe std.p* dct(std.p* e, std.p* _Right)
    {
        // Without this test, releasing e would also release _Right before the move.
        if ((nint)e != (nint)_Right) 
        {
            dda(e, true, 0u);
            dcs(e, _Right);
        }

        return e;
    }

    /// <summary>
    /// Copy construction from another string: e's words are zeroed, dda makes it empty, and dcp
    /// copies the whole of _Right.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe std.p* dcq(std.p* e, std.p* _Right)
    {
        *(int*)((nint)e + 16) = 0;
        *(int*)((nint)e + 20) = 0;
        dda(e, false, 0u);
        // Offset 0 with count uint.MaxValue asks for the complete source.
        dcp(e, _Right, 0u, uint.MaxValue);
        return e;
    }

    /// <summary>
    /// Writes _Ch into _Count consecutive characters starting at index _Off. Callers must keep _Off
    /// + _Count within the buffer. The terminator and the size word are not changed.
    /// </summary>
    internal static unsafe void dcu(std.p* e, uint _Off, uint _Count, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)] char _Ch)
    {
        char* s;
        uint t;
        char* @as;
        char* _First;
        // A count of 1 needs a single store, so the loop is skipped.
        if (_Count == 1u) 
        {
            if (8u <= *(int*)((nint)e + 20)) 
            {
                _First = *(int*)e;
            }
            else
            {
                _First = (char*)e;
            }

            *(char*)((int)(_Off * 2u) + (nint)_First) = _Ch;
            return;
        }

        if (8u <= *(int*)((nint)e + 20)) 
        {
            _First = *(int*)e;
        }
        else
        {
            _First = (char*)e;
        }

        // _Off is doubled to a byte offset from the data start chosen by the capacity test.
        @as = (int)(_Off * 2u) + (nint)_First;
        t = _Count;
        s = @as;
        // A count of 0 writes nothing.
        if (0u >= _Count) 
        {
            return;
        }

        do
        {
            *s = _Ch;
            s = (char*)((nint)s + 2);
            t = t - 1u;
        } while (t > 0u);
    }

    /// <summary>
    /// Destroys a string by releasing its storage with dda(..., true, 0).
    /// </summary>
    internal static unsafe void dcw(std.p* e)
    {
        dda(e, true, 0u);
    }

    /// <summary>
    /// The body is empty; _Ptr is not read.
    /// </summary>
    internal static unsafe void dcz(std.bl* e, char** _Ptr)
    {
    }

    /// <summary>
    /// Counts the wide string up to its terminator and passes pointer and length to dcp on an e
    /// that is already constructed, returning what dcp returns. Unlike the dcq overload, it does
    /// not reset e first.
    /// </summary>
    internal static unsafe std.p* dct(std.p* e, char* _Ptr)
    {
        char* t;
        uint s;
        if (*(ushort*)_Ptr == 0) 
        {
            s = 0u;
        }
        else
        {
            t = _Ptr;
            do
            {
                t++;
            } while (*(short*)t != 0);
            s = (uint)(int)((nint)t - (nint)_Ptr >> 1);
        }

        return dcp(e, _Ptr, s);
    }

    /// <summary>
    /// Copy assignment. It is skipped for self-assignment; otherwise dcp copies all of _Right from
    /// offset 0.
    /// </summary>
    internal static unsafe std.p* feg(std.p* e, std.p* _Right)
    {
        // The address comparison prevents dcp from reading a source it is overwriting.
        if ((nint)e != (nint)_Right) 
        {
            dcp(e, _Right, 0u, uint.MaxValue);
        }

        return e;
    }

    /// <summary>
    /// Copies the 16-bit field at 4 and the four 32-bit fields at 8 through 20 from A_0. The first
    /// four bytes of e and bytes 6 and 7 are left as they were.
    /// </summary>
    internal static unsafe ftx.CourseLimits_t* dec(ftx.CourseLimits_t* e, ftx.CourseLimits_t* A_0)
    {
        *(ushort*)((nint)e + 4) = *(ushort*)((nint)A_0 + 4);
        *(int*)((nint)e + 8) = *(int*)((nint)A_0 + 8);
        *(int*)((nint)e + 12) = *(int*)((nint)A_0 + 12);
        *(int*)((nint)e + 16) = *(int*)((nint)A_0 + 16);
        *(int*)((nint)e + 20) = *(int*)((nint)A_0 + 20);
        return e;
    }

    /// <summary>
    /// Leaves a critical section that the calling thread entered earlier.
    /// </summary>
    internal static unsafe void deq(win.CriticalSection_t* e)
    {
        LeaveCriticalSection((_RTL_CRITICAL_SECTION*)e);
    }

    /// <summary>
    /// Sets con to cop multiplied by a fixed factor, so cop must hold its final value before this
    /// runs.
    /// </summary>
    internal static void deu()
    {
        con = cop * 2.3283064365386963e-10;
    }

    /// <summary>
    /// Orders two workout occurrences. They are compared first by the string 8 bytes in, and only
    /// when those strings are equal by the unsigned value at offset 32. Example: equal strings with
    /// values 5 and 9 give true; any unequal strings decide the result alone.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool dfe(ftx.WorkoutOccurrence_t* e, ftx.WorkoutOccurrence_t* rhs)
    {
        ftx.WorkoutOccurrence_t* _Right;
        ftx.WorkoutOccurrence_t* _Left;
        _Right = (ftx.WorkoutOccurrence_t*)((nint)rhs + 8);
        _Left = (ftx.WorkoutOccurrence_t*)((nint)e + 8);
        // dcb tests equality; when the strings differ, emn supplies their order.
        if ((byte)(!dcb((std.p*)_Left, (std.p*)_Right) ? 1 : 0) != 0) 
        {
            return emn((std.p*)_Left, (std.p*)_Right);
        }

        // The value at 32 is compared as unsigned, so a stored -1 sorts after every other value.
        return (byte)((uint)(*(int*)((nint)e + 32)) < (uint)(*(int*)((nint)rhs + 32)) ? 1 : 0) != 0;
    }

    /// <summary>
    /// An ioa exception is destroyed through its communications-error base with eyt.
    /// </summary>
    internal static unsafe void dfj(ioa.Exception_t* e)
    {
        eyt((glo.CommunicationsError_t*)e);
    }

    /// <summary>
    /// coa = 3600 / cpf. cpf must already hold its final value. If cpf is 0, the double division
    /// gives infinity instead of throwing. Example: cpf 1000 gives 3.6.
    /// </summary>
    internal static void dfm()
    {
        coa = 3600d / cpf;
    }

    /// <summary>
    /// cny = 60 / cpf, so cpf 1000 gives 0.06. Like coa, it becomes infinity when cpf is 0.
    /// </summary>
    internal static void dfn()
    {
        cny = 60d / cpf;
    }

    /// <summary>
    /// cnw is the reciprocal of cny, so cnw × cny = 1 for any non-zero cpf.
    /// </summary>
    internal static void dfo()
    {
        cnw = cpf / 60d;
    }

    /// <summary>
    /// cnu is the reciprocal of coa, so cnu × coa = 1 for any non-zero cpf.
    /// </summary>
    internal static void dfp()
    {
        cnu = cpf / 3600d;
    }

    /// <summary>
    /// This method and the rest of the one-line wrappers down to djn pass their argument unchanged
    /// to one release routine under a std type. The pointer is reinterpreted, not converted, so the
    /// two layouts must match.
    /// </summary>
    internal static unsafe void dgd(xml.hx* e)
    {
        edf((std.nj*)e);
    }

    internal static unsafe void dge(xml.hy* e)
    {
        edg((std.nk*)e);
    }

    internal static unsafe void dgi(xml.ia* e)
    {
        edh((std.nl*)e);
    }

    internal static unsafe void dgj(xml.ib* e)
    {
        edi((std.nm*)e);
    }

    internal static unsafe void dhm(xml.il* e)
    {
        edk((std.no*)e);
    }

    internal static unsafe void dib(xml.ir* e)
    {
        edl((std.np*)e);
    }

    internal static unsafe void dim(xml.iv* e)
    {
        edm((std.nq*)e);
    }

    internal static unsafe void dip(xml.iw* e)
    {
        edn((std.nr*)e);
    }

    internal static unsafe void diq(xml.ix* e)
    {
        edo((std.ns*)e);
    }

    internal static unsafe void dir(xml.iy* e)
    {
        edp((std.nt*)e);
    }

    internal static unsafe void diu(xml.iz* e)
    {
        edq((std.nu*)e);
    }

    internal static unsafe void div(xml.ja* e)
    {
        edr((std.nv*)e);
    }

    internal static unsafe void dji(xml.jb* e)
    {
        eds((std.nw*)e);
    }

    internal static unsafe void djj(xml.jc* e)
    {
        edt((std.nx*)e);
    }

    internal static unsafe void djm(xml.jd* e)
    {
        edu((std.ny*)e);
    }

    internal static unsafe void djn(xml.je* e)
    {
        edv((std.nz*)e);
    }

    /// <summary>
    /// The unsupported-target error is destroyed through the glo exception base with ews, like cws.
    /// </summary>
    internal static unsafe void dky(fdb.UnsupportedTargetType_t* e)
    {
        ews((glo.Exception_t*)e);
    }

    /// <summary>
    /// CalorieBurnData_t is released as a vector of value lists through eee, which frees each inner
    /// list and then the outer block.
    /// </summary>
    internal static unsafe void dnc(ftx.CalorieBurnData_t* e)
    {
        eee((std.jr*)e);
    }

    /// <summary>
    /// This method and the other xml wrappers down to duf are one-line forwards of the same kind as
    /// those from dgd, each to its own e.. release routine.
    /// </summary>
    internal static unsafe void dpj(xml.ki* e)
    {
        eet((std.om*)e);
    }

    internal static unsafe void dpt(xml.kk* e)
    {
        eeu((std.oo*)e);
    }

    internal static unsafe void dqv(xml.ko* e)
    {
        eex((std.ot*)e);
    }

    internal static unsafe void dqw(xml.kp* e)
    {
        eey((std.ou*)e);
    }

    internal static unsafe void drf(xml.kq* e)
    {
        eez((std.ov*)e);
    }

    internal static unsafe void drg(xml.kr* e)
    {
        efa((std.ow*)e);
    }

    internal static unsafe void drh(xml.ks* e)
    {
        efb((std.ox*)e);
    }

    internal static unsafe void drk(xml.kt* e)
    {
        efc((std.oy*)e);
    }

    internal static unsafe void drp(xml.ku* e)
    {
        efd((std.oz*)e);
    }

    internal static unsafe void dsy(xml.ld* e)
    {
        eff((std.pb*)e);
    }

    internal static unsafe void dsz(xml.le* e)
    {
        efg((std.pc*)e);
    }

    internal static unsafe void dta(xml.lf* e)
    {
        efh((std.pd*)e);
    }

    internal static unsafe void dtt(xml.lj* e)
    {
        efj((std.pf*)e);
    }

    internal static unsafe void duc(xml.lm* e)
    {
        efk((std.pg*)e);
    }

    internal static unsafe void duf(xml.ln* e)
    {
        efl((std.ph*)e);
    }

    /// <summary>
    /// The holder at e is treated as an owning pointer; eac destroys and frees its target.
    /// </summary>
    internal static unsafe void dvy(glo.md* e)
    {
        eac((std.pu*)e);
    }

    /// <summary>
    /// Same forward pattern: the xml holder is released through ego as a std.pz.
    /// </summary>
    internal static unsafe void dwg(xml.mg* e)
    {
        ego((std.pz*)e);
    }

    internal static unsafe void dwh(xml.mh* e)
    {
        egp((std.qa*)e);
    }

    /// <summary>
    /// An xml document is released through dyi, the same routine edd uses for each wildcard
    /// pointer.
    /// </summary>
    internal static unsafe void dwm(xml.Document_t* e)
    {
        dyi((glo.db*)e);
    }

    /// <summary>
    /// The ftx channel is released through its ioa channel base with dfk, at the same address.
    /// </summary>
    internal static unsafe void dxg(ftx.Channel_t* e)
    {
        dfk((ioa.Channel_t*)e);
    }

    /// <summary>
    /// Copy assignment for a course packet: the fields at 4 and 8, the string at 12 through feg,
    /// and the field at 36. The first four bytes of e are untouched.
    /// </summary>
    internal static unsafe ftx.CoursePacket_t* dxq(ftx.CoursePacket_t* e, ftx.CoursePacket_t* A_0)
    {
        *(ushort*)((nint)e + 4) = *(ushort*)((nint)A_0 + 4);
        *(int*)((nint)e + 8) = *(int*)((nint)A_0 + 8);
        // The string runs from 12 to 36 (24 bytes), which is why the next field starts at 36.
        feg((std.p*)((nint)e + 12), (std.p*)((nint)A_0 + 12));
        *(int*)((nint)e + 36) = *(int*)((nint)A_0 + 36);
        return e;
    }

    /// <summary>
    /// Copies the same fields as dxq, then assigns the members at 40, 48 and 60 through ecn, dyp
    /// and ecv. The first four bytes of e are not copied.
    /// </summary>
    internal static unsafe ftx.Course_t* dxt(ftx.Course_t* e, ftx.Course_t* A_0)
    {
        *(ushort*)((nint)e + 4) = *(ushort*)((nint)A_0 + 4);
        *(int*)((nint)e + 8) = *(int*)((nint)A_0 + 8);
        feg((std.p*)((nint)e + 12), (std.p*)((nint)A_0 + 12));
        *(int*)((nint)e + 36) = *(int*)((nint)A_0 + 36);
        // The three container members are assigned in address order after the plain fields.
        ecn((std.ne*)((nint)e + 40), (std.ne*)((nint)A_0 + 40));
        dyp((std.nf*)((nint)e + 48), (std.nf*)((nint)A_0 + 48));
        ecv((std.ng*)((nint)e + 60), (std.ng*)((nint)A_0 + 60));
        return e;
    }

    /// <summary>
    /// Only the member 12 bytes into the profile is released, through edc.
    /// </summary>
    internal static unsafe void dxv(ftx.UserProfile_t* e)
    {
        edc((std.kd*)((nint)e + 12));
    }

    /// <summary>
    /// Appends a copy of *_Val to a vector of 4-byte values. The end word at 4 equals the capacity
    /// word at 8 when the storage is full, and eca then grows it, which may move the block. If _Val
    /// points into the vector, its index is saved first and the element is re-read from the new
    /// block. Example: _Val at first + 8 has index 2 and is read back from the new first + 8.
    /// </summary>
    internal static unsafe void dxy(std.ck* e, ioa.RegionInfo_t.InventoryType_t* _Val)
    {
        uint end = (uint)(*(int*)((nint)e + 4));
        // inside means first <= _Val < end, that is, _Val is an element of this same vector.
        bool inside = !((nuint)(nint)_Val >= end) && !((uint)(*(int*)e) > (nuint)(nint)_Val);
        if (inside) 
        {
            // The byte distance shifted right by 2 gives an element index, which stays valid after
            // the block moves.
            nint index = (nint)_Val - *(int*)e >> 2;
            // Growth is requested by one element only when the end has reached the capacity.
            if ((int)end == *(int*)((nint)e + 8)) 
            {
                eca(e, 1u);
            }

            // The source is recomputed after eca so that it never points into a freed block.
            ioa.RegionInfo_t.InventoryType_t* source = (ioa.RegionInfo_t.InventoryType_t*)(index * 4 + *(int*)e);
            ioa.RegionInfo_t.InventoryType_t* slot = *(int*)((nint)e + 4);
            bool done = false;
            try 
            {
                // A null slot skips the store, and the end word is still advanced by 4 afterwards.
                if (slot != null) 
                {
                    *(int*)slot = *(int*)source;
                }

                done = true;
            }
            finally
            {
                if (!done) 
                {
                    delete(slot, slot);
                }
            }

            *(int*)((nint)e + 4) = *(int*)((nint)e + 4) + 4;
        }
        else
        {
            // When _Val is outside the vector, eca may move the block without affecting it, so
            // _Val is read directly.
            if ((int)end == *(int*)((nint)e + 8)) 
            {
                eca(e, 1u);
            }

            ioa.RegionInfo_t.InventoryType_t* slot = *(int*)((nint)e + 4);
            bool done = false;
            try 
            {
                if (slot != null) 
                {
                    *(int*)slot = *(int*)_Val;
                }

                done = true;
            }
            finally
            {
                if (!done) 
                {
                    delete(slot, slot);
                }
            }

            *(int*)((nint)e + 4) = *(int*)((nint)e + 4) + 4;
        }
    }

    /// <summary>
    /// Same as dxy for 88-byte RegionInfo_t records, which cyn copies. The index is the byte offset
    /// divided by 88; for example, offset 176 is index 2.
    /// </summary>
    internal static unsafe void dxz(std.cl* e, ioa.RegionInfo_t* _Val)
    {
        uint end = (uint)(*(int*)((nint)e + 4));
        bool inside = !((nuint)(nint)_Val >= end) && !((uint)(*(int*)e) > (nuint)(nint)_Val);
        if (inside) 
        {
            // Records are 88 bytes, so the index is found by division rather than a shift.
            nint index = ((nint)_Val - *(int*)e) / 88;
            if ((int)end == *(int*)((nint)e + 8)) 
            {
                ecb(e, 1u);
            }

            ioa.RegionInfo_t* source = (ioa.RegionInfo_t*)(index * 88 + *(int*)e);
            ioa.RegionInfo_t* slot = *(int*)((nint)e + 4);
            bool done = false;
            try 
            {
                if (slot != null) 
                {
                    // cyn copy-constructs into the raw slot at the end; the end word moves by 88
                    // afterwards.
                    cyn(slot, source);
                }

                done = true;
            }
            finally
            {
                if (!done) 
                {
                    delete(slot, slot);
                }
            }

            *(int*)((nint)e + 4) = *(int*)((nint)e + 4) + 88;
        }
        else
        {
            if ((int)end == *(int*)((nint)e + 8)) 
            {
                ecb(e, 1u);
            }

            ioa.RegionInfo_t* slot = *(int*)((nint)e + 4);
            bool done = false;
            try 
            {
                if (slot != null) 
                {
                    cyn(slot, _Val);
                }

                done = true;
            }
            finally
            {
                if (!done) 
                {
                    delete(slot, slot);
                }
            }

            *(int*)((nint)e + 4) = *(int*)((nint)e + 4) + 88;
        }
    }

    /// <summary>
    /// Frees a std.cm block through ecd without per-element cleanup.
    /// </summary>
    internal static unsafe void dyb(std.cm* e)
    {
        ecd(e);
    }

    /// <summary>
    /// Zeroes both words, then stores elm's result in the first word, so elm runs on a cleared
    /// object. dyd, dyr, eal, ege, eid, eil, eiq, ejh, eji, ekr, eku, ekx, elg and etl follow the
    /// same pattern with their own helpers.
    /// </summary>
    internal static unsafe std.mr* dyc(std.mr* e)
    {
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)e = elm((std.rm*)e);
        return e;
    }

    /// <summary>
    /// Same setup as dyc, with eln supplying the first word.
    /// </summary>
    internal static unsafe std.ms* dyd(std.ms* e)
    {
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)e = eln((std.rn*)e);
        return e;
    }

    /// <summary>
    /// Releases a vector of 32-byte Run_t elements through ech.
    /// </summary>
    internal static unsafe void dye(std.na* e)
    {
        ech(e);
    }

    /// <summary>
    /// Frees the owned block and clears the word, so a second call passes 0 to delete.
    /// </summary>
    internal static unsafe void dyh(glo.cz* e)
    {
        delete(*(int*)e);
        *(int*)e = 0;
    }

    /// <summary>
    /// Frees a std.nd block through ecl without per-element cleanup.
    /// </summary>
    internal static unsafe void dyk(std.nd* e)
    {
        ecl(e);
    }

    /// <summary>
    /// Same as dyh for a glo.hu holder: frees the block, then clears the word.
    /// </summary>
    internal static unsafe void dym(glo.hu* e)
    {
        delete(*(int*)e);
        *(int*)e = 0;
    }

    /// <summary>
    /// Releases a trackpoint vector through ecu, which frees each trackpoint's own block first.
    /// </summary>
    internal static unsafe void dyo(std.nf* e)
    {
        ecu(e);
    }

    /// <summary>
    /// Same setup as dyc, with els supplying the first word.
    /// </summary>
    internal static unsafe std.mt* dyr(std.mt* e)
    {
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)e = els((std.ry*)e);
        return e;
    }

    /// <summary>
    /// Frees a std.jl block through eda.
    /// </summary>
    internal static unsafe void dyt(std.jl* e)
    {
        eda(e);
    }

    /// <summary>
    /// Forwards the release of a std.lt to efr.
    /// </summary>
    internal static unsafe void dzt(std.lt* e)
    {
        efr(e);
    }

    /// <summary>
    /// Releases the owned FitnessTrack_t through efs.
    /// </summary>
    internal static unsafe void dzu(glo.lu* e)
    {
        efs(e);
    }

    /// <summary>
    /// Destroys the pointed object with egh, then frees it; a null pointer does nothing. The word
    /// is not cleared, so e must not be released again.
    /// </summary>
    internal static unsafe void eac(std.pu* e)
    {
        glo.pt* st;
        st = *(int*)e;
        if (st != null) 
        {
            egh(st);
            delete(st);
        }
    }

    /// <summary>
    /// Copies the first word of e, an iterator position, into s and returns s.
    /// </summary>
    internal static unsafe std.gm* eae(std.py* e, std.gm* s)
    {
        *(int*)s = *(int*)e;
        return s;
    }

    internal static unsafe glo.mq* eah(glo.mq* e, bool* aValue)
    {
        bool* t;
        bool* s;
        // One byte is enough because only the first byte of the bool is copied.
        s = (bool*)@new(1u);
        if (s != null) 
        {
            *(byte*)s = *(byte*)aValue;
            t = s;
        }
        else
        {
            t = null;
        }

        *(int*)e = t;
        return e;
    }

    /// <summary>
    /// Frees the byte eah allocated and clears the word.
    /// </summary>
    internal static unsafe void eai(glo.mq* e)
    {
        delete(*(int*)e);
        *(int*)e = 0;
    }

    /// <summary>
    /// Releases the owned std.mm through egs.
    /// </summary>
    internal static unsafe void eaj(glo.ml* e)
    {
        egs(e);
    }

    /// <summary>
    /// Frees the block at the first word when it is non-zero, then zeroes the words at 0 and 4 in
    /// either case.
    /// </summary>
    internal static unsafe void eak(std.mm* e)
    {
        uint t;
        t = (uint)(*(int*)e);
        if (t != 0u) 
        {
            delete(t);
        }

        *(int*)((nint)e + 4) = 0;
        *(int*)e = 0;
    }

    /// <summary>
    /// Same setup as dyc, with emc supplying the first word.
    /// </summary>
    internal static unsafe std.mn* eal(std.mn* e)
    {
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)e = emc((std.tv*)e);
        return e;
    }

    /// <summary>
    /// Copies the first word of e into s as an iterator and returns s.
    /// </summary>
    internal static unsafe std.gn* eao(std.qd* e, std.gn* s)
    {
        *(int*)s = *(int*)e;
        return s;
    }

    /// <summary>
    /// This method and the rest down to ebx free the block at the first word without clearing it,
    /// so each holder must be released exactly once.
    /// </summary>
    internal static unsafe void ear(std.qe* e)
    {
        delete(*(int*)e);
    }

    internal static unsafe void eas(std.qf* e)
    {
        delete(*(int*)e);
    }

    internal static unsafe void eat(std.qg* e)
    {
        delete(*(int*)e);
    }

    internal static unsafe void eau(std.qh* e)
    {
        delete(*(int*)e);
    }

    internal static unsafe void eav(std.qj* e)
    {
        delete(*(int*)e);
    }

    internal static unsafe void eaw(std.ql* e)
    {
        delete(*(int*)e);
    }

    internal static unsafe void eax(std.qn* e)
    {
        delete(*(int*)e);
    }

    internal static unsafe void ebh(std.qo* e)
    {
        delete(*(int*)e);
    }

    internal static unsafe void ebl(std.qp* e)
    {
        delete(*(int*)e);
    }

    internal static unsafe void ebm(std.qq* e)
    {
        delete(*(int*)e);
    }

    internal static unsafe void ebn(std.qr* e)
    {
        delete(*(int*)e);
    }

    internal static unsafe void ebo(std.qs* e)
    {
        delete(*(int*)e);
    }

    internal static unsafe void ebp(std.qt* e)
    {
        delete(*(int*)e);
    }

    internal static unsafe void ebq(std.qu* e)
    {
        delete(*(int*)e);
    }

    internal static unsafe void ebr(std.qv* e)
    {
        delete(*(int*)e);
    }

    internal static unsafe void ebs(std.qw* e)
    {
        delete(*(int*)e);
    }

    internal static unsafe void ebt(std.qx* e)
    {
        delete(*(int*)e);
    }

    internal static unsafe void ebu(std.qy* e)
    {
        delete(*(int*)e);
    }

    internal static unsafe void ebv(std.qz* e)
    {
        delete(*(int*)e);
    }

    internal static unsafe void ebw(std.ra* e)
    {
        delete(*(int*)e);
    }

    internal static unsafe void ebx(std.rb* e)
    {
        delete(*(int*)e);
    }

    /// <summary>
    /// Frees a std.cu block without per-element cleanup and zeroes all three words.
    /// </summary>
    internal static unsafe void ebz(std.cu* e)
    {
        if (*(int*)e == 0) return;
        ewm((std._Container_base0*)e);
        delete(*(int*)e);
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)((nint)e + 8) = 0;
    }

    /// <summary>
    /// Frees a std.cm block in the same way; a zero first word returns at once.
    /// </summary>
    internal static unsafe void ecd(std.cm* e)
    {
        if (*(int*)e == 0) return;
        ewm((std._Container_base0*)e);
        delete(*(int*)e);
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)((nint)e + 8) = 0;
    }

    /// <summary>
    /// Passes false and cfm to ems along with _Val. ems fills s, which is returned.
    /// </summary>
    internal static unsafe std.mw* ece(std.mx* e, std.mw* s, ftx.Workout_t* _Val)
    {
        ems(e, s, false, _Val, cfm);
        return s;
    }

    /// <summary>
    /// Releases a vector of Run_t: ehj destroys each 32-byte element before the block is freed.
    /// </summary>
    internal static unsafe void ech(std.na* e)
    {
        if (*(int*)e == 0) return;
        ewm((std._Container_base0*)e);
        ehj(e, *(int*)e, *(int*)((nint)e + 4));
        delete(*(int*)e);
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)((nint)e + 8) = 0;
    }

    /// <summary>
    /// Frees a std.nd block without per-element cleanup and zeroes its words.
    /// </summary>
    internal static unsafe void ecl(std.nd* e)
    {
        if (*(int*)e == 0) return;
        ewm((std._Container_base0*)e);
        delete(*(int*)e);
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)((nint)e + 8) = 0;
    }

    /// <summary>
    /// Copies e's first word into s as an iterator.
    /// </summary>
    internal static unsafe std.qi* eco(std.ne* e, std.qi* s)
    {
        *(int*)s = *(int*)e;
        return s;
    }

    /// <summary>
    /// Empties the trackpoint vector but keeps its block: ect frees each trackpoint's data, then
    /// the end word is set back to the first word, so the capacity stays.
    /// </summary>
    internal static unsafe void ecr(std.nf* e)
    {
        ewm((std._Container_base0*)e);
        ect(e, *(int*)e, *(int*)((nint)e + 4));
        *(int*)((nint)e + 4) = *(int*)e;
    }

    /// <summary>
    /// For each 48-byte Trackpoint_t, frees the block its first word points to and zeroes that
    /// word; the other members are not touched.
    /// </summary>
    internal static unsafe void ect(std.nf* e, ftx.Trackpoint_t* _First, ftx.Trackpoint_t* _Last)
    {
        ftx.Trackpoint_t* s;
        s = _First;
        if (s == _Last) return;
        do
        {
            delete(*(int*)s);
            *(int*)s = 0;
            s = (ftx.Trackpoint_t*)((nint)s + 48);
        } while (s != _Last);
    }

    /// <summary>
    /// Full release of a trackpoint vector: per-element cleanup through ect, then the block is
    /// freed and all three words zeroed.
    /// </summary>
    internal static unsafe void ecu(std.nf* e)
    {
        if (*(int*)e == 0) return;
        ewm((std._Container_base0*)e);
        ect(e, *(int*)e, *(int*)((nint)e + 4));
        delete(*(int*)e);
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)((nint)e + 8) = 0;
    }

    /// <summary>
    /// Copies e's first word into s as an iterator.
    /// </summary>
    internal static unsafe std.qk* ecw(std.ng* e, std.qk* s)
    {
        *(int*)s = *(int*)e;
        return s;
    }

    /// <summary>
    /// Same as ecw for a std.nh source.
    /// </summary>
    internal static unsafe std.qm* ecy(std.nh* e, std.qm* s)
    {
        *(int*)s = *(int*)e;
        return s;
    }

    /// <summary>
    /// Frees a std.jl block without per-element cleanup and zeroes its words.
    /// </summary>
    internal static unsafe void eda(std.jl* e)
    {
        if (*(int*)e == 0) return;
        ewm((std._Container_base0*)e);
        delete(*(int*)e);
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)((nint)e + 8) = 0;
    }

    /// <summary>
    /// Releases each 4-byte WildcardPtr_t with dyi, in address order.
    /// </summary>
    internal static unsafe void edd(std.ni* e, xml.WildcardPtr_t* _First, xml.WildcardPtr_t* _Last)
    {
        xml.WildcardPtr_t* s;
        s = _First;
        if (s == _Last) return;
        do
        {
            dyi((glo.db*)s);
            s = (xml.WildcardPtr_t*)((nint)s + 4);
        } while (s != _Last);
    }

    /// <summary>
    /// Releases a wildcard vector: edd cleans each pointer, then the block is freed and the words
    /// zeroed.
    /// </summary>
    internal static unsafe void ede(std.ni* e)
    {
        if (*(int*)e == 0) return;
        ewm((std._Container_base0*)e);
        edd(e, *(int*)e, *(int*)((nint)e + 4));
        delete(*(int*)e);
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)((nint)e + 8) = 0;
    }

    /// <summary>
    /// Releases a std.oa through ehw, which frees its block.
    /// </summary>
    internal static unsafe void edw(std.oa* e)
    {
        ehw(e);
    }

    /// <summary>
    /// Sets the end word back to the first without destroying anything, so it suits only elements
    /// that need no cleanup; the block and capacity are kept.
    /// </summary>
    internal static unsafe void edx(std.oa* e)
    {
        ewm((std._Container_base0*)e);
        *(int*)((nint)e + 4) = *(int*)e;
    }

    /// <summary>
    /// Frees a std.jk block and zeroes its words.
    /// </summary>
    internal static unsafe void eea(std.jk* e)
    {
        if (*(int*)e == 0) return;
        ewm((std._Container_base0*)e);
        delete(*(int*)e);
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)((nint)e + 8) = 0;
    }

    /// <summary>
    /// Frees one value list's block; eed and eek use it for each inner list.
    /// </summary>
    internal static unsafe void eec(std.jq* e)
    {
        if (*(int*)e == 0) return;
        ewm((std._Container_base0*)e);
        delete(*(int*)e);
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)((nint)e + 8) = 0;
    }

    /// <summary>
    /// Each 12-byte value list is itself a three-word vector, and eec frees it.
    /// </summary>
    internal static unsafe void eed(std.jr* e, ftx.CalorieBurnData_t.ValueList_t* _First, ftx.CalorieBurnData_t.ValueList_t* _Last)
    {
        ftx.CalorieBurnData_t.ValueList_t* s;
        s = _First;
        if (s == _Last) return;
        do
        {
            eec((std.jq*)s);
            s = (ftx.CalorieBurnData_t.ValueList_t*)((nint)s + 12);
        } while (s != _Last);
    }

    /// <summary>
    /// Releases the outer vector of value lists: the inner lists first through eed, then the outer
    /// block.
    /// </summary>
    internal static unsafe void eee(std.jr* e)
    {
        if (*(int*)e == 0) return;
        ewm((std._Container_base0*)e);
        eed(e, *(int*)e, *(int*)((nint)e + 4));
        delete(*(int*)e);
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)((nint)e + 8) = 0;
    }

    /// <summary>
    /// This method and eeg, eeh and eei free the owned block and clear the word.
    /// </summary>
    internal static unsafe void eef(glo.od* e)
    {
        delete(*(int*)e);
        *(int*)e = 0;
    }

    internal static unsafe void eeg(glo.oe* e)
    {
        delete(*(int*)e);
        *(int*)e = 0;
    }

    internal static unsafe void eeh(glo.of* e)
    {
        delete(*(int*)e);
        *(int*)e = 0;
    }

    internal static unsafe void eei(glo.og* e)
    {
        delete(*(int*)e);
        *(int*)e = 0;
    }

    /// <summary>
    /// Forwards to eek.
    /// </summary>
    internal static unsafe void eej(glo.oh* e)
    {
        eek(e);
    }

    /// <summary>
    /// Owning pointer to one value list: eec frees the list's block, then the 12-byte list itself
    /// is freed. The word is cleared either way.
    /// </summary>
    internal static unsafe void eek(glo.oh* e)
    {
        ftx.CalorieBurnData_t.ValueList_t* st;
        st = *(int*)e;
        if (st != null) 
        {
            eec((std.jq*)st);
            delete(st);
        }

        *(int*)e = 0;
    }

    /// <summary>
    /// Forwards to eem.
    /// </summary>
    internal static unsafe void eel(glo.oi* e)
    {
        eem(e);
    }

    /// <summary>
    /// Forwards to eeo.
    /// </summary>
    internal static unsafe void een(glo.oj* e)
    {
        eeo(e);
    }

    /// <summary>
    /// Destroys the pointed BikeProfileActivityData_t with edz, then frees it. The word is cleared
    /// even when it was already null.
    /// </summary>
    internal static unsafe void eeo(glo.oj* e)
    {
        fdb.BikeProfileActivityData_t* st;
        st = *(int*)e;
        if (st != null) 
        {
            edz((std.oc*)st);
            delete(st);
        }
        *(int*)e = 0;
    }

    /// <summary>
    /// Frees a whole tree below _Rootnode. A node whose byte at 13 is non-zero ends the walk, so
    /// passing a sentinel returns at once. Each pass recurses into the subtree at offset 8, steps
    /// to the node at offset 0, destroys the current node's value (here through dnn at offset 20)
    /// and frees the node.
    /// </summary>
    internal static unsafe void eep(std.ok* e, std.sj* _Rootnode)
    {
        std.sj* s;
        s = _Rootnode;
        // The byte at 13 marks the sentinel; reaching it means there is nothing more to free on
        // that side.
        if (*(sbyte*)((nint)_Rootnode + 13) != 0) return;
        do
        {
            // Recursing into the subtree at offset 8 while looping along offset 0 limits recursion
            // depth to one side of the tree.
            eep(e, *(int*)((nint)s + 8));
            // The next node is read before the current one is freed, so the loop never reads
            // released memory.
            s = *(int*)s;
            fdb.UserProfileActivity_t* _Right;
            _Right = (fdb.UserProfileActivity_t*)((nint)_Rootnode + 16 + 4);
            dnn(_Right);
            // The node is freed only after its value has been destroyed.
            delete(_Rootnode);
            _Rootnode = s;
        } while (*(sbyte*)((nint)s + 13) == 0);
    }

    /// <summary>
    /// Frees the owned block and clears the word.
    /// </summary>
    internal static unsafe void ees(glo.ol* e)
    {
        delete(*(int*)e);
        *(int*)e = 0;
    }

    /// <summary>
    /// Destroys the owned FitnessTrack_t with duu, then frees it. The word is cleared in both
    /// cases.
    /// </summary>
    internal static unsafe void efs(glo.lu* e)
    {
        fdb.FitnessTrack_t* st;
        st = *(int*)e;
        if (st != null) 
        {
            duu(st);
            delete(st);
        }
        *(int*)e = 0;
    }

    /// <summary>
    /// Stores _Parg in the first word as an iterator; _Pvector is ignored.
    /// </summary>
    internal static unsafe std.gi* eft(std.gi* e, fdb.CourseLap_t* _Parg, std._Container_base0* _Pvector)
    {
        *(int*)e = _Parg;
        return e;
    }

    /// <summary>
    /// Same setup as dyc, with ely supplying the first word; _Parg and _Al are not read.
    /// </summary>
    internal static unsafe std.ps* ege(std.ps* e, std.th* _Parg, std.ti* _Al)
    {
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)e = ely((std.tj*)e);
        return e;
    }

    /// <summary>
    /// Same tree walk as eep. Each node's WorkoutWithSport_t value at offset 16 is destroyed with
    /// dwd before the node is freed.
    /// </summary>
    internal static unsafe void egi(std.py* e, std.tp* _Rootnode)
    {
        std.tp* s;
        s = _Rootnode;
        if (*(sbyte*)((nint)_Rootnode + 13) != 0) return;
        do
        {
            egi(e, *(int*)((nint)s + 8));
            s = *(int*)s;
            fdb.WorkoutWithSport_t* _Right;
            _Right = (fdb.WorkoutWithSport_t*)((nint)_Rootnode + 16);
            dwd(_Right);
            delete(_Rootnode);
            _Rootnode = s;
        } while (*(sbyte*)((nint)s + 13) == 0);
    }

    /// <summary>
    /// Two iterators are equal when they hold the same address. egx, eha, ehc, ehd and ehe test
    /// equality in the same way.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool egm(std.gm* e, std.gm* _Right)
    {
        return (byte)(*(int*)e == *(int*)_Right ? 1 : 0) != 0;
    }

    /// <summary>
    /// Frees the block inside the owned std.mm with eak, then the std.mm itself. The word is
    /// cleared even when it was null.
    /// </summary>
    internal static unsafe void egs(glo.ml* e)
    {
        std.mm* st;
        st = *(int*)e;
        if (st != null) 
        {
            eak(st);
            delete(st);
        }

        *(int*)e = 0;
    }

    /// <summary>
    /// Same tree walk as eep, with dxb destroying the CourseWithCoursePoints_t value at offset 16
    /// of each node.
    /// </summary>
    internal static unsafe void egt(std.qd* e, std.tu* _Rootnode)
    {
        std.tu* s;
        s = _Rootnode;
        if (*(sbyte*)((nint)_Rootnode + 13) != 0) return;
        do
        {
            egt(e, *(int*)((nint)s + 8));
            s = *(int*)s;
            fdb.CourseWithCoursePoints_t* _Right;
            _Right = (fdb.CourseWithCoursePoints_t*)((nint)_Rootnode + 16);
            dxb(_Right);
            delete(_Rootnode);
            _Rootnode = s;
        } while (*(sbyte*)((nint)s + 13) == 0);
    }

    /// <summary>
    /// Same address equality as egm.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool egx(std.gn* e, std.gn* _Right)
    {
        return (byte)(*(int*)e == *(int*)_Right ? 1 : 0) != 0;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool eha(std.hd* e, std.hd* _Right)
    {
        return (byte)(*(int*)e == *(int*)_Right ? 1 : 0) != 0;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool ehc(std.go* e, std.go* _Right)
    {
        return (byte)(*(int*)e == *(int*)_Right ? 1 : 0) != 0;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool ehd(std.gp* e, std.gp* _Right)
    {
        return (byte)(*(int*)e == *(int*)_Right ? 1 : 0) != 0;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool ehe(std.gq* e, std.gq* _Right)
    {
        return (byte)(*(int*)e == *(int*)_Right ? 1 : 0) != 0;
    }

    /// <summary>
    /// Destroys each 32-byte Run_t with dve, in address order.
    /// </summary>
    internal static unsafe void ehj(std.na* e, ftx.Run_t* _First, ftx.Run_t* _Last)
    {
        ftx.Run_t* s;
        s = _First;
        if (s == _Last) return;
        do
        {
            dve(s);
            s = (ftx.Run_t*)((nint)s + 32);
        } while (s != _Last);
    }

    /// <summary>
    /// Move between two trackpoint vectors. eze runs on both, then the three words are copied and
    /// _Right's are zeroed, so only one container owns the block. _Flag is not read. e should own
    /// no block here, since its old words are overwritten without being freed.
    /// </summary>
    internal static unsafe void ecq(std.nf* e, std.nf* _Right, std.gv _Flag)
    {
        // eze runs before the words are swapped, while both containers still hold their original
        // pointers.
        eze((std._Container_base0*)e, (std._Container_base0*)_Right);
        *(int*)e = *(int*)_Right;
        *(int*)((nint)e + 4) = *(int*)((nint)_Right + 4);
        *(int*)((nint)e + 8) = *(int*)((nint)_Right + 8);
        *(int*)_Right = 0;
        *(int*)((nint)_Right + 4) = 0;
        *(int*)((nint)_Right + 8) = 0;
    }

    /// <summary>
    /// Frees the node only; ehy, eif, eij, eim, eir and eiv do the same, and none of them destroys
    /// a stored value.
    /// </summary>
    internal static unsafe void ehv(std.ry* e, std.rx* _Pnode)
    {
        delete(_Pnode);
    }

    /// <summary>
    /// Frees a std.oa block without per-element cleanup and zeroes its words.
    /// </summary>
    internal static unsafe void ehw(std.oa* e)
    {
        if (*(int*)e == 0) return;
        ewm((std._Container_base0*)e);
        delete(*(int*)e);
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)((nint)e + 8) = 0;
    }

    /// <summary>
    /// Frees the node itself without touching its contents.
    /// </summary>
    internal static unsafe void ehy(std.sk* e, std.sj* _Pnode)
    {
        delete(_Pnode);
    }

    /// <summary>
    /// Same setup as dyc, with elt supplying the first word.
    /// </summary>
    internal static unsafe std.qs* eid(std.qs* e, std.si* unused, std.ss* _Al)
    {
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)e = elt((std.su*)e);
        return e;
    }

    /// <summary>
    /// Frees the node only.
    /// </summary>
    internal static unsafe void eif(std.sx* e, std.sw* _Pnode)
    {
        delete(_Pnode);
    }

    /// <summary>
    /// Frees the node only.
    /// </summary>
    internal static unsafe void eij(std.tg* e, std.tf* _Pnode)
    {
        delete(_Pnode);
    }

    /// <summary>
    /// Same setup as dyc, with ely supplying the first word.
    /// </summary>
    internal static unsafe std.qx* eil(std.qx* e, std.th* unused, std.ti* _Al)
    {
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)e = ely((std.tj*)e);
        return e;
    }

    /// <summary>
    /// Frees the node only.
    /// </summary>
    internal static unsafe void eim(std.tj* e, std.ux* _Pnode)
    {
        delete(_Pnode);
    }

    /// <summary>
    /// Stores _Pnode in the first word as a list iterator; _Plist is ignored. eis, eiw, eix, elh,
    /// eli, elj, elk, ell and etq follow the same pattern.
    /// </summary>
    internal static unsafe std.hl* ein(std.hl* e, std.st* _Pnode, std.tk* _Plist)
    {
        *(int*)e = _Pnode;
        return e;
    }

    /// <summary>
    /// Releases a std.pv through ejl.
    /// </summary>
    internal static unsafe void eip(std.pv* e)
    {
        ejl(e);
    }

    /// <summary>
    /// Same setup as dyc, with emb supplying the first word.
    /// </summary>
    internal static unsafe std.qy* eiq(std.qy* e, std.tn* unused, std.to* _Al)
    {
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)e = emb((std.tq*)e);
        return e;
    }

    /// <summary>
    /// Frees the node only.
    /// </summary>
    internal static unsafe void eir(std.tq* e, std.tp* _Pnode)
    {
        delete(_Pnode);
    }

    /// <summary>
    /// Stores the node address as an iterator; the list argument is not kept.
    /// </summary>
    internal static unsafe std.hm* eis(std.hm* e, std.tp* _Pnode, std.tr* _Plist)
    {
        *(int*)e = _Pnode;
        return e;
    }

    /// <summary>
    /// Releases one node holding an ActivityGoal_t: the goal starts 8 bytes into the node, and its
    /// string 28 bytes further in is released before the node is freed.
    /// </summary>
    internal static unsafe void eit(std.qz* e, std.uy* _Pnode)
    {
        ftx.ActivityGoal_t* _Right;
        _Right = (ftx.ActivityGoal_t*)((nint)_Pnode + 8);
        // Only that string is released; no other member of the goal is cleaned up.
        dda((std.p*)((nint)_Right + 28), true, 0u);
        delete(_Pnode);
    }

    /// <summary>
    /// Frees the node only.
    /// </summary>
    internal static unsafe void eiv(std.tv* e, std.tu* _Pnode)
    {
        delete(_Pnode);
    }

    /// <summary>
    /// Stores the node address as an iterator.
    /// </summary>
    internal static unsafe std.tx* eiw(std.tx* e, std.tu* _Pnode, std.tw* _Plist)
    {
        *(int*)e = _Pnode;
        return e;
    }

    /// <summary>
    /// Stores the node address as an iterator.
    /// </summary>
    internal static unsafe std.tz* eix(std.tz* e, std.ts* _Pnode, std.ty* _Plist)
    {
        *(int*)e = _Pnode;
        return e;
    }

    /// <summary>
    /// Same tree walk as eep; dur destroys the CourseLap_t that starts 24 bytes into each node.
    /// </summary>
    internal static unsafe void ejc(std.ne* e, std.rq* _Rootnode)
    {
        std.rq* s;
        s = _Rootnode;
        if (*(sbyte*)((nint)_Rootnode + 13) != 0) return;
        do
        {
            ejc(e, *(int*)((nint)s + 8));
            s = *(int*)s;
            std.ua* _Right;
            _Right = (std.ua*)((nint)_Rootnode + 16);
            dur((ftx.CourseLap_t*)((nint)_Right + 8));
            delete(_Rootnode);
            _Rootnode = s;
        } while (*(sbyte*)((nint)s + 13) == 0);
    }

    /// <summary>
    /// Same tree walk, except that node values are not destroyed: each node is only freed.
    /// </summary>
    internal static unsafe void ejf(std.op* e, std.sm* _Rootnode)
    {
        std.sm* s;
        s = _Rootnode;
        if (*(sbyte*)((nint)_Rootnode + 13) != 0) return;
        do
        {
            ejf(e, *(int*)((nint)s + 8));
            s = *(int*)s;
            delete(_Rootnode);
            _Rootnode = s;
        } while (*(sbyte*)((nint)s + 13) == 0);
    }

    /// <summary>
    /// Same setup as dyc, with elu supplying the first word.
    /// </summary>
    internal static unsafe std.ri* ejh(std.ri* e, std.sv* _Al)
    {
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)e = elu((std.sx*)e);
        return e;
    }

    /// <summary>
    /// Same setup as dyc, with elx supplying the first word.
    /// </summary>
    internal static unsafe std.rj* eji(std.rj* e, std.te* _Al)
    {
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)e = elx((std.tg*)e);
        return e;
    }

    /// <summary>
    /// Sets the end word back to the first without destroying elements; the block is kept.
    /// </summary>
    internal static unsafe void ejk(std.pv* e)
    {
        ewm((std._Container_base0*)e);
        *(int*)((nint)e + 4) = *(int*)e;
    }

    /// <summary>
    /// Frees a std.pv block without per-element cleanup and zeroes its words.
    /// </summary>
    internal static unsafe void ejl(std.pv* e)
    {
        if (*(int*)e == 0) return;
        ewm((std._Container_base0*)e);
        delete(*(int*)e);
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)((nint)e + 8) = 0;
    }

    /// <summary>
    /// Same tree walk; dux destroys the Lap_t at node offset 24.
    /// </summary>
    internal static unsafe void ejt(std.nb* e, std.uj* _Rootnode)
    {
        std.uj* s;
        s = _Rootnode;
        if (*(sbyte*)((nint)_Rootnode + 13) != 0) return;
        do
        {
            ejt(e, *(int*)((nint)s + 8));
            s = *(int*)s;
            std.vc* _Right;
            _Right = (std.vc*)((nint)_Rootnode + 16);
            dux((ftx.Lap_t*)((nint)_Right + 8));
            delete(_Rootnode);
            _Rootnode = s;
        } while (*(sbyte*)((nint)s + 13) == 0);
    }

    /// <summary>
    /// Same tree walk; each node holds a trackpoint vector at offset 20, which ecu releases fully.
    /// </summary>
    internal static unsafe void ejw(std.nc* e, std.ul* _Rootnode)
    {
        std.ul* s;
        s = _Rootnode;
        if (*(sbyte*)((nint)_Rootnode + 13) != 0) return;
        do
        {
            ejw(e, *(int*)((nint)s + 8));
            s = *(int*)s;
            std.vd* _Right;
            _Right = (std.vd*)((nint)_Rootnode + 16);
            ecu((std.nf*)((nint)_Right + 4));
            delete(_Rootnode);
            _Rootnode = s;
        } while (*(sbyte*)((nint)s + 13) == 0);
    }

    /// <summary>
    /// Same tree walk; dxp destroys the Course_t at node offset 20.
    /// </summary>
    internal static unsafe void ekd(std.nh* e, std.rx* _Rootnode)
    {
        std.rx* s;
        s = _Rootnode;
        if (*(sbyte*)((nint)_Rootnode + 13) != 0) return;
        do
        {
            ekd(e, *(int*)((nint)s + 8));
            s = *(int*)s;
            std.ue* _Right;
            _Right = (std.ue*)((nint)_Rootnode + 16);
            dxp((ftx.Course_t*)((nint)_Right + 4));
            delete(_Rootnode);
            _Rootnode = s;
        } while (*(sbyte*)((nint)s + 13) == 0);
    }

    /// <summary>
    /// Same tree walk; eqd destroys the value at node offset 16.
    /// </summary>
    internal static unsafe void ekk(std.pj* e, std.sn* _Rootnode)
    {
        std.sn* s;
        s = _Rootnode;
        if (*(sbyte*)((nint)_Rootnode + 13) != 0) return;
        do
        {
            ekk(e, *(int*)((nint)s + 8));
            s = *(int*)s;
            std.lr* _Right;
            _Right = (std.lr*)((nint)_Rootnode + 16);
            eqd(_Right);
            delete(_Rootnode);
            _Rootnode = s;
        } while (*(sbyte*)((nint)s + 13) == 0);
    }

    /// <summary>
    /// Same setup as dyc, with elu supplying the first word; A_0 is ignored.
    /// </summary>
    internal static unsafe std.sx* ekr(std.sx* e, std.sv* A_0)
    {
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)e = elu(e);
        return e;
    }

    /// <summary>
    /// Same setup as dyc, with elv supplying the first word.
    /// </summary>
    internal static unsafe std.ta* eku(std.ta* e, std.sy* A_0)
    {
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)e = elv(e);
        return e;
    }

    /// <summary>
    /// Same setup as dyc, with elw supplying the first word.
    /// </summary>
    internal static unsafe std.td* ekx(std.td* e, std.tb* A_0)
    {
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)e = elw(e);
        return e;
    }

    /// <summary>
    /// Same setup as dyc, with emc supplying the first word.
    /// </summary>
    internal static unsafe std.tv* elg(std.tv* e, std.tt* A_0)
    {
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)e = emc(e);
        return e;
    }

    /// <summary>
    /// Stores _Pnode in the first word as an iterator.
    /// </summary>
    internal static unsafe std.vg* elh(std.vg* e, std.ug* _Pnode, std.uz* _Plist)
    {
        *(int*)e = _Pnode;
        return e;
    }

    internal static unsafe std.vh* eli(std.vh* e, std.uh* _Pnode, std.va* _Plist)
    {
        *(int*)e = _Pnode;
        return e;
    }

    internal static unsafe std.ub* elj(std.ub* e, std.rq* _Pnode, std.un* _Plist)
    {
        *(int*)e = _Pnode;
        return e;
    }

    internal static unsafe std.ud* elk(std.ud* e, std.rv* _Pnode, std.uo* _Plist)
    {
        *(int*)e = _Pnode;
        return e;
    }

    internal static unsafe std.uf* ell(std.uf* e, std.rx* _Pnode, std.up* _Plist)
    {
        *(int*)e = _Pnode;
        return e;
    }

    /// <summary>
    /// Less-than on strings: true when the five-argument dcd reports a negative result for _Left
    /// against _Right.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool emn(std.p* _Left, std.p* _Right)
    {
        char* t;
        uint on;
        on = (uint)(*(int*)((nint)_Right + 16));
        if (8u <= *(int*)((nint)_Right + 20)) 
        {
            t = *(int*)_Right;
        }
        else
        {
            t = (char*)_Right;
        }

        // Only a negative result counts, so equal strings give false.
        return (byte)(dcd(_Left, 0u, (uint)(*(int*)((nint)_Left + 16)), t, on) < 0 ? 1 : 0) != 0;
    }

    /// <summary>
    /// For each 28-byte SpeedValue_t, releases the string at offset 4; _Al is not used.
    /// </summary>
    internal static unsafe void emw(fdb.SpeedValue_t* _First, fdb.SpeedValue_t* _Last, std.sf* _Al)
    {
        fdb.SpeedValue_t* s;
        s = _First;
        if (s == _Last) return;
        do
        {
            dda((std.p*)((nint)s + 4), true, 0u);
            s = (fdb.SpeedValue_t*)((nint)s + 28);
        } while (s != _Last);
    }

    /// <summary>
    /// For each 32-byte SpeedZone_t, releases the string at offset 8; _Al is not used.
    /// </summary>
    internal static unsafe void emy(ftx.SpeedZone_t* _First, ftx.SpeedZone_t* _Last, std.rz* _Al)
    {
        ftx.SpeedZone_t* s;
        s = _First;
        if (s == _Last) return;
        do
        {
            dda((std.p*)((nint)s + 8), true, 0u);
            s = (ftx.SpeedZone_t*)((nint)s + 32);
        } while (s != _Last);
    }

    /// <summary>
    /// Allocates room for _Count 64-byte nodes; hint is ignored. A count of 0 returns null without
    /// calling ewv. The limit check below keeps _Count * 64 from wrapping in 32 bits.
    /// </summary>
    internal static unsafe std.ug* ena(uint _Count, std.ug* hint)
    {
        if (_Count == 0u) 
        {
            return null;
        }

        // 67108863 is the largest count whose product with 64 fits in 32 bits (67108863 × 64 =
        // 4294967232).
        if (67108863u < _Count) 
        {
            ewv();
            return null;
        }

        void* _Ptr = @new(_Count * 64u);
        if (_Ptr == null) 
        {
            ewv();
            return null;
        }

        return (std.ug*)_Ptr;
    }

    /// <summary>
    /// Same as ena for 52-byte elements. 82595524 × 52 = 4294967248 is the largest product that
    /// stays within 32 bits.
    /// </summary>
    internal static unsafe std.uh* enb(uint _Count, std.uh* hint)
    {
        if (_Count == 0u) 
        {
            return null;
        }

        if (82595524u < _Count) 
        {
            ewv();
            return null;
        }

        void* _Ptr = @new(_Count * 52u);
        if (_Ptr == null) 
        {
            ewv();
            return null;
        }

        return (std.uh*)_Ptr;
    }

    /// <summary>
    /// Same for 120-byte nodes; 35791394 × 120 = 4294967280.
    /// </summary>
    internal static unsafe std.uj* enc(uint _Count, std.uj* hint)
    {
        if (_Count == 0u) 
        {
            return null;
        }

        if (35791394u < _Count) 
        {
            ewv();
            return null;
        }

        void* _Ptr = @new(_Count * 120u);
        if (_Ptr == null) 
        {
            ewv();
            return null;
        }

        return (std.uj*)_Ptr;
    }

    /// <summary>
    /// Same for 32-byte nodes; 134217727 × 32 = 4294967264.
    /// </summary>
    internal static unsafe std.ul* end(uint _Count, std.ul* hint)
    {
        if (_Count == 0u) 
        {
            return null;
        }

        if (134217727u < _Count) 
        {
            ewv();
            return null;
        }

        void* _Ptr = @new(_Count * 32u);
        if (_Ptr == null) 
        {
            ewv();
            return null;
        }

        return (std.ul*)_Ptr;
    }

    /// <summary>
    /// Same for 96-byte nodes; 44739242 × 96 = 4294967232.
    /// </summary>
    internal static unsafe std.rq* ene(uint _Count, std.rq* hint)
    {
        if (_Count == 0u) 
        {
            return null;
        }

        if (44739242u < _Count) 
        {
            ewv();
            return null;
        }

        void* _Ptr = @new(_Count * 96u);
        if (_Ptr == null) 
        {
            ewv();
            return null;
        }

        return (std.rq*)_Ptr;
    }

    /// <summary>
    /// Same as ena, 64-byte nodes with the same limit.
    /// </summary>
    internal static unsafe std.rv* enf(uint _Count, std.rv* hint)
    {
        if (_Count == 0u) 
        {
            return null;
        }

        if (67108863u < _Count) 
        {
            ewv();
            return null;
        }

        void* _Ptr = @new(_Count * 64u);
        if (_Ptr == null) 
        {
            ewv();
            return null;
        }

        return (std.rv*)_Ptr;
    }

    /// <summary>
    /// Same for 88-byte nodes; 48806446 × 88 = 4294967248.
    /// </summary>
    internal static unsafe std.rx* eng(uint _Count, std.rx* hint)
    {
        if (_Count == 0u) 
        {
            return null;
        }

        if (48806446u < _Count) 
        {
            ewv();
            return null;
        }

        void* _Ptr = @new(_Count * 88u);
        if (_Ptr == null) 
        {
            ewv();
            return null;
        }

        return (std.rx*)_Ptr;
    }

    /// <summary>
    /// Same for 28-byte nodes; 153391689 × 28 = 4294967292.
    /// </summary>
    internal static unsafe std.st* enh(uint _Count, std.st* hint)
    {
        if (_Count == 0u) 
        {
            return null;
        }

        if (153391689u < _Count) 
        {
            ewv();
            return null;
        }

        void* _Ptr = @new(_Count * 28u);
        if (_Ptr == null) 
        {
            ewv();
            return null;
        }

        return (std.st*)_Ptr;
    }

    /// <summary>
    /// Same as enh, 28-byte nodes.
    /// </summary>
    internal static unsafe std.sw* eni(uint _Count, std.sw* hint)
    {
        if (_Count == 0u) 
        {
            return null;
        }

        if (153391689u < _Count) 
        {
            ewv();
            return null;
        }

        void* _Ptr = @new(_Count * 28u);
        if (_Ptr == null) 
        {
            ewv();
            return null;
        }

        return (std.sw*)_Ptr;
    }

    /// <summary>
    /// Same as enb, 52-byte elements.
    /// </summary>
    internal static unsafe std.sz* enj(uint _Count, std.sz* hint)
    {
        if (_Count == 0u) 
        {
            return null;
        }

        if (82595524u < _Count) 
        {
            ewv();
            return null;
        }

        void* _Ptr = @new(_Count * 52u);
        if (_Ptr == null) 
        {
            ewv();
            return null;
        }

        return (std.sz*)_Ptr;
    }

    /// <summary>
    /// Same as enh, 28-byte nodes.
    /// </summary>
    internal static unsafe std.tc* enk(uint _Count, std.tc* hint)
    {
        if (_Count == 0u) 
        {
            return null;
        }

        if (153391689u < _Count) 
        {
            ewv();
            return null;
        }

        void* _Ptr = @new(_Count * 28u);
        if (_Ptr == null) 
        {
            ewv();
            return null;
        }

        return (std.tc*)_Ptr;
    }

    /// <summary>
    /// Same as enh, 28-byte nodes.
    /// </summary>
    internal static unsafe std.tf* enl(uint _Count, std.tf* hint)
    {
        if (_Count == 0u) 
        {
            return null;
        }

        if (153391689u < _Count) 
        {
            ewv();
            return null;
        }

        void* _Ptr = @new(_Count * 28u);
        if (_Ptr == null) 
        {
            ewv();
            return null;
        }

        return (std.tf*)_Ptr;
    }

    /// <summary>
    /// Same for 76-byte nodes; 56512727 × 76 = 4294967252.
    /// </summary>
    internal static unsafe std.ux* enm(uint _Count, std.ux* hint)
    {
        if (_Count == 0u) 
        {
            return null;
        }

        if (56512727u < _Count) 
        {
            ewv();
            return null;
        }

        void* _Ptr = @new(_Count * 76u);
        if (_Ptr == null) 
        {
            ewv();
            return null;
        }

        return (std.ux*)_Ptr;
    }

    /// <summary>
    /// Same for 128-byte nodes; 33554431 × 128 = 4294967168.
    /// </summary>
    internal static unsafe std.tp* enn(uint _Count, std.tp* hint)
    {
        if (_Count == 0u) 
        {
            return null;
        }

        if (33554431u < _Count) 
        {
            ewv();
            return null;
        }

        void* _Ptr = @new(_Count * 128u);
        if (_Ptr == null) 
        {
            ewv();
            return null;
        }

        return (std.tp*)_Ptr;
    }

    /// <summary>
    /// Same for 216-byte nodes; 19884107 × 216 = 4294967112.
    /// </summary>
    internal static unsafe std.tu* eno(uint _Count, std.tu* hint)
    {
        if (_Count == 0u) 
        {
            return null;
        }

        if (19884107u < _Count) 
        {
            ewv();
            return null;
        }

        void* _Ptr = @new(_Count * 216u);
        if (_Ptr == null) 
        {
            ewv();
            return null;
        }

        return (std.tu*)_Ptr;
    }

    /// <summary>
    /// Forwards both pointers to ege under the std.ps type and returns e.
    /// </summary>
    internal static unsafe std.mb* enp(std.mb* e, std.mb* _Right)
    {
        ege((std.ps*)e, (std.ps*)_Right);
        return e;
    }

    /// <summary>
    /// Frees the block at the first word without clearing it; enr and ens do the same.
    /// </summary>
    internal static unsafe void enq(std.vv* e)
    {
        delete(*(int*)e);
    }

    internal static unsafe void enr(std.vw* e)
    {
        delete(*(int*)e);
    }

    internal static unsafe void ens(std.vx* e)
    {
        delete(*(int*)e);
    }

    /// <summary>
    /// Copies the four iterator arguments into locals and passes them, with _Dest and _Pred, to
    /// epr, which writes its result into e.
    /// </summary>
    internal static unsafe std.gl* eot(std.gl* e, std.gm _First1, std.gm _Last1, std.gm _First2, std.gm _Last2, std.gl _Dest, std.hh _Pred)
    {
        std.hm _UFirst1, _ULast1, _UFirst2;
        std.hm _ULast2;
        _ULast2 = _Last2;
        _UFirst2 = _First2;
        _ULast1 = _Last1;
        _UFirst1 = _First1;
        epr(e, _UFirst1, _ULast1, _UFirst2, _ULast2, _Dest, _Pred);
        return e;
    }

    /// <summary>
    /// Forwards to eqk with the non-scalar tag. eqr and eso, by contrast, copy with memmove
    /// directly.
    /// </summary>
    internal static unsafe ftx.Trackpoint_t* eow(ftx.Trackpoint_t* _First, ftx.Trackpoint_t* _Last, ftx.Trackpoint_t* _Dest, std.rs* _Al)
    {
        std._Nonscalar_ptr_iterator_tag tag;
        tag = new std._Nonscalar_ptr_iterator_tag();
        return eqk(_First, _Last, _Dest, _Al, tag);
    }

    /// <summary>
    /// Destroys the CourseLap_t 24 bytes into a single node and frees the node; the node is not
    /// unlinked from any tree here.
    /// </summary>
    internal static unsafe void epi(std.ne* e, std.rq* _Newnode)
    {
        std.ua* _Right;
        _Right = (std.ua*)((nint)_Newnode + 16);
        dur((ftx.CourseLap_t*)((nint)_Right + 8));
        delete(_Newnode);
    }

    /// <summary>
    /// Same as epi for a node holding a Course_t at offset 20.
    /// </summary>
    internal static unsafe void epm(std.nh* e, std.rx* _Newnode)
    {
        std.ue* _Right;
        _Right = (std.ue*)((nint)_Newnode + 16);
        dxp((ftx.Course_t*)((nint)_Right + 4));
        delete(_Newnode);
    }

    /// <summary>
    /// Identical to eow: forwards to eqk with the non-scalar tag.
    /// </summary>
    internal static unsafe ftx.Trackpoint_t* epy(ftx.Trackpoint_t* _First, ftx.Trackpoint_t* _Last, ftx.Trackpoint_t* _Dest, std.rs* _Al)
    {
        std._Nonscalar_ptr_iterator_tag tag;
        tag = new std._Nonscalar_ptr_iterator_tag();
        return eqk(_First, _Last, _Dest, _Al, tag);
    }

    /// <summary>
    /// Bulk copy of 4-byte values with memmove, which permits overlap. It returns _Dest advanced
    /// past the copied elements; for example, 3 elements are 12 bytes and the result is _Dest + 3.
    /// allocator, unused and tag are not read.
    /// </summary>
    internal static unsafe ioa.RegionInfo_t.InventoryType_t* eqr(ioa.RegionInfo_t.InventoryType_t* _First, ioa.RegionInfo_t.InventoryType_t* _Last, ioa.RegionInfo_t.InventoryType_t* _Dest, std.dr* allocator, ioa.RegionInfo_t.InventoryType_t* unused, std._Scalar_ptr_iterator_tag tag)
    {
        uint _Num;
        // The byte distance is shifted down and multiplied back, rounding it to whole elements.
        _Num = (uint)((int)(((nint)_Last - (nint)_First >> 2) * 4));
        return (ioa.RegionInfo_t.InventoryType_t*)((nint)memmove(_Dest, _First, _Num) + (int)_Num);
    }

    /// <summary>
    /// Fills s from the timer 48 bytes into e and returns s.
    /// </summary>
    internal static unsafe win.Duration_t* ert(thr.cr* e, win.Duration_t* s)
    {
        fcq((win.Timer_t*)((nint)e + 48), s);
        return s;
    }

    /// <summary>
    /// Same as dat for a dd wrapper: allocates an empty GCHandle and stores it in the first word.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal static unsafe dd* eru(dd* e)
    {
        System.IntPtr handle;
        handle = (nint)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(int*)e = handle.ToPointer();
        return e;
    }

    /// <summary>
    /// Points the dd handle at a ProgressDelegate. eru must have run first.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe dd* erv(dd* e, DorlerenMode.ProgressDelegate value)
    {
        System.IntPtr target;
        target = new System.IntPtr(*(int*)e);
        System.Runtime.InteropServices.GCHandle handle;
        handle = (System.Runtime.InteropServices.GCHandle)target;
        handle.Target = value;
        return e;
    }

    /// <summary>
    /// Returns the handle's target as a ProgressDelegate; null when no delegate has been stored.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe DorlerenMode.ProgressDelegate erw(dd* e)
    {
        System.IntPtr target;
        target = new System.IntPtr(*(int*)e);
        System.Runtime.InteropServices.GCHandle handle;
        handle = (System.Runtime.InteropServices.GCHandle)target;
        return (DorlerenMode.ProgressDelegate)handle.Target;
    }

    /// <summary>
    /// Same as ert for a thr.fb object: its timer is also at offset 48.
    /// </summary>
    internal static unsafe win.Duration_t* esb(thr.fb* e, win.Duration_t* s)
    {
        fcq((win.Timer_t*)((nint)e + 48), s);
        return s;
    }

    /// <summary>
    /// Same as eqr for uint elements: the byte count is a whole number of 4-byte values, and the
    /// return value points just past the copy.
    /// </summary>
    internal static unsafe uint* eso(uint* _First, uint* _Last, uint* _Dest, std.eb* allocator, uint* unused, std._Scalar_ptr_iterator_tag tag)
    {
        uint _Num;
        _Num = (uint)((int)(((nint)_Last - (nint)_First >> 2) * sizeof(uint)));
        return (uint*)((nint)memmove(_Dest, _First, _Num) + (int)_Num);
    }

    /// <summary>
    /// Returns e without copying anything from A_0.
    /// </summary>
    internal static unsafe Clegacyio* esp(Clegacyio* e, Clegacyio* A_0)
    {
        return e;
    }

    /// <summary>
    /// Returns the constant 42 and reads no state.
    /// </summary>
    internal static int fnlegacyio()
    {
        return 42;
    }

    /// <summary>
    /// Returns e unchanged.
    /// </summary>
    internal static unsafe Clegacyio* esq(Clegacyio* e)
    {
        return e;
    }

    /// <summary>
    /// Returns the constant 1033 and reads no state.
    /// </summary>
    internal static ushort eta()
    {
        return 1033;
    }

    /// <summary>
    /// Initializes only the string at the start of e to empty. The namespace, key, filename and
    /// line arguments are not read here.
    /// </summary>
    internal static unsafe win.WResourceStringImpl_t* etb(win.WResourceStringImpl_t* e, char* aNamespace, char* aKey, sbyte* aFilename, ushort aLineNumber)
    {
        *(int*)((nint)e + 16) = 0;
        *(int*)((nint)e + 20) = 0;
        dda((std.p*)e, false, 0u);
        return e;
    }

    /// <summary>
    /// Passes the stored first word to eww.
    /// </summary>
    internal static unsafe void etc(msclr.interop.details.xa* e)
    {
        eww(*(int*)e);
    }

    /// <summary>
    /// Frees the block at the first word without clearing it.
    /// </summary>
    internal static unsafe void eti(std.xe* e)
    {
        delete(*(int*)e);
    }

    /// <summary>
    /// Same setup as dyc, with etr supplying the first word.
    /// </summary>
    internal static unsafe std.xe* etl(std.xe* e, std.xg* unused, std.ee* _Al)
    {
        *(int*)e = 0;
        *(int*)((nint)e + 4) = 0;
        *(int*)e = etr((std.xh*)e);
        return e;
    }

    /// <summary>
    /// Same tree walk as eep; nodes are only freed and their values are not destroyed.
    /// </summary>
    internal static unsafe void etn(std.xd* e, std.xi* _Rootnode)
    {
        std.xi* s;
        s = _Rootnode;
        if (*(sbyte*)((nint)_Rootnode + 13) != 0) return;
        do
        {
            etn(e, *(int*)((nint)s + 8));
            s = *(int*)s;
            delete(_Rootnode);
            _Rootnode = s;
        } while (*(sbyte*)((nint)s + 13) == 0);
    }

    /// <summary>
    /// Stores the node address as an iterator.
    /// </summary>
    internal static unsafe std.xk* etq(std.xk* e, std.xi* _Pnode, std.xj* _Plist)
    {
        *(int*)e = _Pnode;
        return e;
    }

    /// <summary>
    /// Same as ena for 20-byte nodes; 214748364 × 20 = 4294967280.
    /// </summary>
    internal static unsafe std.xi* etu(uint _Count, std.xi* hint)
    {
        if (_Count == 0u) 
        {
            return null;
        }

        if (214748364u < _Count) 
        {
            ewv();
            return null;
        }

        void* _Ptr = @new(_Count * 20u);
        if (_Ptr == null) 
        {
            ewv();
            return null;
        }

        return (std.xi*)_Ptr;
    }

    /// <summary>
    /// Releases the string at the start of the sender.
    /// </summary>
    internal static unsafe void euh(iou.RgnPkgSender_t* e)
    {
        dda((std.p*)e, true, 0u);
    }

    /// <summary>
    /// Returns true when no reason is recorded (uint.MaxValue). Otherwise it returns true only when
    /// the reason is neither 0 nor 1; for example, 2 gives true and 1 gives false.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool eui()
    {
        // uint.MaxValue is handled first so that it never reaches the 0/1 test.
        if (__native_dllmain_reason == uint.MaxValue) 
        {
            return true;
        }

        int on;
        // Both equality tests must fail for on to become 1.
        if ((byte)(__native_dllmain_reason == 1u ? 1 : 0) == 0 && (byte)(__native_dllmain_reason == 0u ? 1 : 0) == 0) 
        {
            on = 1;
        }
        else
        {
            on = 0;
        }

        return (byte)on != 0;
    }

    /// <summary>
    /// Always throws. The exception carries both the error that made the module fail to load and
    /// the one raised while cleaning up.
    /// </summary>
    internal static void euj(System.Exception innerException, System.Exception nestedException)
    {
        throw new b.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    /// <summary>
    /// Always throws ModuleLoadException with errorMessage and no inner exception.
    /// </summary>
    internal static void euk(string errorMessage)
    {
        throw new b.ModuleLoadException(errorMessage);
    }

    /// <summary>
    /// Same as the other euk, with the original cause kept as the inner exception.
    /// </summary>
    internal static void euk(string errorMessage, System.Exception innerException)
    {
        throw new b.ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// Registers handler to run when the module is uninitialized. evh uses this to hook evm.
    /// </summary>
    internal static void eul(System.EventHandler handler)
    {
        b.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Builds a System.Guid from a 16-byte native GUID: a 32-bit value at 0, 16-bit values at 4 and
    /// 6, then single bytes at 8 through 15, in that order.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe System.Guid eum(_GUID* guid)
    {
        System.Guid _Value;
        _Value = new System.Guid((uint)(*(int*)guid), *(ushort*)((nint)guid + 4), *(ushort*)((nint)guid + 6), *(byte*)((nint)guid + 8), *(byte*)((nint)guid + 9), *(byte*)((nint)guid + 10), *(byte*)((nint)guid + 11), *(byte*)((nint)guid + 12), *(byte*)((nint)guid + 13), *(byte*)((nint)guid + 14), *(byte*)((nint)guid + 15));
        return _Value;
    }

    /// <summary>
    /// Keeps a boxed constant alive and returns 0; cookie is ignored.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe int eup(void* cookie)
    {
        System.GC.KeepAlive(int.MaxValue);
        return 0;
    }

    /// <summary>
    /// True in either of two cases: euq holds and cvx is clear, or eur holds, cvz is clear and
    /// native startup is still uninitialized.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool eus()
    {
        int t;
        // && binds tighter than ||, so the startup-state test applies only to the eur branch.
        if (euq() && !cvx || eur() && !cvz && __native_startup_state == __enative_startup_state.__uninitialized) 
        {
            t = 1;
        }
        else
        {
            t = 0;
        }

        return (byte)t != 0;
    }

    /// <summary>
    /// Reports cvy unchanged.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool eut()
    {
        return cvy;
    }

    /// <summary>
    /// Clears cvp, which makes evm skip all its work from then on.
    /// </summary>
    internal static void euv()
    {
        cvp = 0;
    }

    /// <summary>
    /// Reopens the once-only latch that evm uses.
    /// </summary>
    internal static void euw()
    {
        cvf = 0;
    }

    /// <summary>
    /// Clears cvk.
    /// </summary>
    internal static void eux()
    {
        cvk = false;
    }

    /// <summary>
    /// Resets cvs to the default Progress.State.
    /// </summary>
    internal static void euy()
    {
        cvs = default(b.Progress.State);
    }

    /// <summary>
    /// Resets cvn to the default Progress.State.
    /// </summary>
    internal static void euz()
    {
        cvn = default(b.Progress.State);
    }

    /// <summary>
    /// Resets cvv to the default Progress.State.
    /// </summary>
    internal static void eva()
    {
        cvv = default(b.Progress.State);
    }

    /// <summary>
    /// Resets cvi to the default Progress.State.
    /// </summary>
    internal static void evb()
    {
        cvi = default(b.Progress.State);
    }

    /// <summary>
    /// Stores the default-appdomain failure text in s's string handle before calling euu, so the
    /// stored message describes this step while euu runs.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static unsafe void evd(b.LanguageSupport* s)
    {
        evt((xl*)s, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        euu();
    }

    /// <summary>
    /// Sets the registration failure text, then registers evm as an unload handler through eul.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void evh(b.LanguageSupport* s)
    {
        evt((xl*)s, "The C++ module failed to load during registration for the unload events.\n");
        eul(new System.EventHandler(evm));
    }

    /// <summary>
    /// Runs _app_exit_callback. evm and evn call it on every path through their main branch.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static void evj()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Exit callback: runs _exit_callback and clears cvx. If cwd is set, it calls _cexit, marks
    /// native startup as uninitialized and clears cwd. It then clears cvz and returns 0; cookie is
    /// not read.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static unsafe int evk(void* cookie)
    {
        _exit_callback();
        cvx = false;
        // cwd guards _cexit, so a second evk does not repeat it.
        if (cwd) 
        {
            _cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            cwd = false;
        }

        cvz = false;
        return 0;
    }

    /// <summary>
    /// Unload handler. It does its work only when cvp is non-zero and the cvf latch is still open.
    /// It decrements cwa and always runs evj, while evl runs only when this decrement took cwa to
    /// zero. Example: cwa 2 becomes 1, evj runs and evl is skipped.
    /// </summary>
    [System.Runtime.ConstrainedExecution.PrePrepareMethod]
    [System.Security.SecurityCritical]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    internal static void evm(object source, System.EventArgs arguments)
    {
        bool t;
        // Exchange returns the old value, so only the first caller that sees 0 proceeds; every
        // later call finds 1.
        if (cvp != 0 && System.Threading.Interlocked.Exchange(ref cvf, 1) == 0) 
        {
            // The zero test is taken from the decrement's own result, so two threads cannot both
            // see zero.
            t = System.Threading.Interlocked.Decrement(ref cwa) == 0;
            evj();
            if ((byte)(t ? 1 : 0) != 0) 
            {
                evl();
            }
        }
    }

    /// <summary>
    /// Cleanup after a failed load. It performs the same decrement, evj and conditional evl as evm,
    /// but without the cvp and cvf checks. Any exception during cleanup is turned by euj into a
    /// nested-exception error that still carries innerException.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Security.SecurityCritical]
    internal static unsafe void evn(b.LanguageSupport* _this, System.Exception innerException)
    {
        bool t;
        try 
        {
            // cwa was raised by evq before the failure, and this decrement undoes it.
            t = (byte)(System.Threading.Interlocked.Decrement(ref cwa) == 0 ? 1 : 0) != 0;
            evj();
            if (t) 
            {
                evl();
            }
        }
        catch (System.Exception nestedException)
        {
            // The cleanup failure is reported alongside the original one rather than replacing it.
            euj(innerException, nestedException);
        }
        catch
        {
            euj(innerException, null);
        }
    }

    /// <summary>
    /// Sets up the LanguageSupport message slot by allocating its string handle with evr.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static unsafe b.LanguageSupport* evo(b.LanguageSupport* e)
    {
        evr((xl*)e);
        return e;
    }

    /// <summary>
    /// Frees the message handle through evs; after this, evt and evu must not be used on s.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static unsafe void evp(b.LanguageSupport* s)
    {
        evs((xl*)s);
    }

    /// <summary>
    /// Runs the load sequence. A generic failure message is stored first, cwa is incremented, and
    /// then evi runs. On any exception, the increment is undone through evn if it happened, and euk
    /// throws ModuleLoadException with the stored message and the cause.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
    [System.Security.SecurityCritical]
    internal static unsafe void evq(b.LanguageSupport* s)
    {
        bool t;
        t = false;
        // Prepares the constrained region so that the finally below cannot be interrupted by a
        // runtime-injected failure before it runs.
        System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
        try 
        {
            evt((xl*)s, "The C++ module failed to load.\n");
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            // The increment and t = true sit inside a finally, so they either both happen or
            // neither does. t then tells the catch exactly whether cwa must be undone.
            try { }
            finally
            {
                System.Threading.Interlocked.Increment(ref cwa);
                t = true;
            }

            // evi does the remaining initialization. Any step inside it that replaces the message
            // changes the text a later failure reports.
            evi(s);
        }
        catch (System.Exception failure)
        {
            // evn runs only when the increment actually happened, keeping cwa balanced.
            if (t) 
            {
                evn(s, failure);
            }

            // evu reads whichever message was stored last, so the reported text names the step
            // that was running.
            euk(evu((xl*)s), failure);
        }
        catch
        {
            if (t) 
            {
                evn(s, null);
            }

            euk(evu((xl*)s), null);
        }
    }

    /// <summary>
    /// Allocates an empty GCHandle for the message string and stores it in the first word.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal static unsafe xl* evr(xl* e)
    {
        System.IntPtr handle;
        handle = (nint)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(int*)e = handle.ToPointer();
        return e;
    }

    /// <summary>
    /// Frees the message handle and zeroes the word.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void evs(xl* e)
    {
        System.IntPtr target;
        target = new System.IntPtr(*(int*)e);
        System.Runtime.InteropServices.GCHandle handle;
        handle = (System.Runtime.InteropServices.GCHandle)target;
        handle.Free();
        *(int*)e = 0;
    }

    /// <summary>
    /// Points the message handle at value and returns e. Later evu calls return this string.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe xl* evt(xl* e, string value)
    {
        System.IntPtr target;
        target = new System.IntPtr(*(int*)e);
        System.Runtime.InteropServices.GCHandle handle;
        handle = (System.Runtime.InteropServices.GCHandle)target;
        handle.Target = value;
        return e;
    }

    /// <summary>
    /// Returns the handle's target as a string; it is null if nothing was stored.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe string evu(xl* e)
    {
        System.IntPtr target;
        target = new System.IntPtr(*(int*)e);
        System.Runtime.InteropServices.GCHandle handle;
        handle = (System.Runtime.InteropServices.GCHandle)target;
        return (string)handle.Target;
    }

    /// <summary>
    /// Returns the lock-object handle boxed as a ValueType, or null when cwk is null. The box holds
    /// a copy of the handle value, not the object.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe System.ValueType evw()
    {
        if (cwk != null) 
        {
            System.IntPtr target;
            target = new System.IntPtr(cwk);
            System.Runtime.InteropServices.GCHandle handle;
            handle = System.Runtime.InteropServices.GCHandle.FromIntPtr(target);
            // Boxing copies the GCHandle struct; the handle itself is not duplicated or freed.
            return (System.ValueType)handle;
        }

        return null;
    }

    /// <summary>
    /// Clears cwk, then hands value to evy.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe void evx(object value)
    {
        cwk = null;
        evy(value);
    }

    /// <summary>
    /// Reports whether evz currently returns a lock object.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    [System.Diagnostics.DebuggerStepThrough]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool ewb()
    {
        int t;
        if (evz() == null) 
        {
            t = 0;
        }
        else
        {
            t = 1;
        }

        return (byte)t != 0;
    }

    /// <summary>
    /// Creates the lock object on first use and resets cwl to 0 at that point, then counts one more
    /// user. Each ewc needs a matching ewd. Example: two ewc calls leave cwl at 2, and the second
    /// ewd brings it to 0 and calls ewa.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static void ewc()
    {
        // The object is created only when ewb finds none, so later calls only increase the count.
        if (!ewb()) 
        {
            evx(new object());
            cwl = 0;
        }

        cwl = cwl + 1;
    }

    /// <summary>
    /// Drops one user; the last one triggers ewa.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static void ewd()
    {
        cwl = cwl - 1;
        if (cwl == 0) 
        {
            ewa();
        }
    }

    /// <summary>
    /// Locks the shared object; ewf must follow on the same thread.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static void ewe()
    {
        System.Threading.Monitor.Enter(evz());
    }

    /// <summary>
    /// Releases the monitor taken by ewe; the thread must own it.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static void ewf()
    {
        System.Threading.Monitor.Exit(evz());
    }

    /// <summary>
    /// Locks only if the lock object exists and returns whether it did, so the caller knows whether
    /// ewh is needed.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool ewg()
    {
        bool t;
        t = false;
        if (ewb()) 
        {
            ewe();
            t = true;
        }

        return t;
    }

    /// <summary>
    /// Releases only if the lock object exists. Its result tells whether a release was attempted.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool ewh()
    {
        bool t;
        t = false;
        if (ewb()) 
        {
            ewf();
            t = true;
        }

        return t;
    }

    /// <summary>
    /// Ensures the lock object exists through ewc and returns whether it is now present.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool ewi()
    {
        ewc();
        return ewb();
    }

    /// <summary>
    /// Counterpart of ewi; drops the user count through ewd.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static void ewj()
    {
        ewd();
    }

    /// <summary>
    /// Appends func to an exit list held in three caller-owned cells: the capacity in entries and
    /// the encoded begin and end pointers. Entries are 4 bytes each. It returns 0 when func was
    /// stored, and -1 when func is null, when no lock object exists, or when memory runs out.
    /// </summary>
    [System.Security.SecurityCritical]
    internal static unsafe int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
    {
        bool locked = true;
        delegate*<void>* end, begin;
        delegate*<void> added = null;
        // A null func is rejected before any lock or memory work.
        if (func == null) 
        {
            return -1;
        }

        // ewg returns true only after entering the monitor, so the whole update runs under the
        // lock.
        if (ewg() == locked) 
        {
            try 
            {
                try 
                {
                    // The cells hold encoded pointers, so both must be decoded before the distance
                    // between them means anything.
                    begin = (delegate*<void>*)DecodePointer(*__ponexitbegin_e);
                    end = (delegate*<void>*)DecodePointer(*__ponexitend_e);
                    // usedBytes is the current list length in bytes; each entry takes 4.
                    int usedBytes = (int)((nint)end - (nint)begin);
                    // The list grows when the used entries reach the capacity. Example: capacity
                    // 32 with 128 bytes used (32 entries) gives 31 < 32, so it grows.
                    if ((uint)(*(int*)__pexit_list_size - 1) < (uint)(usedBytes >>> 2)) 
                    {
                        try 
                        {
                            // The block grows by its current size, capped at 2048 bytes per step:
                            // 128 bytes become 256, 2048 become 4096, and 4096 become 6144.
                            uint oldBytes = (uint)(*(int*)__pexit_list_size * 4);
                            uint growth;
                            if (oldBytes < 2048u) 
                            {
                                growth = oldBytes;
                            }
                            else
                            {
                                growth = 2048u;
                            }

                            System.IntPtr newSize = new System.IntPtr((int)(oldBytes + growth));
                            System.IntPtr oldBlock = new System.IntPtr((void*)begin);
                            // ReAllocHGlobal may move the block, so begin and end are rebuilt from
                            // its new address.
                            System.IntPtr block = System.Runtime.InteropServices.Marshal.ReAllocHGlobal(oldBlock, newSize);
                            // The end is the new block plus the bytes already in use.
                            end = (delegate*<void>*)((nint)block.ToPointer() + usedBytes);
                            begin = (delegate*<void>*)block.ToPointer();
                            // The capacity in entries grows by the same step as the bytes: 32
                            // becomes 64, 512 becomes 1024, 1024 becomes 1536.
                            uint count = (uint)(*(int*)__pexit_list_size);
                            uint extra;
                            if (512u < count) 
                            {
                                extra = 512u;
                            }
                            else
                            {
                                extra = count;
                            }

                            *(int*)__pexit_list_size = (int)(count + extra);
                        }
                        catch (System.OutOfMemoryException)
                        {
                            // On OutOfMemory, it retries with a minimal step of 8 more bytes, two
                            // entries. If that also fails, the outer catch absorbs it and -1 is
                            // returned with the cells unchanged.
                            System.IntPtr newSize = new System.IntPtr(*(int*)__pexit_list_size * 4 + 8);
                            System.IntPtr oldBlock = new System.IntPtr((void*)begin);
                            System.IntPtr block = System.Runtime.InteropServices.Marshal.ReAllocHGlobal(oldBlock, newSize);
                            // The new end is the new block plus the old distance from begin to
                            // end.
                            end = (delegate*<void>*)((nint)block.ToPointer() - (nint)begin + (nint)end);
                            begin = (delegate*<void>*)block.ToPointer();
                            *(int*)__pexit_list_size = *(int*)__pexit_list_size + 2;
                        }
                    }

                    *end = func;
                    // func is written at the old end, and the end advances by one 4-byte entry.
                    // Both bounds are re-encoded before being stored. added is set only here, so a
                    // non-null value proves the store finished.
                    end = (delegate*<void>*)((nint)end + 4);
                    added = func;
                    *__ponexitbegin_e = (delegate*<void>*)EncodePointer((void*)begin);
                    *__ponexitend_e = (delegate*<void>*)EncodePointer((void*)end);
                }
                catch (System.OutOfMemoryException)
                {
                }
            }
            finally
            {
                // The lock is released in finally, so an exception cannot leave the monitor held.
                ewh();
            }

            // The result depends on whether the store finished, not merely on whether the lock was
            // taken.
            if (added != null) 
            {
                return 0;
            }
        }

        return -1;
    }

    /// <summary>
    /// Sets up the process exit list in cwi, cwj and cwh: a 128-byte block holds 32 entries of 4
    /// bytes. Begin and end are both set to the encoded start, meaning the list is empty. It
    /// returns 1 only when ewi reports a lock object; otherwise it returns 0 and allocates nothing.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe int _initatexit_m()
    {
        bool t = true;
        int s;
        System.IntPtr handle;
        s = 0;
        if (ewi() == t) 
        {
            // 128 bytes match the capacity of 32 that _atexit_helper later compares against.
            handle = System.Runtime.InteropServices.Marshal.AllocHGlobal(128);
            cwi = (delegate*<void>*)EncodePointer(handle.ToPointer());
            cwj = cwi;
            cwh = 32u;
            s = 1;
        }

        return s;
    }

    /// <summary>
    /// Same setup for the app-domain statics, except that it returns 1 even when ewi reports no
    /// lock object and nothing is allocated.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain()
    {
        bool t = true;
        System.IntPtr handle;
        if (ewi() == t) 
        {
            handle = System.Runtime.InteropServices.Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(handle.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
        }

        // The return value does not show whether the list was created.
        return 1;
    }

    /// <summary>
    /// Returns the handle of the module that defines b.ThisModule.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    internal static System.ModuleHandle ewk()
    {
        System.ModuleHandle moduleHandle;
        moduleHandle = typeof(b.ThisModule).Module.ModuleHandle;
        return moduleHandle;
    }

    /// <summary>
    /// Treats the value as a method metadata token of that module and returns the method's native
    /// entry point. A token that is not valid in this module makes ResolveMethodHandle throw.
    /// </summary>
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe delegate*<void*> ewl(delegate*<void*> methodToken)
    {
        System.IntPtr result;
        System.RuntimeMethodHandle handle;
        System.ModuleHandle moduleHandle;
        moduleHandle = ewk();
        // The token is resolved against this module only, so a token from another module resolves
        // the wrong way or not at all.
        handle = moduleHandle.ResolveMethodHandle((int)methodToken);
        result = handle.GetFunctionPointer();
        return (delegate*<void*>)result.ToPointer();
    }
}
