/*
 * Maps "AM" or "PM" to the drawable id of the matching lit indicator image.
 */
using System;
using System.Globalization;
using MvvmCross.Platform.Converters;

namespace AlarmClock.Droid.Converters
{
    public class ClockAmPmValueConverter : MvxValueConverter<string, int>
    {
        protected override int Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other value, null included, keeps the unlit AM image; in a C# switch a null
            // string matches no case.
            int returnVal = Resource.Drawable.c_am_off_gray;
            switch (value)
            {
                case "AM":
                    returnVal = Resource.Drawable.c_am_on_gray;
                    break;
                case "PM":
                    returnVal = Resource.Drawable.c_pm_on_gray;
                    break;
            }
            return returnVal;
        }
    }
}
