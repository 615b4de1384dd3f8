/*
 * Fetches the user's social profile for one device from the sync service with a GET request and
 * turns the JSON reply into a CoreSocialProfileDto whose ImagePath points at a locally downloaded
 * picture. The constructor loads the device's stored OAuth token before anything else. If there is
 * no token, it marks the device as needing OAuth and throws, so an instance always holds a token.
 * OAuthInfo and UnitId expose that token and the device id through IRequiresOAuth.
 * TranslateResponse receives the parsed reply, downloads the medium-size image into a ProgramData
 * folder named after the unit, and copies the text fields.
 */
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.CoreService.Util;
using Dorleren.Cartography.MapUpdate.GLib.IO;
using Dorleren.Cartography.MapUpdate.GLib.Internet;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using System;
using System.IO;
using System.Net;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync
{
    /// <summary>
    /// Implements retrieving a device's social profile: Name, email, and profile image.
    /// </summary>
    public class GetSocialProfileDelegate : CoreJsonDelegate<CoreSocialProfileDto, SocialProfileResponse>, IRequiresOAuth
    {
        /// <summary>
        /// Supplies UnitId for the request and the unit-based image file name in TranslateResponse.
        /// </summary>
        private readonly CoreDevice m_device;
        private readonly CoreOAuthDto m_oauthInfo;
        protected override string Address
        {
            get { return GUrl.SafeCombine(CoreOverride.SyncBaseUrl, "userprofile-service/socialProfile"); }
        }

        protected override string HttpMethod
        {
            get { return "GET"; }
        }

        protected override string ContentType
        {
            get { return "application/json"; }
        }

        public CoreOAuthDto OAuthInfo
        {
            get { return m_oauthInfo; }
        }

        public long UnitId
        {
            get { return m_device.UnitId; }
        }

        internal GetSocialProfileDelegate(CoreDevice device)
        {
            m_device = device;
            // Pre-Condition: A valid OAuth must exist for this device
            if (!OAuthUtilities.RetrieveOAuth(device.UnitId, out m_oauthInfo))
            {
                m_oauthInfo = null;
                // The device is flagged before the throw so the device manager knows a new sign-in
                // is needed even though this request cannot be built.
                CoreDeviceManager.Instance.SetDeviceNeedsOAuth(device.UnitId, true);
                throw new ArgumentException("No OAuth token stored for device", "device");
            }
        }

        /// <summary>
        /// Runs after the reply is parsed. A failed image download is logged and swallowed, so the
        /// name and location fields are still returned.
        /// </summary>
        protected override CoreSocialProfileDto TranslateResponse(SocialProfileResponse response, HttpWebResponse webResponse)
        {
            // A null URL becomes empty, so GetExtension returns an empty string and the file name
            // is just the unit id.
            var url = response.ProfileImageUrlMedium ?? string.Empty;
            var extension = Path.GetExtension(url);
            // For example, unit 12345 with an image URL ending in "photo.jpg" gives "12345.jpg",
            // so each device keeps one image file under ProfileImages.
            var filename = string.Format("{0}{1}", m_device.UnitId, extension);
            var directory = GPath.MakeProgramDataPath("ProfileImages");
            var path = GPath.SafeCombine(directory, filename);

            // The folder is created before the URL is checked, so it exists even when the reply
            // has no image.
            GDirectory.EnsureExists(PathType.Directory, directory);
            if (!string.IsNullOrEmpty(url))
            {
                try
                {
                    // Assume that any image size is OK - new images coming down may be a different size.
                    // Just always download a new image to be safe- downloads take a fairly small amount of time
                    // and we aren't doing it super frequently.
                    GWeb.DownloadFile(url, path, 20000);
                }
                catch (Exception ex)
                {
                    GLog.Warning("Download of social profile graphic failed:");
                    GLog.Warning(ex);
                    // An empty ImagePath tells the caller that no downloaded image is available
                    // for this profile.
                    path = string.Empty;
                }
            }

            var dto = new CoreSocialProfileDto
            {
                DisplayName = response.DisplayName,
                FullName = response.FullName,
                Location = response.Location,
                ImagePath = path,
            };

            return dto;
        }
    }
}
