/*
 * Carries one progress report from a region transfer: the bytes sent so far and the region's total
 * byte count, both fixed when the object is created.
 */
using System;

namespace Dorleren.Cartography.MapUpdate.Device.PortableDeviceLib
{
    public class TransferProgressEventArgs : EventArgs
    {
        private readonly long m_bytesSent;

        public long BytesSent 
        { 
            get { return m_bytesSent; } 
        }

        private readonly long m_total;

        public long Total 
        {
            get { return m_total; } 
        }

        public TransferProgressEventArgs(long bytesSent, long total)
        {
            m_bytesSent = bytesSent;
            m_total = total;
        }
    }
}
