/*
 * Wraps a native USB library behind static helpers for device classes. A Packet is marshalled to a
 * 12-byte header plus data and sent trimmed to header plus DataSize. Reply packets are polled from
 * the library's queue and unmarshalled back into Packets. After power-up the native calls take no
 * device handle, so callers hold the static Lock around each power-up, exchange and power-down
 * sequence.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;

namespace Dorleren.Cartography.MapUpdate.Device.PortableDeviceLib
{
    public abstract class UsbDeviceBase
    {

#region Data Members
        /// <summary>
        /// Full marshalled packet size: the 12-byte header leaves 4084 bytes for Data.
        /// </summary>
        protected const Int32 IopUSBMaxBufSize = 4096;

        protected static readonly Object Lock = new Object();
#endregion
#region Structures
        /// <summary>
        /// Header fields occupy 1 + 1 + 2 + 2 + 2 + 4 = 12 bytes in sequential layout. That is the
        /// 12 SendPacket adds to DataSize.
        /// </summary>
        protected struct Packet
        {
            public Byte PacketType;                    // IN | OUT | COMMAND
            public Byte Reserved1;                     // Reserved, set to 0
            public Int16 Reserved2;                    // Reserved, set to 0
            public Int16 PacketId;                     // Packet meaning/identifier
            public Int16 Reserved3;                    // Reserved, set to 0
            public UInt32 DataSize;                    // Byte size of data in bytes
            /// <summary>
            /// ByValArray inlines Data into the struct, so Marshal.SizeOf(Packet) is 4096. Data
            /// must be exactly 4084 bytes for StructureToPtr to succeed.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = (IopUSBMaxBufSize - 12))]
            public Byte[] Data;                        // Packet data

            public Packet(Byte pt, Byte r1, Int16 r2, Int16 id, Int16 r3, UInt32 size)
            {
                PacketType = pt;
                Reserved1 = r1;
                Reserved2 = r2;
                Reserved3 = r3;
                PacketId = id;
                DataSize = size;
                // The full buffer is always allocated. Only the first DataSize bytes are sent.
                Data = new Byte[IopUSBMaxBufSize - 12];
            }
        }

        #endregion

#region USB 

        [DllImport(@"usb_lib.dll", EntryPoint = "USB_pwrp", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        protected static extern Byte USB_pwrp([MarshalAs(UnmanagedType.LPStr)] String devicePath);

        [DllImport(@"usb_lib.dll", EntryPoint = "USB_pwdn", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void USB_pwdn();

        [DllImport(@"usb_lib.dll", EntryPoint = "USB_send_data", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        protected static extern Byte USB_send_data(IntPtr packet, UInt64 size);

        [DllImport(@"usb_lib.dll", EntryPoint = "USB_get_info", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void USB_get_info(ref Byte isPacketInQueue, ref UInt32 nextPacketSize);

        [DllImport(@"usb_lib.dll", EntryPoint = "USB_get_data", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        protected static extern unsafe void USB_get_data(byte* packet);

        [DllImport(@"usb_lib.dll", EntryPoint = "USB_get_max_sz", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        protected static extern UInt32 USB_get_max_sz();
#endregion 

#region Helpers
        protected static Byte[] RawSerialize(Object obj)
        {
            Int32 rawsize = Marshal.SizeOf(obj);
            Byte[] rawdata = new Byte[rawsize];
            // Pins the target array so StructureToPtr can write the struct's bytes straight into
            // it. The handle is freed once the copy is done.
            GCHandle handle = GCHandle.Alloc(rawdata, GCHandleType.Pinned);
            IntPtr buffer = handle.AddrOfPinnedObject();
            Marshal.StructureToPtr(obj, buffer, false);
            handle.Free();
            return rawdata;
        }

        protected static void SendPacket(Packet aPacket)
        {
            var rawsPacket = RawSerialize(aPacket);

            GCHandle pinnedPacket = GCHandle.Alloc(rawsPacket, GCHandleType.Pinned);
            IntPtr pPacket = pinnedPacket.AddrOfPinnedObject();

            // Sends only the header plus DataSize bytes of the 4096-byte image. A packet with
            // DataSize 2 therefore goes out as 14 bytes.
            USB_send_data(pPacket, (UInt32)(12 + aPacket.DataSize));

            pinnedPacket.Free();
        }

        protected static Packet DeserializePacket(Byte[] data)
        {
            Int32 rawsize = Marshal.SizeOf(typeof(Packet));
            // A buffer shorter than a full packet yields a default Packet with PacketId 0 and null
            // Data.
            if (rawsize > data.Length)
                return default(Packet);

            GCHandle pinnedPacket = GCHandle.Alloc(data, GCHandleType.Pinned);
            Packet retPacket = (Packet)Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(), typeof(Packet));
            pinnedPacket.Free();

            return retPacket;
        }

        /// <summary>
        /// Sends the packet, waits one second, then drains replies while the library reports one
        /// queued. Each reply is read into its own 4096-byte buffer and unmarshalled. An empty list
        /// means nothing was queued after the pause.
        /// </summary>
        protected static IEnumerable<Packet> TransmitPacketUsb(Packet packetToSend)
        {
            List<Packet> packetList = new List<Packet>();
            
            SendPacket(packetToSend);

            Thread.Sleep(1000);

            Byte isInQueue = 0;
            UInt32 nextSize = 0;

            USB_get_info(ref isInQueue, ref nextSize);

            while (Convert.ToBoolean(isInQueue))
            {
                var rawsPacket = new Byte[IopUSBMaxBufSize];

                unsafe
                {
                    // fixed pins the buffer for the native call, which writes the reply into it.
                    fixed (byte* pData = rawsPacket)
                    {
                        USB_get_data(pData);
                    }
                }

                packetList.Add(DeserializePacket(rawsPacket));
                
                USB_get_info(ref isInQueue, ref nextSize);
            }

            return packetList;
        }

        /// <summary>
        /// Returns null when data is shorter than the marshalled size of type; otherwise returns a
        /// boxed copy of the structure read from the start of data.
        /// </summary>
        protected static object RawDeserialize(Byte[] data, Type type)
        {
            Int32 rawsize = Marshal.SizeOf(type);
            if (rawsize > data.Length)
                return null;

            GCHandle pinnedPacket = GCHandle.Alloc(data, GCHandleType.Pinned);
            Object retObject = Marshal.PtrToStructure(pinnedPacket.AddrOfPinnedObject(), type);
            pinnedPacket.Free();

            return retObject;
        }

        protected static uint UsbGetMaxPacketSize()
        {
            return USB_get_max_sz();
        }

        protected static void UsbPowerDown()
        {
            USB_pwdn();
        }

        protected static void UsbPowerUp(String path)
        {
            USB_pwrp(path);
        }

        
#endregion

    }
}
