/*
 * Hosts the service's lifetime under the Windows service control manager. `OnStart` starts the WCF
 * service and then registers a native control handler, so device events are forwarded to the
 * notifier given to the constructor. The handler turns stop and shutdown controls into `Stop`,
 * which runs `OnStop` to stop both the WCF service and the notifier. Without the native API,
 * startup continues with device notifications off.
 */
using System;
using System.ServiceProcess;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using System.Runtime.InteropServices;

namespace Dorleren.Cartography.MapUpdate.CoreService
{
    public class ServiceMain : ServiceBase
    {
        #region Section: Service events

        /// <summary>
        /// Win32 control codes compared in `HandleServiceEvent`; any other code is ignored.
        /// </summary>
        const int SERVICE_CONTROL_STOP = 0x00000001;
        const int SERVICE_CONTROL_SHUTDOWN = 0x00000005;
        const int SERVICE_CONTROL_DEVICEEVENT = 0x0000000B;

        /// <summary>
        /// Matches the native extended handler signature: control code, event type, event data and
        /// context.
        /// </summary>
        private delegate int ServiceEventHandler(int control, int eventType, IntPtr eventData, IntPtr context);

        // This value is kept in a field because RegisterServiceCtrlHandlerEx stores a raw pointer,
        // so the delegate needs to stick around in the GC.
        private ServiceEventHandler m_callback;

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern IntPtr RegisterServiceCtrlHandlerEx(
            string lpServiceName,
            ServiceEventHandler cbex,
            IntPtr context);
        #endregion

        private readonly DeviceNotifier_Release m_notifier;

        /// <exclude from="doc"/>
        public ServiceMain(DeviceNotifier_Release notifier)
        {
            using (new GLogScope())
            {
                // Rejects a null notifier before it is stored, because start, stop and device
                // events all call it.
                GAssert.ArgumentIsNotNull(() => notifier, "notifier");

                m_notifier = notifier;

                CanPauseAndContinue = false;
                // Also the name passed to `RegisterServiceCtrlHandlerEx`.
                ServiceName = CoreConstants.WindowsServiceName;
            }
        }

        protected override void OnStart(string[] args)
        {
            using (new GLogScope())
            {
                // The WCF service starts before registration, so it stays up even when
                // registration is skipped.
                CoreWcfService.Instance.Start();

                RegisterServiceEvents();
            }
        }

        protected override void OnStop()
        {
            using (new GLogScope())
            {
                CoreWcfService.Instance.Stop();
                
                // The notifier is stopped after the WCF service.
                m_notifier.Stop();
            }
        }

        protected override void OnShutdown()
        {
            using (new GLogScope())
            { }
        }

        private void RegisterServiceEvents()
        {
            using (var scope = new GLogScope(GLogLevel.Error))
            {
                m_callback = HandleServiceEvent;
                try
                {
                    RegisterServiceCtrlHandlerEx(ServiceName, m_callback, IntPtr.Zero);
                }
                catch (Exception exception)
                {
                    // Only a missing library or entry point is tolerated; any other exception
                    // propagates out of `OnStart`.
                    if (!(exception is DllNotFoundException || exception is EntryPointNotFoundException))
                        throw;
                    // Not on Windows (mono-service): no service control handler, so no device notifications.
                    GLog.Warning("Cannot register for service events; device notifications are off.");
                    GLog.Warning(exception);
                    return;
                }

                // The notifier is started only with a nonzero service handle; otherwise the
                // failure is logged at error level and the notifier never starts.
                if (ServiceHandle == IntPtr.Zero)
                    scope.Log("Failed to register for service events.");
                else
                    m_notifier.Start(ServiceHandle);
            }
        }

        /// <summary>
        /// Returns 0 for every control code. Stop and shutdown go through `Stop`, which leads to
        /// `OnStop`.
        /// </summary>
        private int HandleServiceEvent(int control, int eventType, IntPtr eventData, IntPtr context)
        {
            using (var scope = new GLogScope())
            {
                if (control == SERVICE_CONTROL_STOP || control == SERVICE_CONTROL_SHUTDOWN)
                {
                    scope.Log("Received stop or shutdown message");
                    Stop();
                }
                else if (control == SERVICE_CONTROL_DEVICEEVENT)
                {
                    try
                    {
                        // Exceptions are caught and logged here so they do not escape from the
                        // native callback.
                        m_notifier.NotifyDeviceEvent(eventType, eventData);
                    }
                    catch (Exception exception)
                    {
                        GLog.Warning("NotifyDeviceEvent failed.");
                        GLog.Warning(exception);
                    }
                }
                return 0;
            }
        }
    }
}
