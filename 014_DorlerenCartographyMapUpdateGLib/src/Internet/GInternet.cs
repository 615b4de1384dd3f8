/*
 * Tells whether a network connection is available and, once monitoring starts, raises
 * IsConnectedChanged when that state flips. StartMonitoringConnection stores the current state and
 * subscribes to system network-change notifications. Each notification runs CheckConnection, which
 * compares a fresh reading with the stored one under the shared lock and raises the event only on
 * a real change. DetectDefaultProxy separately sets the proxy used by web requests in the process.
 */
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace Dorleren.Cartography.MapUpdate.GLib.Internet
{
    public static class GInternet
    {
        private static readonly object s_lock = new object();
        private static bool s_isMonitoring;
        private static bool s_lastIsConnected;

        /// <summary>
        /// Raised with the new state when the network connection comes or goes, once
        /// StartMonitoringConnection has been called.
        /// </summary>
        public static event Action<bool> IsConnectedChanged;

        /// <summary>
        /// True when a network interface other than loopback or tunnel is up.
        /// </summary>
        public static bool IsConnected
        {
            get
            {
                try
                {
                    return NetworkInterface.GetIsNetworkAvailable();
                }
                catch (Exception e)
                {
                    GLog.Debug(e);
                    // A failed query counts as disconnected.
                    return false;
                }
            }
        }

        public static void StartMonitoringConnection()
        {
            lock (s_lock)
            {
                // Repeated calls return here, so the handlers are subscribed once.
                if (s_isMonitoring)
                {
                    return;
                }

                s_isMonitoring = true;
                // Taken before subscribing, so the first notification compares against the state
                // at start.
                s_lastIsConnected = IsConnected;
                try
                {
                    NetworkChange.NetworkAvailabilityChanged += (s, e) => CheckConnection();
                    NetworkChange.NetworkAddressChanged += (s, e) => CheckConnection();
                }
                catch (Exception e)
                {
                    GLog.Warning("Network changes can't be watched.");
                    GLog.Warning(e);
                }
            }
        }

        private static void CheckConnection()
        {
            bool isConnected;
            lock (s_lock)
            {
                isConnected = IsConnected;
                // Address changes that leave availability unchanged return here without raising
                // the event.
                if (isConnected == s_lastIsConnected)
                {
                    return;
                }

                s_lastIsConnected = isConnected;
            }

            // The event is raised after the lock is released, so a slow subscriber doesn't block
            // other notification threads.
            GLog.Info("Internet connection changed: IsConnected={0}", isConnected);
            var handler = IsConnectedChanged;
            if (handler != null)
            {
                handler(isConnected);
            }
        }

        /// <summary>
        /// Makes web requests of the process go through the system's proxy, with the user's
        /// default credentials.
        /// </summary>
        public static void DetectDefaultProxy()
        {
            var proxy = WebRequest.GetSystemWebProxy();
            proxy.Credentials = CredentialCache.DefaultCredentials;
            WebRequest.DefaultWebProxy = proxy;
        }
    }
}
