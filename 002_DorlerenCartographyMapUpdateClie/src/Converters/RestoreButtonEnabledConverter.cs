/*
 * Enables the restore button only when a device is selected, the queue is not running and a
 * selection exists. It reads a bool, a QueueStatus and any object from a three-value binding.
 */
namespace Dorleren.Cartography.MapUpdate.Client.renu.Converters
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using Client.Core.Repositories;
    using GLib;

    public class RestoreButtonEnabledConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // First, validate input types
            if (values.Length != 3 || 
                values[0] == DependencyProperty.UnsetValue || !(values[0] is bool) ||
                values[1] == DependencyProperty.UnsetValue || !(values[1] is QueueStatus) ||
                values[2] == DependencyProperty.UnsetValue)
            {
                return targetType.GetDefaultValue();   
            }

            // Second, evaluate values
            var deviceSelected = (bool)values[0];
            var queueState = (QueueStatus)values[1];
            // The third value may be null, which counts as no selection; only UnsetValue for it
            // falls back to the default above.
            var hasSelection = (values[2] != null);

            // Any QueueStatus except Running passes, so all three conditions must hold for true.
            return deviceSelected && queueState != QueueStatus.Running && hasSelection;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
