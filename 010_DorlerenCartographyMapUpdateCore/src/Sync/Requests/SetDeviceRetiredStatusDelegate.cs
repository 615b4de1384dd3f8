/*
 * Sets a device's registration status on the sync service to retired or active with a JSON PUT to
 * the status path for its unit ID. Unlike the requests that look up stored OAuth data, this one
 * takes the OAuth data from the caller. The body and the check of the reply use the same mapping
 * from the flag to a status string, so success means the service echoed back the requested status.
 */
using System.Net;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreLibrary.OAuth;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using Dorleren.Cartography.MapUpdate.CoreService.Sync.Dtos;
using Dorleren.Cartography.MapUpdate.GLib.Internet;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync.Requests
{
    /// <summary>
    /// Request for setting the device retired Status
    /// </summary>
    public class SetDeviceRetiredStatusDelegate : CoreJsonDelegate<bool, SetDeviceRetiredStatusResponse>, IRequiresOAuth
    {
        private readonly bool m_isRetired;
        private readonly CoreOAuthDto m_oauthInfo;

        protected override string Address
        {
            get
            {
                // For unit 55 the relative part is
                // "device-service/deviceregistration/device/status/55".
                return GUrl.SafeCombine(CoreOverride.SyncBaseUrl, string.Format("device-service/deviceregistration/device/status/{0}", UnitId));
            }
        }

        protected override string HttpMethod
        {
            get
            {
                return "PUT";
            }
        }

        protected override string ContentType
        {
            get
            {
                return "application/json";
            }
        }

        protected override bool ShouldSerialize
        {
            get
            {
                return true;
            }
        }

        public CoreOAuthDto OAuthInfo
        {
            get { return m_oauthInfo; }
        }

        public long UnitId { get; private set; }

        /// <summary>
        /// Constructor for setting theretired Status
        /// </summary>
        /// <param name="isRetired">true, if the device is set to retired, false else</param>
        /// <param name="unitId">unit id of the device to set the retired status on</param>
        /// <param name="oauthDto">OAuth information of the device to set the retired status on</param>
        public SetDeviceRetiredStatusDelegate(bool isRetired, long unitId, CoreOAuthDto oauthDto)
        {
            GAssert.ArgumentIsNotNull(() => oauthDto, "oauthDto");

            UnitId = unitId;
            m_isRetired = isRetired;
            m_oauthInfo = oauthDto;
        }

        override protected object BuildRequestBody()
        {
            // A flag of true becomes "retired" and false becomes "active"; this mapping must stay
            // in step with the comparison in TranslateResponse.
            var retiredStatus = new SetDeviceRetiredBody()
            {
                DeviceStatus = m_isRetired ? "retired" : "active"
            };

            return retiredStatus;
        }

        override protected bool TranslateResponse(SetDeviceRetiredStatusResponse response, HttpWebResponse webResponse)
        {
            // A missing reply counts as failure rather than throwing.
            if (response == null)
            {
                return false;
            }

            var retiredStatus = m_isRetired ? "retired" : "active";

            // The == comparison is ordinal and case-sensitive, so any other status in the reply,
            // or the same word in different casing, gives false.
            return response.DeviceStatus == retiredStatus;
        }
    }
}
