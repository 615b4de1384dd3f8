using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Dorleren.Cartography.MapUpdate.CoreLibrary;
using Dorleren.Cartography.MapUpdate.GLib.Logging;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Operation
{
    /// <summary>
    /// Miscellaneous operation logic that has been broken out for increased readability / testability
    /// </summary>
    public static class DeviceOperationUtilities
    {
        /// <summary>
        /// Convert an errorcode from the core service into an op error
        /// </summary>
        /// <param name="statusDto">status from core service</param>
        /// <returns>matching device op error code</returns>
        public static DeviceOpErrorCode CoreServiceStatusToErrorCode(CoreUpdateStatusDto statusDto)
        {
            // Only the Done stage is mapped. Any other stage reports None, even if an exception is
            // attached.
            if (statusDto.Stage != CoreUpdateStage.Done)
            {
                return DeviceOpErrorCode.None;
            }

            // A build failure is checked first, so it wins over any web error details.
            if (statusDto.StageStatus.Exception.Type.Equals(CoreExceptionTypes.BuildFailed))
            {
                return DeviceOpErrorCode.MapErrorBuildFailed;
            }

            var webException = statusDto.StageStatus.Exception as CoreWebException;
            if (webException != null)
            {
                // A custom server message takes precedence over the HTTP status code.
                if (!string.IsNullOrWhiteSpace(webException.CustomServerMessage))
                {
                    return DeviceOpErrorCode.DownloadErrorCustomServerError;
                }
                if (webException.HttpStatusCode == 403)
                {
                    return DeviceOpErrorCode.DownloadErrorHttp403;
                }
                if (webException.HttpStatusCode == 404)
                {
                    return DeviceOpErrorCode.DownloadErrorHttp404;
                }
                if (webException.HttpStatusCode == 417)
                {
                    return DeviceOpErrorCode.DownloadErrorHttp417;
                }
                if (webException.HttpStatusCode == 500)
                {
                    return DeviceOpErrorCode.DownloadErrorHttp500;
                }
            }

            // Non-web exceptions, and web exceptions with any other status, fall back to the
            // generic download error.
            return DeviceOpErrorCode.DownloadError;
        }

        /// <summary>
        /// Convert an errorcode from the core service into some display text
        /// </summary>
        /// <param name="statusDto">status from core service</param>
        /// <returns>display text for the error</returns>
        public static string GetCustomServerMessage(CoreUpdateStatusDto statusDto)
        {
            var webException = statusDto.StageStatus.Exception as CoreWebException;
            if (webException != null)
            {
                return webException.CustomServerMessage;
            }

            // Non-web exceptions yield an empty string, not null.
            return string.Empty;
        }
    }
}
