// Stand-in for the maker's WPF library (Lantedor.Windows.Data.Converters): bases of the one-way value converters.
// Only the members that the plug-in uses, written from its calls.
using System;
using System.Globalization;
using System.Windows.Data;

namespace Lantedor.Windows.Data.Converters
{
    /// <summary>
    /// A value converter that only converts to the target.
    /// </summary>
    public abstract class OneWayValueConverter : IValueConverter
    {
        /// <inheritdoc />
        public abstract Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture);

        /// <summary>Not supported.</summary>
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A multi-value converter that only converts to the target.
    /// </summary>
    public abstract class OneWayMultiValueConverter : IMultiValueConverter
    {
        /// <inheritdoc />
        public abstract Object Convert(Object[] values, Type targetType, Object parameter, CultureInfo culture);

        /// <summary>Not supported.</summary>
        public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
