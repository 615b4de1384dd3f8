using Dorleren.Cartography.MapUpdate.Client.Core.Device;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Sync
{
    /// <summary>
    /// What the login widget hands back when it closes: whether the device was registered with the
    /// account, the device it was opened for, and the Wi-Fi OAuth data the registration returned
    /// (empty when it failed or was closed).
    /// </summary>
    public class SSOLoginResult
    {
        public SSOLoginResult(bool wasSuccessful, IClientDeviceInfo device, CoreWifiOAuthConsumerDto wifiOAuth)
        {
            WasSuccessful = wasSuccessful;
            Device = device;
            WifiOAuth = wifiOAuth;
        }

        public bool WasSuccessful { get; private set; }

        public IClientDeviceInfo Device { get; private set; }

        public CoreWifiOAuthConsumerDto WifiOAuth { get; private set; }
    }
}
