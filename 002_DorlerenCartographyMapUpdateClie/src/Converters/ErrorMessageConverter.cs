using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.GLib;
using GlobalResources = Dorleren.Cartography.MapUpdate.Client.renu.Properties.Resources;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Converters
{
    /// <summary>
    /// Turns a device error code into display text by first splitting it by category with the type
    /// mask and then looking up the full code.
    /// </summary>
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
                // Only index 0 is checked here; index 1 is read later just for download errors.
                return targetType.GetDefaultValue();
            }

            var code = (DeviceOpErrorCode)values[0];
            // The category bits alone pick the lookup method, and each lookup then compares the
            // full unmasked code.
            var codeType = code & DeviceOpErrorCode.TypeMask;

            switch (codeType)
            {
                // special value used to clear error object
                case DeviceOpErrorCode.Success:
                    // An empty string clears the shown error rather than falling back to the
                    // unknown message.
                    return string.Empty;
                case DeviceOpErrorCode.OperationMtpError:
                    return GetOperationMtpErrorName(code);
                case DeviceOpErrorCode.OperationOperatorError:
                    return GetOperationOperatorErrorName(code);
                case DeviceOpErrorCode.OperationMapError:
                    return GetMapInstallErrorName(code);
                case DeviceOpErrorCode.OperationDownloadError:
                    // Index 1 is read only on this path, so this branch needs at least two bound
                    // values in the array.
                    return GetDownloadErrorName(code, values[1]);
                case DeviceOpErrorCode.OperationCoreServiceError:
                    return GetOperationCoreServiceErrorName(code);
                case DeviceOpErrorCode.OperationSyncError:
                    return GetOperationSyncErrorName(code);
                default:
                    // A category with no branch here shows the generic unknown message.
                    return GlobalResources.UpdateErrorUnknown;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Each lookup below ends in a category specific unknown message, so a code added to a
        /// category without a case still shows text from the right category.
        /// </summary>
        private string GetOperationOperatorErrorName(DeviceOpErrorCode errorCode)
        {
            switch (errorCode)
            {
                case DeviceOpErrorCode.RestoreFirmwareNotFound:
                    return GlobalResources.ErrorTransferRestoreFirmwareNotFound;
                case DeviceOpErrorCode.RestoreDeviceDisconnected:
                    return GlobalResources.ErrorTransferDeviceDisconnected;
                default:
                    return GlobalResources.ErrorTransferUnknown;
            }
        }

        private static string GetOperationMtpErrorName(DeviceOpErrorCode errorCode)
        {
            switch (errorCode)
            {
                case DeviceOpErrorCode.MtpContentAreaFull:
                    return GlobalResources.ErrorTransferDeviceFull;
                case DeviceOpErrorCode.ComputerDiskFull:
                    return GlobalResources.ErrorTransferPcFull;
                case DeviceOpErrorCode.MtpDeviceDisconnected:
                    return GlobalResources.ErrorTransferDeviceDisconnected;
                case DeviceOpErrorCode.MtpWriteFailed:
                    return GlobalResources.ErrorTransferWriteBlock;
                default:
                    return GlobalResources.ErrorTransferUnknown;
            }
        }

        private static string GetOperationSyncErrorName(DeviceOpErrorCode errorCode)
        {
            switch (errorCode)
            {
                case DeviceOpErrorCode.SyncDownloadFailed:
                    return GlobalResources.ErrorDownloadGeneric;
                case DeviceOpErrorCode.SyncAntDisconnected:
                    return GlobalResources.SyncErrorAntDeviceNotFound;
                case DeviceOpErrorCode.SyncNoAntStickFound:
                    return GlobalResources.SyncErrorNoAntStick;
                case DeviceOpErrorCode.SyncPartialDownloadFailure:
                    return GlobalResources.ErrorSyncingPartial;
                default:
                    return GlobalResources.SyncError;
            }
        }

        private static string GetOperationCoreServiceErrorName(DeviceOpErrorCode errorCode)
        {
            switch (errorCode)
            {
                case DeviceOpErrorCode.CoreServiceOperationFailed:
                    return GlobalResources.ErrorCoreServiceStartUpdateFailed;
                default:
                    return GlobalResources.ErrorCoreServiceUnknown;
            }
        }

        private static string GetMapInstallErrorName(DeviceOpErrorCode errorCode)
        {
            switch (errorCode)
            {
                case DeviceOpErrorCode.MapComputerMultipleImages:
                    return GlobalResources.ErrorMapMultipleImages;
                case DeviceOpErrorCode.MapComputerBuildFailed:
                // A cancelled build is shown with the same message as a failed build.
                case DeviceOpErrorCode.MapComputerBuildCancelled:
                    return GlobalResources.ErrorMapBuildFailed;
                case DeviceOpErrorCode.MapComputerActivationFailed:
                    return GlobalResources.ErrorMapActivationFailed;
                case DeviceOpErrorCode.MapComputerElevateInstallFailed:
                    return GlobalResources.ErrorMapComputerInstallElevateFailed;
                case DeviceOpErrorCode.MapComputerInstallFailed:
                    return GlobalResources.ErrorMapComputerInstallMsiFailed;
                default:
                    return GlobalResources.ErrorMapUnknown;
            }
        }

        /// <summary>
        /// Specific network errors carry their own text in the second value, and it is shown as is.
        /// </summary>
        private string GetDownloadErrorName(DeviceOpErrorCode errorCode, object messageBody)
        {
            switch (errorCode)
            {
                case DeviceOpErrorCode.DownloadErrorAuthentication:
                    return GlobalResources.ErrorDownload417;
                case DeviceOpErrorCode.DownloadErrorForbidden:
                    return GlobalResources.ErrorDownload403;
                case DeviceOpErrorCode.DownloadErrorUnknown:
                case DeviceOpErrorCode.DownloadErrorSize:
                case DeviceOpErrorCode.DownloadErrorNetwork:
                case DeviceOpErrorCode.DownloadErrorTimeout:
                    return GlobalResources.ErrorDownloadGeneric;
                case DeviceOpErrorCode.DownloadErrorNetworkSpecified:
                    // A null body gives an empty message, which looks the same as a cleared error.
                    return (messageBody ?? string.Empty).ToString();
                default:
                    return GlobalResources.ErrorDownloadUnknown;
            }
        }
    }
}
