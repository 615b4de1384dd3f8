/*
 * Hidden Windows Forms window that listens for WM_DEVICECHANGE messages and asks the device
 * manager to rescan twice, five seconds apart. Start runs a message loop for a new instance of the
 * form on its own thread.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Dorleren.Cartography.MapUpdate.Device.Detection;
using Dorleren.Cartography.MapUpdate.GLib.Logging;

namespace Dorleren.Cartography.MapUpdate.CoreService.Device
{
    class DeviceNotifier_Debug : Form
    {
        public const Int32 WM_DEVICECHANGE = 0x219;

        public void Start()
        {
            using (GLogScope scope = new GLogScope())
            {
                scope.Log("Starting device debug notifier.");
                Thread t = new Thread(RunForm);
                // Windows Forms message loops need a single-threaded apartment, and a background
                // thread does not keep the process alive.
                t.SetApartmentState(ApartmentState.STA);
                t.IsBackground = true;
                t.Start();
            }
        }

        public void Stop()
        {
            using (GLogScope scope = new GLogScope())
            {
                scope.Log("Stopping device debug notifier.");
                Close();
            }
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_DEVICECHANGE)
            {
                DeviceManager.Instance.NotifyDevicesChanged();
                // This sleep blocks the form's message loop, so later messages wait until the
                // second notification is sent.
                Thread.Sleep(5000);
                DeviceManager.Instance.NotifyDevicesChanged();
            }

            base.WndProc(ref m);
        }

        #region Shown Thing

        /// <summary>
        /// The handle is created once so the window can receive messages, but the window is never
        /// made visible.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            if (! m_handleCreated)
            {
                CreateHandle();
                m_handleCreated = true;
            }

            base.SetVisibleCore(false);
        }

        private bool m_handleCreated;
        #endregion

        private void RunForm()
        {
            Application.Run(new DeviceNotifier_Debug());
        }
    }
}
