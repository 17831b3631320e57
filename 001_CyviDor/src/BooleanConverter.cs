using System;
using System.Globalization;
using Xamarin.Forms;

namespace cyviDor
{
    class BooleanConverter : IValueConverter
    {
        /// <summary>
        /// Null becomes false. Other values go through Convert.ToBoolean in both directions, so an
        /// unconvertible value throws.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && System.Convert.ToBoolean(value, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && System.Convert.ToBoolean(value, culture);
        }
    }
}
