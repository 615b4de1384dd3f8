/*
 * Builds the status text for an operation from its phase and its barrier flags, for a two-value
 * multi-binding. Convert checks the inputs and hands them to the static GetString, which callers
 * can also use directly. Final phases win first, then any barrier the operation waits on, then the
 * phase itself. All texts come from the Resources strings.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using Dorleren.Cartography.MapUpdate.GLib.Testing;
using Dorleren.Cartography.MapUpdate.Client.Core.Operation;
using Dorleren.Cartography.MapUpdate.Client.Core.Properties;

namespace Dorleren.Cartography.MapUpdate.Client.Core.Converters
{
	public class PhaseAndBarriersToStringConverter : IMultiValueConverter
	{
		public static PhaseAndBarriersToStringConverter Instance
		{
			get
			{
				return s_instance;
			}
		}

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			GAssert.ArgumentIsNotNull(() => values, "values");
			// The GAssert checks state that exactly two values are expected, the phase first and
			// the barriers second.
			GAssert.IsTrue(() => (values.Length == 2), "Must have two binding parameters.");
			// While either binding is unset, the label is an empty string rather than a default
			// value.
			if ((values[0] == System.Windows.DependencyProperty.UnsetValue) || (values[1] == System.Windows.DependencyProperty.UnsetValue))
			{
				return string.Empty;
			}

			GAssert.IsTrue(() => (values[0] is OperationPhase), "First binding parameter must be an OperationPhase.");
			GAssert.IsTrue(() => (values[1] is OperationBarrier), "Second binding parameter must be an OperationBarrier.");

			return GetString((OperationPhase)values[0], (OperationBarrier)values[1]);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		public static string GetString(OperationPhase phase, OperationBarrier barriers)
		{
			if (phase == OperationPhase.Succeeded)
			{
				return Resources.Done;
			}

			if (phase == OperationPhase.Failed)
			{
				return Resources.Error;
			}

			// Barriers are tested in a fixed order, so when several flags are set the first one
			// listed wins. For example, WaitingForDownload together with WaitingForDevice shows
			// Downloading.
			if (barriers.HasFlag(OperationBarrier.WaitingForDownload))
			{
				return Resources.Downloading;
			}

			if (barriers.HasFlag(OperationBarrier.WaitingForBuild))
			{
				return Resources.Building;
			}

			if (barriers.HasFlag(OperationBarrier.WaitingForDevice))
			{
				return Resources.WaitingForDevice;
			}

			if (barriers.HasFlag(OperationBarrier.WaitingForUserInput))
			{
				return Resources.Configuring;
			}

			if (barriers.HasFlag(OperationBarrier.WaitingForUserRestart))
			{
				return Resources.Finalizing;
			}

			// With no barrier set, the phase decides. NotStarted and Canceled both read as waiting
			// for others, and any phase not listed falls through to the empty string.
			switch (phase)
			{
				case OperationPhase.NotStarted:
				case OperationPhase.Canceled:
					return Resources.WaitingForOthers;
				case OperationPhase.Preparing:
				case OperationPhase.Activating:
					return Resources.Configuring;
				case OperationPhase.Copying:
					return Resources.Installing;
				case OperationPhase.Backup:
					return Resources.BackingUp;
				case OperationPhase.Finalizing:
					return Resources.Finalizing;
			}

			return String.Empty;
		}

		private static readonly PhaseAndBarriersToStringConverter s_instance = new PhaseAndBarriersToStringConverter();
	}
}
