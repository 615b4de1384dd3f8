/*
 * Interop enums whose numeric values go straight to BITS, so each value must equal the native
 * constant.
 */
using System.Runtime.InteropServices.ComTypes;

namespace Microsoft.Net.BITS.Interop {
	/// <summary>
	/// How a job finds its proxy: Preconfig uses system settings, Override an explicit proxy,
	/// Autodetect discovers one.
	/// </summary>
	internal enum BackgroundCopyJobProxyUsage
	{
		Preconfig	 = 0,
		NoProxy		 = 1,
		Override     = 2,
		Autodetect   = 3
	};

    internal enum BG_AUTH_SCHEME
    {
        BG_AUTH_SCHEME_BASIC = 0x1,         // Basic (clear-text) authentication
        BG_AUTH_SCHEME_DIGEST = 0x2,         // Digest authentication
        BG_AUTH_SCHEME_NTLM = 0x3,         // NTLM authentication
        BG_AUTH_SCHEME_NEGOTIATE = 0x4,     // Negotiate - selects Kerberos or NTLM
        BG_AUTH_SCHEME_PASSPORT = 0x5          // Passport
    } ;

    internal enum BG_AUTH_TARGET
    {
        BG_AUTH_TARGET_SERVER = 1,
        BG_AUTH_TARGET_PROXY = 2
    } ;
	
}
