/*
 * Picks the caption for the nickname edit button from two bound bool flags, as a one-way
 * multi-binding converter.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Dorleren.Cartography.MapUpdate.GLib;
using GlobalResources = Dorleren.Cartography.MapUpdate.Client.renu.Properties.Resources;

namespace Dorleren.Cartography.MapUpdate.Client.renu.Converters
{
    public class EditNicknameButtonConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter,
            CultureInfo culture)
        {
            // make sure the values are both bool
            if (values.Length != 2 || values.Any(x => x == DependencyProperty.UnsetValue || ! (x is bool)))
            {
                return targetType.GetDefaultValue();
            }

            // 0 is the value of the isbeingedited flag, 1 is the value of the invalidkey flag
            var isBeingEdited = (bool)values[0];
            var isInvalidKey = (bool)values[1];

            // Editing wins over the key flag: (true, true) and (true, false) both give Cancel.
            // Only when not editing does the invalid-key flag choose between Edit (false) and Save
            // (true).
            if (isBeingEdited)
            {
                return GlobalResources.Cancel;
            }

            if (!isInvalidKey)
            {
                return GlobalResources.EditNicknameButton;
            }

            return GlobalResources.SaveButton;
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
