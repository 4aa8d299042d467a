/*
 * Picks the seconds-digit image for a one-character digit string, returning the drawable resource
 * from sc00 for "0" up to sc09 for "9".
 */
using System;
using System.Globalization;

using MvvmCross.Platform.Converters;

namespace AlarmClock.Droid.Converters
{
    public class ClockImageSecondsValueConverter : MvxValueConverter<string, int>
    {
        protected override int Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            // This is the fallback for anything other than a single digit from "0" to "9", so
            // "10", "" or "x" show the zero image.
            var returnValue = Resource.Drawable.sc00;
            // Null becomes an empty string first and, like any other unmatched input, keeps sc00.
            switch (value ?? string.Empty)
            {
                case "1":
                    returnValue = Resource.Drawable.sc01;
                    break;
                case "2":
                    returnValue = Resource.Drawable.sc02;
                    break;
                case "3":
                    returnValue = Resource.Drawable.sc03;
                    break;
                case "4":
                    returnValue = Resource.Drawable.sc04;
                    break;
                case "5":
                    returnValue = Resource.Drawable.sc05;
                    break;
                case "6":
                    returnValue = Resource.Drawable.sc06;
                    break;
                case "7":
                    returnValue = Resource.Drawable.sc07;
                    break;
                case "8":
                    returnValue = Resource.Drawable.sc08;
                    break;
                case "9":
                    returnValue = Resource.Drawable.sc09;
                    break;
                case "0":
                    returnValue = Resource.Drawable.sc00;
                    break;
            }
            return returnValue;
        }
    }
}
