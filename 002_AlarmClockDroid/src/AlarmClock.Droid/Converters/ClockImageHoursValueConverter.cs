/*
 * Maps one clock digit, given as a string, to the drawable resource of that digit's hour image,
 * from hr00 for "0" to hr09 for "9".
 */
using System;
using System.Globalization;

using MvvmCross.Platform.Converters;

namespace AlarmClock.Droid.Converters
{
    public class ClockImageHoursValueConverter : MvxValueConverter<string, int>
    {
        protected override int Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            // This default is shown for anything that is not exactly one digit from "0" to "9",
            // such as "12", "" or "a".
            var returnValue = Resource.Drawable.hr00;
            // Null is replaced with an empty string before matching, so it also falls back to
            // hr00.
            switch (value ?? string.Empty)
            {
                case "1":
                    returnValue = Resource.Drawable.hr01;
                    break;
                case "2":
                    returnValue = Resource.Drawable.hr02;
                    break;
                case "3":
                    returnValue = Resource.Drawable.hr03;
                    break;
                case "4":
                    returnValue = Resource.Drawable.hr04;
                    break;
                case "5":
                    returnValue = Resource.Drawable.hr05;
                    break;
                case "6":
                    returnValue = Resource.Drawable.hr06;
                    break;
                case "7":
                    returnValue = Resource.Drawable.hr07;
                    break;
                case "8":
                    returnValue = Resource.Drawable.hr08;
                    break;
                case "9":
                    returnValue = Resource.Drawable.hr09;
                    break;
                case "0":
                    returnValue = Resource.Drawable.hr00;
                    break;
            }
            return returnValue;
        }
    }
}
