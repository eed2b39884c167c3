/*
 * Binding converter that returns true when the bound value's text contains ".png", such as a
 * thumbnail path written by Helper. Null gives false, and it converts one way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace mPass.Converters
{
    public class InageVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value?.ToString().Contains(".png") ?? false;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
