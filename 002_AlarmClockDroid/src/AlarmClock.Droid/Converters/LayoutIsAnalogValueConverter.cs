/*
 * Labels the analog layout option, showing "[ANALOG]" when the value is true and plain "ANALOG"
 * otherwise.
 */
using System;
using System.Globalization;

using MvvmCross.Platform.Converters;

namespace AlarmClock.Droid.Converters
{
    public class LayoutIsAnalogValueConverter : MvxValueConverter<bool, string>
    {
        protected override string Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
			return value ? "[ANALOG]" : "ANALOG";
        }
    }
}
