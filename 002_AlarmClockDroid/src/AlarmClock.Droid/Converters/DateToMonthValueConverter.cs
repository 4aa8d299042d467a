/*
 * Gives the three-letter English abbreviation of a date's month and ignores the culture argument;
 * an unset date gives an empty string.
 */
using System;
using System.Globalization;

using MvvmCross.Platform.Converters;

namespace AlarmClock.Droid.Converters
{
    public class DateToMonthValueConverter : MvxValueConverter<DateTime, string>
    {
        protected override string Convert(DateTime value, Type targetType, object parameter, CultureInfo culture)
        {
            // Stays empty when the date is default(DateTime), as the day-of-month converter does,
            // so an unset date leaves both fields blank.
            string monthString = string.Empty;
            if (value != default(DateTime))
            {
                // DateTime.Month is always between 1 and 12, so exactly one case assigns the
                // label; for example, 5 March gives "MAR".
                switch (value.Month)
                {
                    case 1:
                        monthString = "JAN";
                        break;
                    case 2:
                        monthString = "FEB";
                        break;
                    case 3:
                        monthString = "MAR";
                        break;
                    case 4:
                        monthString = "APR";
                        break;
                    case 5:
                        monthString = "MAY";
                        break;
                    case 6:
                        monthString = "JUN";
                        break;
                    case 7:
                        monthString = "JUL";
                        break;
                    case 8:
                        monthString = "AUG";
                        break;
                    case 9:
                        monthString = "SEP";
                        break;
                    case 10:
                        monthString = "OCT";
                        break;
                    case 11:
                        monthString = "NOV";
                        break;
                    case 12:
                        monthString = "DEC";
                        break;
                }
            }
            return monthString;
        }
    }
}
