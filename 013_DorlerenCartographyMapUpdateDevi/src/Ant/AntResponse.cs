using ANT_Managed_Library.ANTFS;

namespace Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant
{
    /// <summary>
    /// One response of the ANT-FS host channel, with the transfer and authentication data the
    /// channel held when the response arrived.
    /// </summary>
    internal class AntResponse
    {
        public ANTFS_HostChannel.Response Code { get; set; }

        public byte[] TransferData { get; set; }

        public byte[] AuthData { get; set; }
    }
}
