/*
 * A WPF MultiBinding that acts as its own converter and turns the item count of one bound list
 * into display text. Assigning List puts that binding into Bindings, and WPF then passes the list
 * to Convert as values[0]. Convert counts the items and returns NoneString for zero, the single
 * item's named property (or the number 1) for one, and the count for more. The one-item and
 * many-item results are each passed through a format string when one is set.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using Dorleren.Cartography.MapUpdate.GLib;
using Dorleren.Cartography.MapUpdate.GLib.Testing;

namespace Dorleren.Cartography.MapUpdate.Client.Core
{
    /// <summary>
    /// FYI: This conversion process only works if we <br />
    /// have a installed device. In the situation, where <br />
    /// no device is installed, we use the opportunity <br />
    /// to nullify the property.
    /// </summary>
    public class ListCountFormatSelector : MultiBinding, IMultiValueConverter
    {
        #region Fields

        #region List
        private Binding m_list;
        public Binding List
        {
            // Returns a fresh empty Binding instead of null when nothing is assigned, so
            // BuildBindings never adds null.
            get { return m_list ?? new Binding(); }
            set
            {
                m_list = value;
                // Rebuilding replaces the previous list binding; until List is assigned, Bindings
                // has no entry.
                BuildBindings();
            }
        }
        #endregion

        #region NoneString
        /// <summary>
        /// DefaultValue only informs designers and serializers; the property itself starts as null,
        /// and Convert returns that null for an empty list.
        /// </summary>
        [DefaultValue("")]
        public string NoneString
        {
            get;
            set;
        }
        #endregion

        #region SingleDisplayMemberPath
        [DefaultValue("")]
        public string SingleDisplayMemberPath
        {
            get;
            set;
        }
        #endregion

        #region SingleFormatString
        [DefaultValue("")]
        public string SingleFormatString
        {
            get;
            set;
        }
        #endregion

        #region MultipleFormatString
        [DefaultValue("")]
        public string MultipleFormatString
        {
            get;
            set;
        }
        #endregion

        #region Convert: System.Windows.Data.IMultiValueConverter

        #region Converter
        /// <summary>
        /// Redeclared as protected so code that holds this type cannot replace the converter, which
        /// the constructor sets to the instance itself.
        /// </summary>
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

        public ListCountFormatSelector()
        {
            Converter = this;
        }

        #endregion

        #region Methods

        #region Convert: System.Windows.Data.IMultiValueConverter
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // If ValidateValues rejects the input because the list is unresolved, no counting
            // happens.
            if (!ValidateValues(ref values, targetType, parameter, culture))
            {
                return targetType.GetDefaultValue();
            }

            var items = (IEnumerable)values[0];
            var itemsEnumerator = items.GetEnumerator();

            // Walks the whole sequence to count it, so every conversion enumerates a long list in
            // full.
            var count = 0;
            while (itemsEnumerator.MoveNext())
            {
                ++count;
            }

            switch (count)
            {
                case 0:
                    return NoneString;
                case 1:
                {
                    // Starts as the boxed number 1, which stays the result when no member path is
                    // set or the first item is null.
                    object singleValue = 1;

                    if (!String.IsNullOrEmpty(SingleDisplayMemberPath))
                    {
                        var item = items.Cast<object>().FirstOrDefault();
                        if (item != null)
                        {
                            // GetProperty finds one public property by name, so a dotted path such
                            // as A.B is not followed; a missing property yields null.
                            var propInfo = item.GetType().GetProperty(SingleDisplayMemberPath);
                            singleValue = propInfo == null ? null : propInfo.GetValue(item, null);
                        }
                    }

                    if(!String.IsNullOrEmpty(SingleFormatString))
                    {
                        // Example: format "{0} selected" with path Name, on an item whose Name is
                        // Atlas, gives "Atlas selected"; a null value formats as empty text.
                        return String.Format(SingleFormatString, singleValue);
                    }
                    else
                    {
                        return singleValue;
                    }
                }
                default:
                {
                    if(!String.IsNullOrEmpty(MultipleFormatString))
                    {
                        // Example: 3 items with format "{0} maps" give "3 maps"; without a format
                        // the boxed int 3 is returned.
                        return String.Format(MultipleFormatString, count);
                    }
                    else
                    {
                        return count;
                    }
                }
            }
        }
        #endregion

        #region ConvertBack: System.Windows.Data.IMultiValueConverter
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Conversion runs one way only; a binding that tries to write back gets this
            // exception.
            throw new NotSupportedException();
        }
        #endregion

        private void BuildBindings()
        {
            // Clearing first keeps exactly one entry, however often List is assigned.
            Bindings.Clear();

            Bindings.Add(List);
        }

        /// <summary>
        /// Accepts the values unless the list slot holds DependencyProperty.UnsetValue, which WPF
        /// passes while a binding has no value. The asserts state the precondition that Convert's
        /// cast depends on: a non-null IEnumerable.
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
                return false;
            }

            GAssert.IsNotNull(() => listObject, "List property must not be null.");
            GAssert.IsTrue(() => listObject.Implements<IEnumerable>(), "List property must be bound to an IEnumerable.");

            return true;
        }

        #endregion
    }
}
