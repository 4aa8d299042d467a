/*
 * Formats a date's day of month as two digits, so the 3rd gives "03"; the default DateTime gives
 * an empty string.
 */
using System;
using System.Globalization;

using MvvmCross.Platform.Converters;

namespace AlarmClock.Droid.Converters
{
    public class DateToDayOfMonthValueConverter : MvxValueConverter<DateTime, string>
    {
        protected override string Convert(DateTime value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value == default(DateTime)) ? "" : value.Day.ToString("D2");
        }
    }
}
