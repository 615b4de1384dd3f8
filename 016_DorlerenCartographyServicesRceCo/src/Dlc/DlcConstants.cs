/*
 * Holds one string constant shared across this content namespace.
 */
namespace Dorleren.Cartography.Services.Rce.Core.Dto.Dlc
{
    public static class DlcConstants
    {
        /// <summary>
        /// Being const, this value is compiled into each referencing assembly.
        /// </summary>
        public const string DlcServiceNamespace = "http://content.example";
    }
}
