/*
 * Turns the bound text into up to two uppercase initials through ShortCode. Null stays null, and
 * ConvertBack is not supported.
 */
using System;
using System.Globalization;
using mPassCore.Helpers;
using Xamarin.Forms;

namespace mPass.Converters
{
    public class ShortCodeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value?.ToString().ShortCode();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
