/*
 * Makes the bound text bold when the value is Statut.NOUVELLE and plain for any other status; the
 * value is cast straight to Statut, so null or another type throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using TordaNex.Models;

namespace TordaNex.Converters
{
    public class StatusToFontAttributeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (Statut)value == Statut.NOUVELLE ? FontAttributes.Bold : FontAttributes.None;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
