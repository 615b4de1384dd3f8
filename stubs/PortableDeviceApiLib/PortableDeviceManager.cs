// Stands in for PortableDeviceApiLib.PortableDeviceManager of the Windows Portable Devices (WPD) COM
// interop. There is no WPD here, so the manager lists no portable devices.
namespace PortableDeviceApiLib
{
    public class PortableDeviceManager
    {
        public void RefreshDeviceList()
        {
        }

        /// <summary>
        /// Sets the count to the number of attached devices (none) and fills at most that many ids.
        /// </summary>
        public void GetDevices(string[] pPnPDeviceIDs, ref uint pcPnPDeviceIDs)
        {
            pcPnPDeviceIDs = 0;
        }
    }
}
