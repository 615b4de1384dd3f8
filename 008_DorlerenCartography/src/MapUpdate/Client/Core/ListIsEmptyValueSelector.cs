/*
 * Returns one bound value when a bound sequence has no items and another when it has at least one.
 * Bindings are ordered list, empty value, not-empty value, which is the order Convert reads them
 * in even though the properties are declared the other way round. Setting any of the three
 * properties rebuilds the child list, and the class serves as its own converter.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Data;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.Core
{
	public class ListIsEmptyValueSelector : MultiBinding, IMultiValueConverter
	{
		public Binding List
		{
			// An unassigned List still yields an empty Binding here, keeping the value slots at
			// indexes 1 and 2.
			get { return m_list ?? new Binding(); }

			set
			{
				m_list = value;

				BuildBindings();
			}
		}

		public Binding NotEmptyValue
		{
			get { return m_notEmptyValue ?? new Binding(); }

			set
			{
				m_notEmptyValue = value;

				BuildBindings();
			}
		}

		public Binding IsEmptyValue
		{
			get { return m_isEmptyValue ?? new Binding(); }

			set
			{
				m_isEmptyValue = value;

				BuildBindings();
			}
		}

		/// <summary>
		/// Protected so the converter cannot be replaced through this type; the constructors set it
		/// to this instance.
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
		/// Null until assigned; ValidateValues then uses the target type's default for that slot
		/// instead of the placeholder binding's result.
		/// </summary>
		private Binding m_list;
		private Binding m_notEmptyValue;
		private Binding m_isEmptyValue;

		public ListIsEmptyValueSelector()
		{
			Converter = this;

			BuildBindings();
		}

		public ListIsEmptyValueSelector( Binding list )
		{
			Converter = this;

			// The List setter already rebuilds the bindings, so the later call only repeats it.
			List = list;

			BuildBindings();
		}

		public object Convert( object[] values, Type targetType,
			object parameter, global::System.Globalization.CultureInfo culture )
		{
			if( !ValidateValues( ref values, targetType, parameter, culture ) )
			{
				return targetType.GetDefaultValue();
			}

			var list = (IEnumerable) ( values[ 0 ] );
			object emptyValue = values[ 1 ];
			object notEmptyValue = values[ 2 ];

			// Only the first MoveNext is called, so emptiness is decided without walking the
			// sequence; a list holding one null item counts as not empty.
			IEnumerator enumerator = list.GetEnumerator();
			if( !enumerator.MoveNext() )
			{
				return emptyValue;
			}

			return notEmptyValue;
		}

		public object[] ConvertBack( object value, Type[] targetTypes,
			object parameter, global::System.Globalization.CultureInfo culture )
		{
			throw new NotSupportedException();
		}

		private void BuildBindings()
		{
			Bindings.Clear();

			Bindings.Add( List );
			Bindings.Add( IsEmptyValue );
			Bindings.Add( NotEmptyValue );
		}

		[SuppressMessage( "Style", "IDE0060:Remove unused parameter", Justification = "Required by the interface" )]
		private bool ValidateValues( ref object[] values, Type targetType,
			object parameter, global::System.Globalization.CultureInfo culture )
		{
			Type localTargetType = targetType;
			object defaultTargetValue = localTargetType.GetDefaultValue();

			object list = values[ 0 ];
			// An unresolved list returns the target type's default from Convert; a null or
			// non-enumerable list is asserted against.
			if( list == DependencyProperty.UnsetValue )
			{
				return false;
			}
			GAssert.IsNotNull( () => list, "List property must not be null." );
			GAssert.IsTrue( () => list.Implements<IEnumerable>(),
				"List property must be bound to an IEnumerable." );

			// Index 1 is the empty value and index 2 the not-empty value, each replaced by the
			// default when unassigned or unresolved.
			if( m_isEmptyValue == null || values[ 1 ] == DependencyProperty.UnsetValue )
			{
				values[ 1 ] = defaultTargetValue;
			}

			if( m_notEmptyValue == null || values[ 2 ] == DependencyProperty.UnsetValue )
			{
				values[ 2 ] = defaultTargetValue;
			}

			return true;
		}
	}
}
