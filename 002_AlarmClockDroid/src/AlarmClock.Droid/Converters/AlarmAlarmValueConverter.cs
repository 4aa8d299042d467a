/*
 * Turns a boolean into the alarm and reminder labels, bracketing the word when the value is true.
 */
using System;
using System.Globalization;
using MvvmCross.Platform.Converters;

namespace AlarmClock.Droid.Converters
{
    public class AlarmIsAlarmValueConverter : MvxValueConverter<bool, string>
    {
        protected override string Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            // True gives "[ALARM]" and false gives "ALARM"; the format call only copies the chosen
            // text.
            return string.Format("{0}", value ? "[ALARM]" : "ALARM");
        }
    }

	public class AlarmIsReminderValueConverter : MvxValueConverter<bool, string>
    {
        protected override string Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Format("{0}", value ? "[REMINDER]" : "REMINDER");
        }
    }
}
