/*
 * Appends " MIN" to the ToString of any non-null value, so 5 becomes "5 MIN"; null gives an empty
 * string.
 */
using System;
using System.Globalization;

using MvvmCross.Platform.Converters;

namespace AlarmClock.Droid.Converters
{
    public class SnoozeIntervalValueConverter : MvxValueConverter
    {
        public override object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            if (value != null)
            {
                return value.ToString() + " MIN";
            }

            return "";
        }
    }
}
