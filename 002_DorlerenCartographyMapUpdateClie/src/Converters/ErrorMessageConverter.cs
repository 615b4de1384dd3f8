/*
 * Turns a DeviceOpErrorCode and an optional argument from a multi-binding into a message for the
 * user. Convert masks the code with CategoryMask to find its category, then hands the full code to
 * a helper for that category. Each helper matches specific codes and falls back to a generic
 * message for the category. Only the download category reads the second bound value, which
 * supplies text from the server. Conversion is one-way, since ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.GLib;
using GlobalResources = Dorleren.Cartography.MapUpdate.Client.renu.Properties.Resources;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Converters
{
    public class ErrorMessageConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // make sure the values are valid and are the correct type
            // 0 or index is the DeviceOpErrorCode for the error, 
            // 1 or index is the value associated with errors that need an argument: 
            //    error state (like error reading configuration), device name (configuration not found)
            if (values[0] == DependencyProperty.UnsetValue || !(values[0] is DeviceOpErrorCode))
            {
                return targetType.GetDefaultValue();
            }

            var code = (DeviceOpErrorCode)values[0];
            // The helpers below switch on the unmasked code, so the masked category picks the
            // helper and the full value picks the message.
            var codeType = code & DeviceOpErrorCode.CategoryMask;

            switch (codeType)
            {
                // special value used to clear error object
                case DeviceOpErrorCode.None:
                    return string.Empty;
                case DeviceOpErrorCode.WriteError:
                    return GetOperationMtpErrorName(code);
                case DeviceOpErrorCode.ReadError:
                    return GetOperationOperatorErrorName(code);
                case DeviceOpErrorCode.MapError:
                    return GetMapInstallErrorName(code);
                case DeviceOpErrorCode.DownloadError:
                    return GetDownloadErrorName(code, values[1]);
                case DeviceOpErrorCode.CoreServiceError:
                    return GetOperationCoreServiceErrorName(code);
                case DeviceOpErrorCode.SyncError:
                    return GetOperationSyncErrorName(code);
                // Any category without a case here falls back to UpdateErrorUnknown.
                default:
                    return GlobalResources.UpdateErrorUnknown;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A missing restore firmware has its own message. Read errors with no access reuse the
        /// device-disconnected text shared with WriteErrorNoAccess, and every other read code gets
        /// ErrorTransferUnknown.
        /// </summary>
        private string GetOperationOperatorErrorName(DeviceOpErrorCode errorCode)
        {
            switch (errorCode)
            {
                case DeviceOpErrorCode.ReadErrorRestoreFirmwareNotFound:
                    return GlobalResources.ErrorTransferRestoreFirmwareNotFound;
                case DeviceOpErrorCode.ReadErrorNoAccess:
                    return GlobalResources.ErrorTransferDeviceDisconnected;
                default:
                    return GlobalResources.ErrorTransferUnknown;
            }
        }

        /// <summary>
        /// Write errors tell apart a full device, a full PC, a blocked write and lost access. Any
        /// other write code gets ErrorTransferUnknown, the same fallback that reads use.
        /// </summary>
        private static string GetOperationMtpErrorName(DeviceOpErrorCode errorCode)
        {
            switch (errorCode)
            {
                case DeviceOpErrorCode.WriteErrorDeviceFull:
                    return GlobalResources.ErrorTransferDeviceFull;
                case DeviceOpErrorCode.WriteErrorPcFull:
                    return GlobalResources.ErrorTransferPcFull;
                case DeviceOpErrorCode.WriteErrorNoAccess:
                    return GlobalResources.ErrorTransferDeviceDisconnected;
                case DeviceOpErrorCode.WriteErrorBlocked:
                    return GlobalResources.ErrorTransferWriteBlock;
                default:
                    return GlobalResources.ErrorTransferUnknown;
            }
        }

        /// <summary>
        /// A sync network failure reuses the generic download message rather than a sync-specific
        /// one, and unmatched sync codes get the plain SyncError text.
        /// </summary>
        private static string GetOperationSyncErrorName(DeviceOpErrorCode errorCode)
        {
            switch (errorCode)
            {
                case DeviceOpErrorCode.SyncErrorNetwork:
                    return GlobalResources.ErrorDownloadGeneric;
                case DeviceOpErrorCode.SyncErrorNoAntDevice:
                    return GlobalResources.SyncErrorAntDeviceNotFound;
                case DeviceOpErrorCode.SyncErrorNoAntStick:
                    return GlobalResources.SyncErrorNoAntStick;
                case DeviceOpErrorCode.SyncErrorPartial:
                    return GlobalResources.ErrorSyncingPartial;
                default:
                    return GlobalResources.SyncError;
            }
        }

        /// <summary>
        /// Only a failed update start has its own core-service message; every other code in this
        /// category gets ErrorCoreServiceUnknown.
        /// </summary>
        private static string GetOperationCoreServiceErrorName(DeviceOpErrorCode errorCode)
        {
            switch (errorCode)
            {
                case DeviceOpErrorCode.CoreServiceErrorStartUpdateFailed:
                    return GlobalResources.ErrorCoreServiceStartUpdateFailed;
                default:
                    return GlobalResources.ErrorCoreServiceUnknown;
            }
        }

        /// <summary>
        /// MapErrorConfigurationFailed is shown with the ErrorMapMultipleImages text, and a
        /// cancelled computer build shares the build-failed message with a real build failure.
        /// </summary>
        private static string GetMapInstallErrorName(DeviceOpErrorCode errorCode)
        {
            switch (errorCode)
            {
                case DeviceOpErrorCode.MapErrorConfigurationFailed:
                    return GlobalResources.ErrorMapMultipleImages;
                case DeviceOpErrorCode.MapErrorBuildFailed:
                case DeviceOpErrorCode.MapComputerBuildCancelled:
                    return GlobalResources.ErrorMapBuildFailed;
                case DeviceOpErrorCode.MapErrorActivationFailed:
                    return GlobalResources.ErrorMapActivationFailed;
                case DeviceOpErrorCode.MapErrorComputerInstallElevateFailed:
                    return GlobalResources.ErrorMapComputerInstallElevateFailed;
                case DeviceOpErrorCode.MapErrorComputerInstallMsiFailed:
                    return GlobalResources.ErrorMapComputerInstallMsiFailed;
                default:
                    return GlobalResources.ErrorMapUnknown;
            }
        }

        /// <summary>
        /// HTTP 417 and 403 get their own texts. Connection loss, failed verification, 404 and 500
        /// share the generic download text, and unmatched download codes get ErrorDownloadUnknown.
        /// </summary>
        private string GetDownloadErrorName(DeviceOpErrorCode errorCode, object messageBody)
        {
            switch (errorCode)
            {
                case DeviceOpErrorCode.DownloadErrorHttp417:
                    return GlobalResources.ErrorDownload417;
                case DeviceOpErrorCode.DownloadErrorHttp403:
                    return GlobalResources.ErrorDownload403;
                case DeviceOpErrorCode.DownloadErrorConnectionLost:
                case DeviceOpErrorCode.DownloadErrorVerificationFailed:
                case DeviceOpErrorCode.DownloadErrorHttp404:
                case DeviceOpErrorCode.DownloadErrorHttp500:
                    return GlobalResources.ErrorDownloadGeneric;
                // For a custom server error, the second bound value is shown through ToString as
                // it is. A null value becomes an empty message, so a missing body yields "" rather
                // than a resource string.
                case DeviceOpErrorCode.DownloadErrorCustomServerError:
                    return (messageBody ?? string.Empty).ToString();
                default:
                    return GlobalResources.ErrorDownloadUnknown;
            }
        }
    }
}
