/*
 * Returns one bound value when all bound objects are equal and another otherwise. Bindings are
 * ordered IsEqualValue, NotEqualValue, then each entry of Objects, and Convert compares every
 * object from index 3 on against the one at index 2. The selector is its own converter. Setting
 * the properties or the Objects collection rebuilds the list, and so do edits to the collection,
 * through its change event.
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
	[ContentProperty( "Objects" )]
	public class ObjectsEqualValueSelector : MultiBinding, IMultiValueConverter
	{
		public Collection<BindingBase> Objects
		{
			get { return m_objects; }

			set
			{
				// The handler leaves the old collection and joins a new copy of the assigned
				// items, so edits to the passed-in collection are not seen.
				m_objects.CollectionChanged -= m_objects_CollectionChanged;
				m_objects = new ObservableCollection<BindingBase>( value );
				m_objects.CollectionChanged += m_objects_CollectionChanged;

				BuildBindings();
			}
		}

		private ObservableCollection<BindingBase> m_objects =
			new ObservableCollection<BindingBase>();

		public BindingBase NotEqualValue
		{
			get { return m_notEqualValue ?? new Binding(); }

			set
			{
				m_notEqualValue = value;

				BuildBindings();
			}
		}

		public BindingBase IsEqualValue
		{
			get { return m_isEqualValue ?? new Binding(); }

			set
			{
				m_isEqualValue = value;

				BuildBindings();
			}
		}

		/// <summary>
		/// Protected so the converter cannot be swapped through this type; the constructor sets it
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

		private BindingBase m_notEqualValue;
		private BindingBase m_isEqualValue;

		public ObjectsEqualValueSelector()
		{
			m_objects.CollectionChanged += m_objects_CollectionChanged;

			Converter = this;

			BuildBindings();
		}

		/// <summary>
		/// Convert
		/// </summary>
		public object Convert( object[] values, Type targetType,
			object parameter, global::System.Globalization.CultureInfo culture )
		{
			if( !ValidateValues( ref values, targetType, parameter, culture ) )
			{
				return targetType.GetDefaultValue();
			}

			object trueValue = values[ 0 ];
			object falseValue = values[ 1 ];

			// Comparison uses the first object's Equals, so a null first object matches only
			// nulls, and a boxed int 5 does not equal a boxed long 5. Example: [E, N, 5, 5, 6]
			// returns N at index 4, while [E, N, 5, 5] returns E.
			for( int i = 3; i < values.Length; i++ )
			{
				if( values[ 2 ] == null )
				{
					if( values[ i ] != null )
					{
						return falseValue;
					}
				}
				else if( !values[ 2 ].Equals( values[ i ] ) )
				{
					// if one fails, we are done
					return falseValue;
				}
			}

			// Also reached with a single object, since there is nothing to compare it against.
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

			Bindings.Add( IsEqualValue );
			Bindings.Add( NotEqualValue );

			m_objects.ForEach( x => Bindings.Add( x ) );
		}

		private void m_objects_CollectionChanged( object sender,
			global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e )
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

			// Four values means the two result slots plus at least two objects; the code still
			// runs with fewer.
			GAssert.IsTrue( () => valueCount >= 4,
				"Must have at least 2 objects to compare." );

			// A null field means slot 0 holds the placeholder binding's result, so it is replaced
			// by the target type's default, as is an unresolved value.
			if( m_isEqualValue == null || values[ 0 ] == DependencyProperty.UnsetValue )
			{
				values[ 0 ] = defaultTargetValue;
			}
			if( m_notEqualValue == null || values[ 1 ] == DependencyProperty.UnsetValue )
			{
				values[ 1 ] = defaultTargetValue;
			}

			// Any object still unresolved makes Convert return the target type's default instead
			// of comparing.
			for( int i = 2; i < values.Length; i++ )
			{
				if( values[ i ] == DependencyProperty.UnsetValue )
				{
					return false;
				}
			}

			return true;
		}
	}
}
