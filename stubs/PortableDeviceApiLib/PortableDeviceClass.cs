// Stands in for PortableDeviceApiLib.PortableDeviceClass and the content interfaces of the Windows
// Portable Devices COM interop. No portable device is attached here: Open fails as "device not connected".
using System.Runtime.InteropServices;

namespace PortableDeviceApiLib
{
    public class PortableDeviceClass
    {
        /// <summary>
        /// HRESULT_FROM_WIN32(ERROR_DEVICE_NOT_CONNECTED).
        /// </summary>
        private const int E_DEVICE_NOT_CONNECTED = unchecked((int)0x8007048F);

        /// <summary>
        /// Always throws a COMException with E_DEVICE_NOT_CONNECTED and ignores its arguments,
        /// unlike the real Open, which connects to the device with the given PnP ID.
        /// </summary>
        public void Open(string pszPnPDeviceID, IPortableDeviceValues pClientInfo)
        {
            throw new COMException("The portable device is not connected: " + pszPnPDeviceID, E_DEVICE_NOT_CONNECTED);
        }

        public void Content(out IPortableDeviceContent ppContent)
        {
            throw new COMException("The portable device is not open.", E_DEVICE_NOT_CONNECTED);
        }

        public void Close()
        {
        }
    }

    public interface IPortableDeviceContent
    {
        void EnumObjects(uint dwFlags, string pszParentObjectID, IPortableDeviceValues pFilter, out IEnumPortableDeviceObjectIDs ppenum);
        void Properties(out IPortableDeviceProperties ppProperties);
        void Transfer(out IPortableDeviceResources ppResources);
    }

    public interface IEnumPortableDeviceObjectIDs
    {
        void Next(uint cObjects, out string pObjIDs, ref uint pcFetched);
    }

    public interface IPortableDeviceProperties
    {
        void GetValues(string pszObjectID, IPortableDeviceKeyCollection pKeys, out IPortableDeviceValues ppValues);
    }

    public interface IPortableDeviceKeyCollection
    {
    }

    public interface IPortableDeviceValues
    {
        void GetStringValue(ref _tagpropertykey key, out string pValue);
    }

    public interface IPortableDeviceResources
    {
        void GetStream(string pszObjectID, ref _tagpropertykey key, uint dwMode, ref uint pdwOptimalBufferSize, out IStream ppStream);
    }

    public interface IStream
    {
    }
}
