/*
 * Gives the three-letter English weekday abbreviation for a date and ignores the culture argument.
 */
using System;
using System.Globalization;

using MvvmCross.Platform.Converters;

namespace AlarmClock.Droid.Converters
{
    public class DateToDayOfWeekValueConverter : MvxValueConverter<DateTime, string>
    {
        protected override string Convert(DateTime value, Type targetType, object parameter, CultureInfo culture)
        {
            // There is no default-date check here. default(DateTime), 1 January of year 1, falls
            // on a Monday and shows "MON", while the day and month converters return empty for it.
            switch (value.DayOfWeek)
            {
                case DayOfWeek.Friday:
                    return "FRI";
                case DayOfWeek.Monday:
                    return "MON";
                case DayOfWeek.Saturday:
                    return "SAT";
                case DayOfWeek.Sunday:
                    return "SUN";
                case DayOfWeek.Thursday:
                    return "THU";
                case DayOfWeek.Tuesday:
                    return "TUE";
                case DayOfWeek.Wednesday:
                    return "WED";
                default:
                    return string.Empty;
            }
        }
    }
}
