/*
 * Combines a list of boolean bindings with a logical OR and returns the TrueValue binding's result
 * as soon as any condition is true, otherwise the FalseValue binding's result. The selector is its
 * own converter. BuildBindings orders the children as true value, false value, then the
 * conditions, and Convert and ValidateValues index the values array by that layout. Assigning
 * TrueValue, FalseValue or Conditions, or editing the Conditions collection, rebuilds the child
 * list.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.Core
{
	[ContentProperty( "Conditions" )]
	public class BooleanOrValueSelector : MultiBinding, IMultiValueConverter
	{
		/// <summary>
		/// Conditions
		/// </summary>
		public Collection<BindingBase> Conditions
		{
			get { return m_conditions; }

			set
			{
				// The handler leaves the old collection and joins a fresh copy of the assigned
				// items, so only the copy's later changes trigger a rebuild.
				m_conditions.CollectionChanged -= m_conditions_CollectionChanged;
				m_conditions = new ObservableCollection<BindingBase>( value );
				m_conditions.CollectionChanged += m_conditions_CollectionChanged;

				BuildBindings();
			}
		}

		private ObservableCollection<BindingBase> m_conditions =
			new ObservableCollection<BindingBase>();

		/// <summary>
		/// False
		/// </summary>
		public BindingBase FalseValue
		{
			// An empty Binding stands in when nothing is assigned, keeping the false value at
			// index 1; its result is never used because ValidateValues overwrites it.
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
		/// Hidden as protected so callers of this type cannot point the converter elsewhere; the
		/// constructor sets it to this instance.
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

		private BindingBase m_falseValue;
		private BindingBase m_trueValue;

		public BooleanOrValueSelector()
		{
			m_conditions.CollectionChanged += m_conditions_CollectionChanged;

			Converter = this;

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

			// Returns on the first true condition: values [T, F, false, true, false] stop at index
			// 3 and give T. With all conditions false, or none at all, the false value is
			// returned.
			for( int i = 2; i < values.Length; i++ )
			{
				if( (bool) ( values[ i ] ) )
				{
					return trueValue;
				}
			}

			return falseValue;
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

			m_conditions.ForEach( x => Bindings.Add( x ) );
		}

		private void m_conditions_CollectionChanged( object sender,
			System.Collections.Specialized.NotifyCollectionChangedEventArgs e )
		{
			BuildBindings();
		}

		[SuppressMessage( "Style", "IDE0060:Remove unused parameter", Justification = "Required by the interface" )]
		private bool ValidateValues( ref object[] values, Type targetType,
			object parameter, global::System.Globalization.CultureInfo culture )
		{
			int valueCount = values.Length;

			Type localTargetType = targetType;
			object defaultTargetValue = localTargetType.GetDefaultValue();

			// At least two conditions are expected besides the two result slots; with fewer the
			// method still completes.
			GAssert.IsTrue( () => valueCount >= 4, "Must have at least 2 conditions." );

			// A null field means slot 0 carries the placeholder binding's result, which is dropped
			// for the target type's default, as is any value not yet resolved.
			if( m_trueValue == null || values[ 0 ] == DependencyProperty.UnsetValue )
			{
				values[ 0 ] = defaultTargetValue;
			}

			if( m_falseValue == null || values[ 1 ] == DependencyProperty.UnsetValue )
			{
				values[ 1 ] = defaultTargetValue;
			}

			for( int i = 2; i < values.Length; i++ )
			{
				object value = values[ i ];

				// If any condition has not resolved, Convert returns the target type's default
				// rather than guessing from the others.
				if( value == DependencyProperty.UnsetValue )
				{
					return false;
				}

				GAssert.IsTrue( () => value is bool, "Condition {0} must evaluate to a boolean.", i );
			}

			return true;
		}
	}
}
