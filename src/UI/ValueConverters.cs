/*
 * Provides one-way WPF converters for bindings. One tests whether an enum value's name equals the
 * converter parameter, one maps that test to Visible or Collapsed, and two combine several boolean
 * bindings into a visibility.
 */
using System;
using System.Linq;
using System.Windows;
using Lantedor.Windows.Data.Converters;

namespace Lantedor.Media.Processor.PrivacyProtector.UI
{

    class SameEnumValueToBooleanConverter : OneWayValueConverter
    {
        public override object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            Enum currentValue = value as Enum;
            if (currentValue != null)
            {
                // Compares names as text, so GridMode.Perspective with parameter "Perspective"
                // gives true.
                return Object.Equals(currentValue.ToString(), parameter?.ToString());
            }

            // A null or non-enum value counts as a match only when no parameter is given.
            return parameter == null;
        }
    }
    class SameEnumValueToVisibilityConverter : OneWayValueConverter
    {
        private static readonly SameEnumValueToBooleanConverter s_visibilityConverter = new SameEnumValueToBooleanConverter();

        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var result = s_visibilityConverter.Convert(value, targetType, parameter, culture);

            if ((bool) result)
            {
                return Visibility.Visible;
            }
        
            return Visibility.Collapsed;
        }
    }

    class AndBooleanMultiValueVisibilityHiddenConverter : OneWayMultiValueConverter
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only boxed true values pass. False, null or any non-bool hides the element, and an
            // empty array shows it.
            if (values.All(v => v is true))
            {
                return Visibility.Visible;
            }

            // Hidden keeps the element's layout space, unlike the Collapsed variant below.
            return Visibility.Hidden;
        }
    }
    class AndBooleanMultiValueVisibilityCollapsedConverter : OneWayMultiValueConverter
    {
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.All(v => v is true))
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }
    }
}
