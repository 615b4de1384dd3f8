/*
 * Native structs and flags for BITS credentials, file progress, notifications and byte ranges,
 * laid out to match the Windows definitions.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Net.BITS.Interop
{
    /// <summary>
    /// Two string pointers at offsets 0 and 4, eight bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 8, Pack = 4)]
    internal struct BG_BASIC_CREDENTIALS
    {
        [FieldOffset(0)][MarshalAs(UnmanagedType.LPWStr)]  public string          UserName;
        [FieldOffset(4)][MarshalAs(UnmanagedType.LPWStr)]  public string          Password;
    }
 
    [StructLayout(LayoutKind.Explicit, Size = 8, Pack = 4)]
    internal struct BG_AUTH_CREDENTIALS_UNION
    {
        [FieldOffset(0)]public BG_BASIC_CREDENTIALS   Basic;
    } 

    /// <summary>
    /// Target at 0, Scheme at 4, Credentials at 8: 4 + 4 + 8 = 16 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 16, Pack = 4)]
    internal struct BG_AUTH_CREDENTIALS
    {
        [FieldOffset(0)]  public BG_AUTH_TARGET            Target;
        [FieldOffset(4)]  public BG_AUTH_SCHEME            Scheme;
        [FieldOffset(8)]  public BG_AUTH_CREDENTIALS_UNION Credentials;
    } 

	[StructLayout( LayoutKind.Sequential, Pack = 8 )]
	internal struct BackgroundCopyFileProgress {
		public UInt64 BytesTotal;
		public UInt64 BytesTransferred;
		/// <summary>
		/// Nonzero means this file has finished transferring.
		/// </summary>
		public int Completed;
	}

	/// <summary>
	/// Combine with |; e.g. Transferred | Error = 0x3 asks for both callbacks.
	/// </summary>
	[Flags]
	internal enum BackgroundCopyJobNotifyFlags {
		None = 0x0,
		Transferred = 0x0001,
		Error = 0x0002,
		Disable = 0x0004,
		Modification = 0x0008
	};

    /// <summary>
    /// A byte span of a remote file: start offset and length.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct BG_FILE_RANGE
    {
        public            UInt64   InitialOffset;
        public            UInt64   Length;
    };
}
