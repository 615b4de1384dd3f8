/*
 * Reads a user's profile settings from the sync service and turns them into a wellness DTO,
 * filling in defaults for missing values. The constructor requires a stored OAuth record for the
 * unit ID. On failure it flags the device as needing OAuth and throws. The user ID inside that
 * OAuth record chooses the profile in Address, so the address depends on the constructor having
 * succeeded.
 */
using System;
using System.Net;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.CoreService.Util;
using Dorleren.Cartography.MapUpdate.GLib.Internet;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync
{
    public class GetWellnessDataDelegate : CoreJsonDelegate<CoreWellnessDataDto, UserWellnessData>, IRequiresOAuth
    {
        private CoreOAuthDto m_oauthInfo;

        public GetWellnessDataDelegate(long unitId)
        {
            UnitId = unitId;
            if (OAuthUtilities.RetrieveOAuth(unitId, out m_oauthInfo) == false)
            {
                m_oauthInfo = null;
                CoreDeviceManager.Instance.SetDeviceNeedsOAuth(unitId, true);
                throw new ArgumentException("No OAuth token stored for device", "unitId");
            }
        }

        protected override CoreWellnessDataDto TranslateResponse(UserWellnessData response, HttpWebResponse webResponse)
        {
            // A null response yields null rather than a DTO filled with defaults.
            if(response == null)
            {
                return null;
            }

            // the activity level will be 0 if not set properly
            int actLevel = 0;
            // TryParse leaves actLevel at 0 when parsing fails. For example, "3" gives 3, while
            // "high" or a null string gives 0.
            int.TryParse(response.UserData.ActivityLevel, out actLevel);

            // Nullable fields fall back to defaults: Birthdate to DateTime.MinValue; Height,
            // Weight and the sleep and wake seconds to 0; and a null gender becomes an empty
            // string. UserData and UserSleep are dereferenced directly, so a non-null response
            // must carry both.
            var dto = new CoreWellnessDataDto
            {
                ActivityLevel = actLevel,
                Birthdate = response.UserData.Birthdate ?? DateTime.MinValue,
                Gender = CoreWellnessDataExtensions.CreateGender(response.UserData.Gender ?? string.Empty),
                Height = response.UserData.Height ?? 0,
                SleepSecondsFromMidnight = response.UserSleep.SleepTime ?? 0,
                TimeFormat = CoreWellnessDataExtensions.CreateTimeFormat(response.UserData.TimeFormat),
                WakeSecondsFromMidnight = response.UserSleep.WakeTime ?? 0,
                Weight = response.UserData.Weight ?? 0,
                UnitPreference = CoreWellnessDataExtensions.CreateUnitPreference(response.UserData.MeasurementSystem),
            };
            return dto;
        }

        protected override string Address 
        { 
            get 
            {
                // The profile is selected by the user ID from the OAuth record, not by the unit
                // ID.
                return GUrl.SafeCombine(CoreOverride.SyncBaseUrl,
                    string.Format("userprofile-service/userprofile/user-settings?id={0}", m_oauthInfo.UserId));
            }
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

        public long UnitId { get; private set; }
    }
}
