/*
 * Copies a service registrationCodeResponse into a client-side object with settable properties,
 * renaming fields along the way (errorMsg becomes ErrorMessage). The nested map update version is
 * always filled in, and its ActionCode and ErrorMessage are overwritten with the top-level values.
 */
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Dorleren.Cartography.MapUpdate.Client.Core.DataClasses;
using Dorleren.Cartography.MapUpdate.Client.Core.RmuServiceReference;
using System.Security.Policy;
using System.Security.Permissions;
using System.Security;

namespace Dorleren.Cartography.MapUpdate.Client.Core.ServiceWrappers
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="This class is just a wrapper for Service references.")]
    public class ValidateRegistrationCodeResponse
    {
        public int ActionCode { get; set; }
        public string BannerUrl { get; set; }
        public string ErrorMessage { get; set; }
        public byte[] Gma { get; set; }
        public string UnlockCode { get; set; }
        public MapUpdateVersionResponse MapUpdateVerson { get; set; }

        public ValidateRegistrationCodeResponse()
        {
        }

        /// <summary>
        /// Takes the generated service type; a null response throws NullReferenceException on the
        /// first read.
        /// </summary>
        public ValidateRegistrationCodeResponse(registrationCodeResponse response)
        {
            this.ActionCode = response.actionCode;
            this.BannerUrl = response.bannerUrl;
            this.ErrorMessage = response.errorMsg;
            this.Gma = response.gma;
            this.UnlockCode = response.unlockCode;

            // When the service omits the version, an empty one is created, so MapUpdateVerson is
            // never null after this constructor.
            if (response.mapUpdateVersion != null)
            {
                this.MapUpdateVerson = new MapUpdateVersionResponse(response.mapUpdateVersion);
            }
            else
            {
                //Shouldn't happen.  The service should send it all over.
                this.MapUpdateVerson = new MapUpdateVersionResponse();
            }
            // Runs after both branches, so the nested object reports the same action code and
            // error as the outer response.
            this.MapUpdateVerson.ActionCode = response.actionCode;
            this.MapUpdateVerson.ErrorMessage = response.errorMsg;
        }
    }
}
