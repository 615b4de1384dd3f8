/*
 * Chooses between two bound values from a single boolean Condition binding. The selector is its
 * own converter. BuildBindings orders the children as true value, false value, condition, and
 * Convert reads values[0], values[1] and values[2] by those positions. Setting any of the three
 * properties rebuilds that list.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Data;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.Core
{
	public class BooleanValueSelector : MultiBinding, IMultiValueConverter
	{
		/// <summary>
		/// Condition
		/// </summary>
		public Binding Condition
		{
			get { return m_condition ?? new Binding(); }

			set
			{
				m_condition = value;

				BuildBindings();
			}
		}

		/// <summary>
		/// False
		/// </summary>
		public BindingBase FalseValue
		{
			get { return m_falseValue ?? new Binding(); }

			set
			{
				m_falseValue = value;

				BuildBindings();
			}
		}

		/// <summary>
		/// True
		/// </summary>
		public BindingBase TrueValue
		{
			get { return m_trueValue ?? new Binding(); }

			set
			{
				m_trueValue = value;

				BuildBindings();
			}
		}

		/// <summary>
		/// Protected so the converter cannot be replaced through this type; both constructors set
		/// it to this instance.
		/// </summary>
		protected new IMultiValueConverter Converter
		{
			get { return base.Converter; }

			set { base.Converter = value; }
		}

		protected new global::System.Globalization.CultureInfo ConverterCulture
		{
			get { return base.ConverterCulture; }

			set { base.ConverterCulture = value; }
		}

		protected new object ConverterParameter
		{
			get { return base.ConverterParameter; }

			set { base.ConverterParameter = value; }
		}

		/// <summary>
		/// Each field stays null until assigned; ValidateValues treats a null value field as a
		/// request for the target type's default.
		/// </summary>
		private Binding m_condition;
		private BindingBase m_falseValue;
		private BindingBase m_trueValue;

		public BooleanValueSelector()
		{
			Converter = this;

			BuildBindings();
		}

		public BooleanValueSelector( Binding condition )
		{
			Converter = this;

			// The Condition setter already rebuilds the bindings, so the following call repeats
			// that work.
			Condition = condition;
			BuildBindings();
		}

		public object Convert( object[] values, Type targetType,
			object parameter, global::System.Globalization.CultureInfo culture )
		{
			if( !ValidateValues( ref values, targetType, parameter, culture ) )
			{
				return targetType.GetDefaultValue();
			}

			object trueValue = values[ 0 ];
			object falseValue = values[ 1 ];

			// values [T, F, false] give F; with true they give T.
			var condition = (bool) ( values[ 2 ] );
			if( !condition )
			{
				return falseValue;
			}

			return trueValue;
		}

		public object[] ConvertBack( object value, Type[] targetTypes,
			object parameter, global::System.Globalization.CultureInfo culture )
		{
			throw new NotSupportedException();
		}

		private void BuildBindings()
		{
			Bindings.Clear();

			Bindings.Add( TrueValue );
			Bindings.Add( FalseValue );
			Bindings.Add( Condition );
		}

		[SuppressMessage( "Style", "IDE0060:Remove unused parameter", Justification = "Required by the interface" )]
		private bool ValidateValues( ref object[] values, Type targetType,
			object parameter, global::System.Globalization.CultureInfo culture )
		{
			Type localTargetType = targetType;
			object defaultTargetValue = localTargetType.GetDefaultValue();

			// The condition is checked first, so an unresolved condition returns the target type's
			// default before either value slot is examined.
			object condition = values[ 2 ];
			if( condition == DependencyProperty.UnsetValue )
			{
				return false;
			}
			GAssert.IsTrue( () => condition is bool, "Condition must evaluate to a boolean." );

			// With no TrueValue assigned, slot 0 holds the placeholder binding's result, which is
			// replaced by the target type's default.
			if( m_trueValue == null || values[ 0 ] == DependencyProperty.UnsetValue )
			{
				values[ 0 ] = defaultTargetValue;
			}

			if( m_falseValue == null || values[ 1 ] == DependencyProperty.UnsetValue )
			{
				values[ 1 ] = defaultTargetValue;
			}

			return true;
		}
	}
}
