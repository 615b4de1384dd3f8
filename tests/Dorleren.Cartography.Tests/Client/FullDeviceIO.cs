using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Dorleren.Cartography.MapUpdate.Device.IO;

namespace Dorleren.Cartography.Tests.Client
{
    /// <summary>
    /// The device I/O the program uses, but with the device's internal storage full: off Windows a
    /// device is a folder, whose free space is that of the whole disk. Every other call goes to
    /// the real one.
    /// </summary>
    internal sealed class FullDeviceIO : RealProxy
    {
        private readonly IDeviceIO m_deviceIO;

        private FullDeviceIO(IDeviceIO deviceIO)
            : base(typeof(IDeviceIO))
        {
            m_deviceIO = deviceIO;
        }

        public static IDeviceIO Of(IDeviceIO deviceIO)
        {
            return (IDeviceIO)new FullDeviceIO(deviceIO).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage message)
        {
            var call = (IMethodCallMessage)message;
            if (call.MethodName == nameof(IDeviceIO.FreeInternalSpace))
                return new ReturnMessage(0L, null, 0, call.LogicalCallContext, call);
            try
            {
                object result = call.MethodBase.Invoke(m_deviceIO, call.Args);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException e)
            {
                return new ReturnMessage(e.InnerException, call);
            }
        }
    }
}
