// Stands in for PortableDeviceTypesLib.PortableDeviceValuesClass, the WPD value collection (COM interop of
// PortableDeviceTypes), which callers create as the client information passed to PortableDeviceClass.Open.
// It stays empty: no value is ever set on it.
using System.Runtime.InteropServices;
using PortableDeviceApiLib;

namespace PortableDeviceTypesLib
{
    public class PortableDeviceValuesClass : IPortableDeviceValues
    {
        /// <summary>
        /// HRESULT_FROM_WIN32(ERROR_NOT_FOUND).
        /// </summary>
        private const int E_NOT_FOUND = unchecked((int)0x80070490);

        public void GetStringValue(ref _tagpropertykey key, out string pValue)
        {
            throw new COMException("Element not found.", E_NOT_FOUND);
        }
    }
}
