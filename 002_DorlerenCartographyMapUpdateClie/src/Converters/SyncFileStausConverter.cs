/*
 * Builds a localized status line for one sync file from a CoreSyncFileStatusDto. An error
 * overrides everything. Otherwise the state picks between waiting, active and done text, and the
 * phase picks download, upload or generic transfer wording. An unset or non-DTO input yields
 * targetType.GetDefaultValue().
 */
namespace Dorleren.Cartography.MapUpdate.Client.renu.Converters
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using CoreLibrary;
    using GLib;
    using Properties;

    public class SyncFileStausConverter : IValueConverter 
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == DependencyProperty.UnsetValue || !(value is CoreSyncFileStatusDto))
            {
                return targetType.GetDefaultValue();
            }

            // The type test above guarantees this as-cast is non-null.
            var status = value as CoreSyncFileStatusDto;
            // Any non-null Error wins regardless of State or Phase, e.g. a running download with
            // an error reads as Error.
            if (status.Error != null)
            {
                return Resources.Error;
            }

            switch (status.State)
            {
                case CoreSyncFileState.Waiting:
                    switch (status.Phase)
                    {
                        case CoreSyncFilePhase.Download:
                            return Resources.SyncWaitingDownload;
                        case CoreSyncFilePhase.Upload:
                            return Resources.SyncWaitingUpload;
                        // A phase other than Download or Upload gets the neutral transfer wording.
                        default:
                            return Resources.SyncWaitingTransfer;
                    }
                case CoreSyncFileState.Running:
                    switch (status.Phase)
                    {
                        case CoreSyncFilePhase.Download:
                            return Resources.SyncActionDownloading;
                        case CoreSyncFilePhase.Upload:
                            return Resources.SyncActionUploading;
                        // Uses the same phase split as the waiting case, but with the in-progress
                        // action texts.
                        default:
                            return Resources.SyncActionTransferring;
                    }
                // Finished and any unlisted state both show as done.
                case CoreSyncFileState.Finished:
                default:
                    return Resources.Done;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
