/*
 * Performs the same file upload as UploadDelegate but also requires a stored OAuth token for the
 * device. The base constructor runs first and stores the device, path and URL. The OAuth lookup
 * follows, and a missing token flags the device as needing OAuth and throws.
 */
using System;
using System.Diagnostics.Contracts;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.CoreService.Util;
using Dorleren.Cartography.MapUpdate.GLib.Internet;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync.Requests
{
    public class UploadDelegateOAuth : UploadDelegate, IRequiresOAuth
    {
        private CoreOAuthDto m_oauthInfo;

        public UploadDelegateOAuth(CoreDevice device, string path, string url)
            : base(device, path, url)
        {
            UnitId = device.UnitId;
            // The base fields are already set at this point, but the throw means no instance
            // reaches the caller.
            if (!OAuthUtilities.RetrieveOAuth(device.UnitId, out m_oauthInfo))
            {
                m_oauthInfo = null;
                CoreDeviceManager.Instance.SetDeviceNeedsOAuth(device.UnitId, true);
                throw new ArgumentException("No OAuth token stored for device", "device");
            }
        }

        public CoreOAuthDto OAuthInfo
        {
            get { return m_oauthInfo; }
        }

        public long UnitId { get; private set; }
    }
}
