// Stands in for PortableDeviceApiLib._tagpropertykey (PROPERTYKEY) of the Windows Portable Devices COM interop.
using System;

namespace PortableDeviceApiLib
{
    public struct _tagpropertykey
    {
        public Guid fmtid;
        public uint pid;
    }
}
