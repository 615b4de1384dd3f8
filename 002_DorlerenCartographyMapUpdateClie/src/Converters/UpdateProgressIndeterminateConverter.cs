using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.GLib;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Converters
{
    /// <summary>
    /// Chooses between an indeterminate and a linear progress bar from the operation phase (index
    /// 0) and the barrier flags (index 1).
    /// </summary>
    public class UpdateProgressIndeterminateConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // make sure the values are valid and are the correct type
            if (values[0] == DependencyProperty.UnsetValue || !(values[0] is OperationPhase) ||
                values[1] == DependencyProperty.UnsetValue || !(values[1] is OperationBarrier))
            {
                // The default of the target type is false for a bool target, so a missing or
                // mistyped input shows linear progress.
                return targetType.GetDefaultValue();
            }

            var operationPhase = (OperationPhase)values[0];
            var barrier = (OperationBarrier)values[1];

            // never show indeterninate progress if user interaction isn't ready
            // or the operation is done
            if (barrier.HasFlag(OperationBarrier.WaitingForUserInput) ||
                operationPhase == OperationPhase.Succeeded)
            {
                // These two checks run before the barrier checks, so a done operation stays false
                // even when a blocking barrier flag is also set.
                return false;
            }

            // never show linear progress in these cases, there is no linear progress yet
            if (barrier.HasFlag(OperationBarrier.ServiceUnavailable) ||
                barrier.HasFlag(OperationBarrier.UserCancelled) ||
                barrier.HasFlag(OperationBarrier.LowBattery) ||
                barrier.HasFlag(OperationBarrier.NetworkUnavailable))
            {
                // Any one of these flags is enough, whatever the phase.
                return true;
            }

            // these operations never use the linear progress indicator - 
            // order here is likely the chronological order of actual operations
            switch (operationPhase)
            {
                case OperationPhase.WaitCheckForUpdates: // scanning transfer state
                case OperationPhase.CheckForUpdates: // scanning for updates
                case OperationPhase.NotStarted: // operation hasn't started yet or phase hasn't been identified yet
                case OperationPhase.AnnounceMapDownload: // we are telling dorleren servers a map is coming
                case OperationPhase.PartialUpdateUserApproval: // waiting for user to approve a partial map update
                case OperationPhase.WaitPartialUpdateUserApproval: // waiting for user input in desktop UI
                    return true;
                default:
                    // Every phase not listed above, including those added later, falls back to the
                    // linear indicator.
                    return false;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
