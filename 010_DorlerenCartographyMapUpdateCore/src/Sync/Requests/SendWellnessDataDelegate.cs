/*
 * Sends a device user's wellness settings to the sync service's user-settings endpoint as a JSON
 * PUT. The constructor needs an OAuth token already stored for the unit. If there is none, it
 * flags the unit as needing OAuth and throws. BuildRequestBody then maps the wellness DTO into the
 * wire object, taking the user id from that token. The boolean reply is passed through unchanged.
 */
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.CoreService.Util;
using Dorleren.Cartography.MapUpdate.GLib.Internet;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using System;
using System.Net;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync.Requests
{
    public class SendWellnessDataDelegate : CoreJsonDelegate<bool, bool>, IRequiresOAuth
    {
        /// <summary>
        /// Set once in the constructor; together with OAuthInfo it tells IRequiresOAuth consumers
        /// which unit's token the request uses.
        /// </summary>
        public long UnitId { get; private set; }

        private readonly CoreWellnessDataDto m_wellnessData;
        private readonly CoreOAuthDto m_oauthInfo;

        protected override String Address
        {
            get
            {
                return GUrl.SafeCombine(CoreOverride.SyncBaseUrl, "userprofile-service/userprofile/user-settings");
            }
        }

        protected override String HttpMethod
        {
            get { return "PUT"; }
        }

        protected override string ContentType
        {
            get { return "application/json"; }
        }

        public CoreOAuthDto OAuthInfo
        {
            get { return m_oauthInfo; }
        }

        /// <summary>
        /// Stores the inputs before the token lookup, so the unit id is available to the device
        /// manager call if the lookup fails.
        /// </summary>
        public SendWellnessDataDelegate(long unitId, CoreWellnessDataDto wellnessData)
        {
            UnitId = unitId;
            m_wellnessData = wellnessData;

            // Pre-Condition: A valid OAuth must exist for this device
            if (!OAuthUtilities.RetrieveOAuth(unitId, out m_oauthInfo))
            {
                m_oauthInfo = null;
                // Flags the unit before throwing so a fresh sign-in can be requested; no
                // half-built delegate is returned.
                CoreDeviceManager.Instance.SetDeviceNeedsOAuth(unitId, true);
                throw new ArgumentException("No OAuth token stored for device", "unitId");
            }
        }

        /// <summary>
        /// Id comes from the OAuth token's UserId rather than from the wellness data, so the
        /// settings go to the account the token belongs to.
        /// </summary>
        protected override object BuildRequestBody()
        {
            // ActivityLevel is sent via ToString while the other enums use ToJsonString. Sleep and
            // wake times are copied as seconds after midnight, so 22:30 is sent as 81000.
            return new UserWellnessData()
            {
                Id = m_oauthInfo.UserId,
                UserData = new UserWellnessInfo()
                {
                    ActivityLevel = m_wellnessData.ActivityLevel.ToString(),
                    Birthdate = m_wellnessData.Birthdate,
                    Gender = m_wellnessData.Gender.ToJsonString(),
                    Height = m_wellnessData.Height,
                    MeasurementSystem = m_wellnessData.UnitPreference.ToJsonString(),
                    TimeFormat = m_wellnessData.TimeFormat.ToJsonString(),
                    Weight = m_wellnessData.Weight
                },
                UserSleep = new UserWellnessSleep()
                {
                    SleepTime = m_wellnessData.SleepSecondsFromMidnight,
                    WakeTime = m_wellnessData.WakeSecondsFromMidnight
                }
            };
        }

        protected override bool TranslateResponse(bool response, HttpWebResponse webResponse)
        {
            return response;
        }
    }
}
