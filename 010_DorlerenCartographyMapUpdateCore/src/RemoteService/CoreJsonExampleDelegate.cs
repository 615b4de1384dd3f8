using System;
using System.Collections.Generic;
using System.Linq;
using Dorleren.Cartography.MapUpdate.CoreService.Device;
using Dorleren.Cartography.Services.Interface.ProtoBufService.Dto.Common;
using Dorleren.Cartography.MapUpdate.GLib.Internet;
using System.Net;

namespace Dorleren.Cartography.MapUpdate.CoreService.RemoteService
{
    /// <summary>
    /// An example JSON delegate - this must be implemented on a per-feature basis in Core when
    /// you want to create a platform-independent web client and connect to your WCAPI back-end.
    /// </summary>
    public class CoreJsonExampleDelegate : CoreJsonDelegate<List<String>, ExampleResponseDto>
    {
        #region Overrides of CoreJsonDelegate
        /// <summary>
        /// Set once by the constructor and read when BuildRequestBody runs.
        /// </summary>
        CoreDevice m_device;

        protected override string Address
        {
            get
            {
                string address = "http://someserver.example";
                // The base address and service path are joined again on every read of Address.
                return GUrl.SafeCombine(address, "SomeApiService/SomeApiCall");
            }
        } // e.g. "/SomeApiService/SomeApiCall"

        /// <summary>
        /// Returns "POST", "GET", "PUT", "DELETE", whatever is appropriate for the API you are implementing.
        /// </summary>
        protected override string HttpMethod
        {
            get
            {
                return "POST";
            }
        }

        /// <summary>
        /// The body is JSON, as the base class serializes it (ShouldSerialize is not overridden).
        /// </summary>
        protected override string ContentType
        {
            get
            {
                return "application/json";
            }
        }

        /// <summary>
        /// This sets up the initial data you are sending to the server - the device, in this case.
        /// </summary>
        protected override object BuildRequestBody()
        {
            var result = new ExampleRequestDto()
            {
                basicUnit = MakeBasicUnit(m_device)
            };
            return result;
        }

        /// <summary>
        /// How to take care of the response you get from the server.
        /// </summary>
        protected override List<string> TranslateResponse(ExampleResponseDto response, HttpWebResponse webResponse)
        {
            var result = new List<string>();
            // Both arrays must be present, since AddRange throws on null. Entries from someData
            // come before those from moreData.
            result.AddRange(response.someData);
            result.AddRange(response.moreData);

            return result;
        }

        #endregion

        /// <summary>
        /// Constructor for your CoreJson Delegate.
        /// </summary>
        internal CoreJsonExampleDelegate(CoreDevice device)
            : base()
        {
            m_device = device;
        }

        /// <summary>
        /// Make a basic unit cut-down version of a whole CoreDevice.
        /// </summary>
        private BasicUnitInfo MakeBasicUnit(CoreDevice device)
        {
            // Only these four fields of the device go into the request.
            return new BasicUnitInfo() {
                UnitId = device.UnitId,
                SerialNumber = device.SerialNumber,
                FirstFix = device.FirstFixTime,
                SupportsUnicode = device.SupportsUnicode
            };
        }
    }
}
