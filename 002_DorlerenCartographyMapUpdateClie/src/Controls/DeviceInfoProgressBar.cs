/*
 * A WPF user control that draws a bar filled to a percentage (Value) of its own width and coloured
 * green, yellow or red as that percentage rises. Each change to Value goes through the static
 * change callback, which recolours and resizes the bar. The Loaded handler repeats both steps once
 * the control's real width is known. Until Loaded runs, the stored width is zero, so the bar has
 * no fill.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Controls
{
	public partial class DeviceInfoProgressBar : UserControl
	{
		#region Fields

		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value",
			typeof(double), typeof(DeviceInfoProgressBar), new PropertyMetadata(0.0d, OnValuePropertyChanged));

		public static readonly DependencyProperty InternalSpaceFreeKBProperty =
			DependencyProperty.Register("InternalSpaceFreeKB", typeof(double), typeof(DeviceInfoProgressBar),
				new PropertyMetadata(0.0d));

		public static readonly DependencyProperty IsSupportedDeviceProperty =
			DependencyProperty.Register("IsSupportedDevice", typeof(bool), typeof(DeviceInfoProgressBar), new PropertyMetadata(true));

		#endregion

		#region Properties

		public double Value
		{
			get { return (double)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		public double InternalSpaceFreeKB
		{
			get { return (double)GetValue(InternalSpaceFreeKBProperty); }
			set { SetValue(InternalSpaceFreeKBProperty, value); }
		}

		public bool IsSupportedDevice
		{
			get { return (bool)GetValue(IsSupportedDeviceProperty); }
			set { SetValue(IsSupportedDeviceProperty, value); }
		}
		#endregion

		#region Constructor

		public DeviceInfoProgressBar()
		{
			InitializeComponent();
			m_redBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#B22222"));
			m_yellowBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FBDB0C"));
			m_greenBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#397D02"));
		}

		#endregion
		
		#region Private Static Event Handling

		/// <summary>
		/// Registered as the Value change callback, so it runs on every change, including changes
		/// made before the control has loaded.
		/// </summary>
		private static void OnValuePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			var objSource = source as DeviceInfoProgressBar;

			if (null == objSource)
			{
				return;
			}
			double d = (double) e.NewValue;
			objSource.SetProgressBarColor(d);
			objSource.SetProgressBarWidth(d);
		}
		#endregion

		#region Instance Fields

		private readonly SolidColorBrush m_greenBrush;
		private readonly SolidColorBrush m_yellowBrush;
		private readonly SolidColorBrush m_redBrush;
		/// <summary>
		/// Captured only once, in the Loaded handler, so later resizes of the control do not
		/// rescale the bar.
		/// </summary>
		private double m_controlWidth;

		#endregion

		#region Event Handling

		private void DeviceInfoProgressBar_OnLoaded(object sender, RoutedEventArgs e)
		{
			m_controlWidth = ActualWidth;
			SetProgressBarColor(Value);
			SetProgressBarWidth(Value);
		}
		#endregion

		#region Public Methods
		public void SetProgressBarColor(double value)
		{
			// Both thresholds are inclusive: 74.9 gives green, 75 and 89.9 give yellow, and 90 or
			// more gives red.
			if (value >= 90)
			{
				//Set it red
                ui_progressGrid.Background = m_redBrush;
				ui_warning.Visibility = Visibility.Visible;
			}
			else if (value >= 75)
			{
                ui_progressGrid.Background = m_yellowBrush;
                ui_warning.Visibility = Visibility.Visible;
			}
			else
			{
                ui_progressGrid.Background = m_greenBrush;
                ui_warning.Visibility = Visibility.Collapsed;
			}
		}

		public void SetProgressBarWidth(double value)
		{
			//Parent has to provide the width
			double d = (m_controlWidth*value)/100;
			// For example, a width of 200 and a value of 30 gives 60; a negative value clamps to
			// 0.
			ui_progressGrid.Width = d > 0 ? d : 0;
			// Changing IsSupportedDevice alone does not rerun this, so visibility updates only on
			// the next Value change or on Loaded.
			if (IsSupportedDevice)
			{
				// A value of exactly zero hides the whole control.
				Visibility = value.Equals(0) ? Visibility.Collapsed : Visibility.Visible;
			}
			else
			{
				Visibility = Visibility.Collapsed;
			}
		}
		#endregion
	}
}
