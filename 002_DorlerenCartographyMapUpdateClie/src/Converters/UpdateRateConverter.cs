/*
 * Formats a transfer rate from three bound values (an OperationPhase, OperationBarrier flags and a
 * double) into text with a KB or MB per second suffix. The rate is shown only while downloading or
 * waiting for a download; otherwise the result is empty. Bad inputs give
 * targetType.GetDefaultValue().
 */
namespace Dorleren.Cartography.MapUpdate.Client.renu.Converters
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using Core.Operation;
    using GLib;
    using Properties;

    public class UpdateRateConverter : IMultiValueConverter 
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] == DependencyProperty.UnsetValue || !(values[0] is OperationPhase) || values[1] == DependencyProperty.UnsetValue || !(values[1] is OperationBarrier)
            || values[2] == DependencyProperty.UnsetValue || !(values[2] is double))
            {
                return targetType.GetDefaultValue();
            }
            
            var phase = (OperationPhase)values[0];
            var barrier = (OperationBarrier)values[1];
            // Inside this class the bare name Convert resolves to the method, so the framework
            // type is named in full.
            var bps = System.Convert.ToDouble(values[2]);
            var suffix = string.Empty;
            if ((phase == OperationPhase.Download) || barrier.HasFlag(OperationBarrier.WaitingForDownload))
            {
                // Values above 1024 are divided down, e.g. 2048 becomes 2 with the MB suffix,
                // while exactly 1024 stays 1024 with the KB suffix. The result is then rounded to
                // one decimal.
                if (bps / 1024 > 1)
                {
                    suffix = Resources.MBpersecond;
                    bps /= 1024;
                }
                else
                {
                    suffix = Resources.KBpersecond;
                }

                return string.Format("{0} {1}", Math.Round(bps, 1), suffix);
            }

            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
