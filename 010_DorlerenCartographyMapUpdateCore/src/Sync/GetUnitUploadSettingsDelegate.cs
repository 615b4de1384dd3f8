/*
 * Fetches one device's upload settings from the upload configuration service. When an upload URL
 * override is configured, it rewrites every upload location in the reply to that URL. Unlike the
 * OAuth delegates alongside it, this one carries no OAuth info and builds its address with
 * string.Format rather than SafeCombine.
 */
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.MapUpdate.CoreService.RemoteService;
using System.Net;

namespace Dorleren.Cartography.MapUpdate.CoreService.Sync
{
    public class GetUnitUploadSettingsDelegate : CoreJsonDelegate<GetUnitUploadSettingsResponse, GetUnitUploadSettingsResponse>
    {
        private readonly CoreDevice m_device;

        protected override string Address
        {
            // Unit 42 and client ID "abc" give
            // "{OmtBaseUrl}/UploadConfigurationService/UnitUploadSettings/42?clientId=abc".
            get { return string.Format("{0}/UploadConfigurationService/UnitUploadSettings/{1}?clientId={2}", CoreOverride.OmtBaseUrl, m_device.UnitId, CoreSyncManager.ClientId); }
        }

        protected override string HttpMethod
        {
            get { return "GET"; }
        }

        protected override string ContentType 
        { 
            get { return "application/octet-stream"; } 
        }

        internal GetUnitUploadSettingsDelegate(CoreDevice device)
        {
            m_device = device;
        }


        protected override GetUnitUploadSettingsResponse TranslateResponse(GetUnitUploadSettingsResponse response, HttpWebResponse webResponse)
        {
            // A null, empty or whitespace-only override leaves the server's URLs untouched.
            // Otherwise the response object is changed in place, so every location of every data
            // type points at the override.
            if (!string.IsNullOrWhiteSpace(CoreOverride.ConnectUploadUrl))
            {
                foreach (var uploadSettingsDataType in response.DataTypes)
                {
                    foreach (var location in uploadSettingsDataType.UploadLocations)
                    {
                        location.Url = CoreOverride.ConnectUploadUrl;
                    }
                }
            }
            return response;
        }
    }
}
