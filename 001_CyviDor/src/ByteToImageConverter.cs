using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace cyviDor
{
    class ByteToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, a non-byte array, or an empty array gives no image.
            if (!(value is byte[] bytes) || bytes.Length == 0)
                return null;

            // The factory opens a new stream over the same array each time the image source is
            // read.
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
