/*
 * Binding converter that negates a boolean in both directions, mapping a null source value to
 * false so it displays as true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TripUpload.Custom_Classes
{
    public class NotConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)

            {

                value = false; // stop exception

            }

            return !(bool)value;

        }



        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Unlike Convert, this does not turn a null value into false before the cast.
            return !(bool)value;

        }
    }
}
