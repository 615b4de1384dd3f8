/*
 * Bit flags choosing which security parts to copy; All = 0xf combines all four.
 */
using System;
using System.Net.Cache;

namespace Microsoft.Net.BITS {
	[Flags]
	public enum BackgroundCopyACLFlags {
		None = 0x0,
        Owner = 0x1,
        Group = 0x2,
        Dacl = 0x4,
        Sacl = 0x8,
        All = 0xf
	};
}
