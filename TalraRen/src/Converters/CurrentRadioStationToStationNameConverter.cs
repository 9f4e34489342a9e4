/*
 * Xamarin.Forms value converter that maps a bound RadioStation to its display name, in one
 * direction only.
 */
using System;
using System.Globalization;
using TalraRen.Models;
using Xamarin.Forms;

namespace TalraRen.Converters
{
    public class CurrentRadioStationToStationNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a RadioStation, null included, yields an empty string instead
            // of null.
            return value is RadioStation station ? station.StationName : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Throws on reverse conversion, so bindings using this converter must stay one-way.
            throw new NotImplementedException();
        }
    }
}
