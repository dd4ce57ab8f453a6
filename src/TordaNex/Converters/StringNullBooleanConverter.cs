/*
 * Gives true only for a string that holds some non-whitespace text. Null, empty, blank or
 * non-string values give false, so a view shows something only when there is text.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TordaNex.Converters
{
    public class StringNullBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrWhiteSpace(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
