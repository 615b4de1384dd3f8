/*
 * Converts a WPF WindowState to a bool for one-way binding: true only for Normal, false for
 * Maximized or Minimized; converting back always throws NotSupportedException.
 */
namespace Dorleren.Cartography.MapUpdate.Client.renu.Converters
{
	#region Using Directives

	using System.Windows;
	using GLib;

	#endregion


	public class InverseMainWindowStateToBoolConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// An unset or non-WindowState value falls back to the target type's GetDefaultValue()
			// instead of throwing.
			if (value == System.Windows.DependencyProperty.UnsetValue || !(value is System.Windows.WindowState))
			{
				return targetType.GetDefaultValue();
			}
			return (System.Windows.WindowState)value == System.Windows.WindowState.Normal;
		}


		public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new System.NotSupportedException();
		}
	}
}
