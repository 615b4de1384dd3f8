/*
 * An IOException that also carries the ANT-FS host channel response code behind the failure, so
 * callers can inspect Code alongside the message.
 */
using System.IO;
using ANT_Managed_Library.ANTFS;
using Dorleren.Cartography.MapUpdate.Device.IO;

namespace Dorleren.Cartography.MapUpdate.Device.IO.DotNet.Ant
{
    public class AntResponseException : IOException
    {
        private readonly ANTFS_HostChannel.Response m_code;

        public ANTFS_HostChannel.Response Code { get { return m_code; } }

        public AntResponseException(string message, ANTFS_HostChannel.Response code) : base(message)
        {
            m_code = code;
        }
    }
}
