using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Dorleren.Cartography.MapUpdate.GLib;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Converters
{
    /// <summary>
    /// Provides conversion from System.Boolean to System.Windows.Visibility and vice versa
    /// </summary>
    public sealed class BooleanInverseToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Instance to use for binding
        /// </summary>
        public static BooleanInverseToVisibilityConverter Instance
        {
            // A single shared instance, so XAML can bind through x:Static without creating a
            // converter per binding.
            get { return s_instance; }
        }

        /// <summary>
        /// Convert System.Boolean to System.Windows.Visibility
        /// </summary>
        /// <param name="value">Value to be converted to System.Windows.Visibility</param>
        /// <param name="targetType">Type of value required by binding</param>
        /// <param name="parameter">Optional value converter parameter</param>
        /// <param name="culture">Binding's cultural info</param>
        /// <returns>System.Windows.Visibility</returns>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // An unset, null or non-Boolean value gets no visibility guess. It falls back to
            // whatever GetDefaultValue yields for targetType.
            if (value == DependencyProperty.UnsetValue || value == null || !(value is Boolean))
            {
                return targetType.GetDefaultValue();
            }

            // The mapping is inverted: true gives Collapsed, which also removes the element from
            // layout, and false gives Visible.
            return ((Boolean)value) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Reverses Convert operation.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3",
            Justification = "We don't accept parameters here so we can't validate.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1",
            Justification = "We don't accept parameters here so we can't validate.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
            Justification = "We don't accept parameters here so we can't validate.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2",
            Justification = "We don't accept parameters here so we can't validate.")]
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // One-way only. A TwoWay or OneWayToSource binding through this converter throws here.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        public BooleanInverseToVisibilityConverter()
        {
        }

        /// <summary>
        /// The one!
        /// </summary>
        private static readonly BooleanInverseToVisibilityConverter s_instance = new BooleanInverseToVisibilityConverter();
    }
}
