/*
 * A WPF MultiBinding that acts as its own converter and picks one of three bound values by how
 * many items a bound list holds. The constructor and every setter rebuild Bindings in a fixed
 * order: list, then none, single and multiple values. Convert therefore receives them as values[0]
 * to values[3]. ValidateValues replaces unbound or unresolved value slots with
 * targetType.GetDefaultValue(). Convert then returns the slot that matches zero, one, or two or
 * more items.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Collections;
using System.Globalization;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    /// <remarks>
    /// FYI: This conversion process only works if we have a installed device. In the situation,
    /// where no device is installed, we use the opportunity to nullify the property.
    /// </remarks>
    public class ListCountValueSelector : MultiBinding, IMultiValueConverter
    {
        #region Fields

        #region List
        private Binding m_list;
        public Binding List
        {
            // A fresh empty Binding stands in when nothing is assigned, so all four slots always
            // exist and keep their indexes.
            get { return m_list ?? new Binding(); }
            set
            {
                m_list = value;
                BuildBindings();
            }
        }
        #endregion

        #region NoneValue
        private Binding m_noneValue;
        public Binding NoneValue
        {
            get { return m_noneValue ?? new Binding(); }
            set
            {
                m_noneValue = value;
                // Every setter rebuilds all four bindings, which keeps their order, and so the
                // indexes Convert relies on, fixed.
                BuildBindings();
            }
        }
        #endregion

        #region SingleValue
        private Binding m_singleValue;
        public Binding SingleValue
        {
            get { return m_singleValue ?? new Binding(); }
            set
            {
                m_singleValue = value;
                BuildBindings();
            }
        }
        #endregion

        #region MultipleValue
        private Binding m_multipleValue;
        public Binding MultipleValue
        {
            get { return m_multipleValue ?? new Binding(); }
            set
            {
                m_multipleValue = value;
                BuildBindings();
            }
        }
        #endregion

        #region Convert: System.Windows.Data.IMultiValueConverter
        
        #region Converter
        protected new IMultiValueConverter Converter
        {
            get { return base.Converter; }
            set { base.Converter = value; }
        }
        #endregion

        #region ConverterCulture
        protected new CultureInfo ConverterCulture
        {
            get { return base.ConverterCulture; }
            set { base.ConverterCulture = value; }
        }
        #endregion

        #region ConverterParameter
        protected new object ConverterParameter
        {
            get { return base.ConverterParameter; }
            set { base.ConverterParameter = value; }
        }
        #endregion

        #endregion

        #endregion

        #region Constructor

        public ListCountValueSelector()
        {
            Converter = this;
            // Called here too, so the four slots exist even if no property is ever assigned.
            BuildBindings();
        }

        #endregion

        #region Methods

        #region Convert: System.Windows.Data.IMultiValueConverter
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (!ValidateValues(ref values, targetType, parameter, culture))
            {
                return targetType.GetDefaultValue();
            }
            
            var items = (IEnumerable)values[0];
            var itemsEnumerator = items.GetEnumerator();

            var countCache = 0;
            // Counting stops at 2 because every larger count selects the same slot, so long lists
            // are not walked in full. Example: 5 items give countCache 2 and return values[3]; 1
            // item returns values[2]; an empty list returns values[1].
            while (countCache < 2 && itemsEnumerator.MoveNext())
            {
                ++countCache;
            }

            return values[countCache + 1];
        }
        #endregion

        #region ConvertBack: System.Windows.Data.IMultiValueConverter
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion

        private void BuildBindings()
        {
            // Clearing first keeps exactly four entries after repeated assignments.
            Bindings.Clear();

            Bindings.Add(List);
            Bindings.Add(NoneValue);
            Bindings.Add(SingleValue);
            Bindings.Add(MultipleValue);
        }

        /// <summary>
        /// Changes the caller's array through ref, so Convert reads the substituted values.
        /// </summary>
        bool ValidateValues(ref object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var defaultValue = targetType.GetDefaultValue();
            var listObject = values[0];

            // Special case: This conversion process only works if we
            // have a installed device. In the situation, where no device is installed,
            // we use the opportunity to nullify the property.
            if (listObject == DependencyProperty.UnsetValue)
            {
                // An unset list slot means there is no list yet, and Convert skips selection
                // entirely.
                return false;
            }

            GAssert.IsNotNull(() => listObject, "List property must not be null.");
            GAssert.IsTrue(() => listObject.Implements<IEnumerable>(), "List property must be bound to an IEnumerable.");

            // The 'xxxValue' objects may not be set. In the case where we didn't bind anything use the
            // the default value. But note that we'll base our return value based on index, not the
            // value.
            if (m_noneValue == null || values[1] == DependencyProperty.UnsetValue)
            {
                // Tests the backing field rather than the property because the getter never
                // returns null. An unassigned slot still holds a placeholder binding, and its
                // value is overwritten here.
                values[1] = defaultValue;
            }
            if (m_singleValue == null || values[2] == DependencyProperty.UnsetValue)
            {
                values[2] = defaultValue;
            }
            if (m_multipleValue == null || values[3] == DependencyProperty.UnsetValue)
            {
                values[3] = defaultValue;
            }

            return true;
        }

        #endregion
    }
}
