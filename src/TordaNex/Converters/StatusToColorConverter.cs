/*
 * Turns a request's Statut into a colour for a binding: NOUVELLE gets one fixed colour and every
 * other status a second; a null or non-Statut value throws at the cast.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using TordaNex.Models;

namespace TordaNex.Converters
{
    public class StatusToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (Statut)value == Statut.NOUVELLE ? Color.FromRgb(0x1C, 0x8F, 0x4F) : Color.FromRgb(0xD3, 0xD3, 0xD3);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
