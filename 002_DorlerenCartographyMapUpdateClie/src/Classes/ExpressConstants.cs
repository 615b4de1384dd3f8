/*
 * Holds static values for the client's UI. These are a sign-on widget URL built on each call from
 * the core SSO base address and the current culture, relative paths to header graphics, error
 * strings that are compared with backend replies, and an email pattern.
 */
using Dorleren.Cartography.MapUpdate.CoreLibrary;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Classes
{
    public class ExpressConstants
    {
        #region URLs

        /// <summary>
        /// Query-string tail appended to the SSO base address; placeholder {0} receives the locale
        /// and {1} the create-account flag, both filled in by SSOLoginWidgetUrl.
        /// </summary>
        private const string SSOParams = "embed?clientId=YOUR_CLIENT_ID&socialEnabled=true&locale={0}&reauth=true&createAccountShown={1}&usernameShown=false&cssUrl=https://static.cdn.example/ui/css/sso-widget-v1.0-min.css";
        public static string SSOLoginWidgetUrl(bool showCreateAccountLink)
        {
            string urlPrefix = CoreOverride.SsoBaseUrl + SSOParams;
            // Hyphens are turned into underscores, so a culture named en-US is sent as en_US.
            string locale = Dorleren.Cartography.MapUpdate.Client.Core.Utilities.Culture.Name.Replace('-', '_');
            // string.Format writes the bool as True or False, giving createAccountShown=True or
            // createAccountShown=False in the URL.
            return string.Format(urlPrefix, locale, showCreateAccountLink);
        }
        public static string SSOCreateAccountWidgetUrl
        {
            get
            {
                // Reuses the login URL with the create-account link hidden and appends one more
                // parameter, so the result always ends in openCreateAccount=true.
                return SSOLoginWidgetUrl(false) + "&openCreateAccount=true";
            }
        }

        #endregion


        #region File Paths

        public static readonly string MapsHeaderGraphic = @"..\Resources\Graphics\Express_Icon_Maps.png";
        public static readonly string GolfHeaderGraphic = @"..\Resources\Graphics\golf_header.png";
        public static readonly string SoftwareHeaderGraphic = @"..\Resources\Graphics\software_header.png";
        public static readonly string AppsHeaderGraphic = @"..\Resources\Graphics\Express_Icon_Cloud.png";
        public static readonly string AviationHeaderGraphic = @"..\Resources\Graphics\aviation_header.png";
        public static readonly string SyncHeaderGraphic = @"..\Resources\Graphics\sync_header.png";

        #endregion

        /// <summary>
        /// These strings come from the backend. They should not be changed.
        /// </summary>
        #region Backend Error Strings

        public static readonly string ConnectMultipleDevicesError = "UserHasAssociatedDeviceException";
        public static readonly string ConnectAccountConflictError = "DeviceAssociatedWithOtherUserException";
        public static readonly string ConnectRetiredError = "retired";

        public static readonly string EmailRegex = @"\b[A-Za-z0-9._%+-]+@([A-Za-z0-9-]+\.)+[A-Za-z]{2,4}\b";
        #endregion
    }
}
