namespace Dorleren.Cartography.MapUpdate.Device.PortableDeviceLib
{
    /// <summary>
    /// Receives the progress of a region transfer to a Dorleren mode USB device.
    /// </summary>
    public delegate void TransferProgressDelegate(TransferProgressEventArgs args);
}
