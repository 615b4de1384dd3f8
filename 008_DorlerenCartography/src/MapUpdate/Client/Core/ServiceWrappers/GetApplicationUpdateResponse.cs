/*
 * Copies NewVersion and Url out of a service-generated ApplicationUpdateResponse into a plain
 * object whose properties callers can read or set.
 */
using Dorleren.Cartography.MapUpdate.Client.Core.LmuServiceReference;

namespace Dorleren.Cartography.MapUpdate.Client.Core.ServiceWrappers {
    /// <summary>
    /// Class that wraps the response to GetApplicationUpdate calls.
    /// </summary>
    public class GetApplicationUpdateResponse {
        public string NewVersion { get; set; }
        public string Url { get; set; }

        public GetApplicationUpdateResponse() {
        }

        /// <summary>
        /// Response is dereferenced without a check, so passing null throws NullReferenceException.
        /// </summary>
        public GetApplicationUpdateResponse(ApplicationUpdateResponse Response) {
            NewVersion = Response.NewVersion;
            Url = Response.Url;
        }

    }
}
