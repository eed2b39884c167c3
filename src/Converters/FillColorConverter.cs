/*
 * Picks a fill color from a bound value's text: any text containing ".png" gives the GrayColor
 * resource, anything else PrimaryColor.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace mPass.Converters
{
    public class FillColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.ToString().Contains(".png") ? (Color)Application.Current.Resources["GrayColor"] : (Color)Application.Current.Resources["PrimaryColor"];
        }

        /// <summary>
        /// Returns the incoming color's text, not an original source value.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.ToString();
        }
    }
}
