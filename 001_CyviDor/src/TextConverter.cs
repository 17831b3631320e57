/*
 * Turns an order or wait-list status value into localized display text for Xamarin.Forms bindings,
 * choosing the mapping by the converter parameter: LOSN selects order statuses, WLSN wait-list
 * statuses. Values with no mapping, or any other parameter, yield boolean false instead of a
 * string, and converting back always throws.
 */
using Xamarin.Forms;
using System;
using cyviDor.Resources;
using cyviDor.Util;

namespace cyviDor
{
    class TextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {    
            // parameter must be non-null, since Equals is called on it; a binding without a
            // ConverterParameter throws here.
            if (parameter.Equals("LOSN"))
            {
                // Order statuses need a non-null value, as Equals is called on it directly.
                if (value.Equals(UtilConstants.ORDER_STATUS_PLACED))
                    return AppResources.StatusPlaced;
                if (value.Equals(UtilConstants.ORDER_STATUS_INPROGRESS))
                    return AppResources.StatusInprogress;
                if (value.Equals(UtilConstants.ORDER_STATUS_READY))
                    return AppResources.StatusReady;
                if (value.Equals(UtilConstants.ORDER_STATUS_DELIVERING))
                    return AppResources.StatusDelivering;
                if (value.Equals(UtilConstants.ORDER_STATUS_COMPLETE))
                    return AppResources.StatusCompleted;
                if (value.Equals(UtilConstants.ORDER_STATUS_CANCELED))
                    return AppResources.StatusCanceled;
            }
            else if (parameter.Equals("WLSN"))
            {
                // A missing or empty wait-list status counts as placed, e.g. null or an empty
                // string both show WaitListStatusPlaced.
                if (value == null || string.IsNullOrEmpty(value.ToString()))
                    return AppResources.WaitListStatusPlaced;
                if (value.Equals(UtilConstants.STATUS_NOTIFIED_WAITLIST))
                    return AppResources.WaitListStatusNotified;
                if (value.Equals(UtilConstants.STATUS_SEATED_WAITLIST))
                    return AppResources.WaitListStatusSeated;
                if (value.Equals(UtilConstants.STATUS_CANCELLED_WAITLIST))
                    return AppResources.WaitListStatusCanceled;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
