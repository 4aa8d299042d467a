/*
 * Renders a seven-character day mask as text. All zeros reads "ONCE" and all ones reads
 * "EVERYDAY"; any other mask lists the days whose character is '1', separated by spaces.
 */
using System;
using MvvmCross.Platform.Converters;
using System.Globalization;
using System.Collections.Generic;

namespace AlarmClock.Droid.Converters
{
    public class FrequencySelectedValueConverter : MvxValueConverter <string, string>
    {
        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == "0000000")
            {
                return "ONCE";
            }
            
            if (value == "1111111")
            {
                return "EVERYDAY";
            }
            
            // Position 0 is Sunday and position 6 is Saturday, so "0100010" becomes "MO FR". The
            // value must have at least seven characters or the indexing throws.
            string[] days = { "SU", "MO", "TU", "WE", "TH", "FR", "SA" };
            
            List<string> result = new List<string>();

            for (int index = 0; index < 7; index++)
            {
                if (value[index] == '1')
                {
                    result.Add (days [index]);
                }
            }

            return String.Join(" ", result);
        }
    }
}
