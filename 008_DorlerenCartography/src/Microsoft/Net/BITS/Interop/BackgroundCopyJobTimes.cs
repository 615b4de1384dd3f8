/*
 * Three timestamps of a BITS job as FILETIME values, which count 100-nanosecond intervals since
 * 1601 UTC.
 */
using System.Net.Cache;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Microsoft.Net.BITS.Interop {
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	internal struct BackgroundCopyJobTimes {
		public System.Runtime.InteropServices.ComTypes.FILETIME CreationTime;
		public System.Runtime.InteropServices.ComTypes.FILETIME ModificationTime;
		public System.Runtime.InteropServices.ComTypes.FILETIME TransferCompletionTime;		
	}
}
