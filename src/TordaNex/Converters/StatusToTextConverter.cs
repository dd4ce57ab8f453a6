/*
 * Labels a Statut for display: NOUVELLE reads "Nouvelle" and any other value, of which the enum
 * has only TRAITEE, reads "Traitée"; null or non-Statut values throw.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using TordaNex.Models;

namespace TordaNex.Converters
{
    public class StatusToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (Statut)value == Statut.NOUVELLE ? "Nouvelle" : "Traitée";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
