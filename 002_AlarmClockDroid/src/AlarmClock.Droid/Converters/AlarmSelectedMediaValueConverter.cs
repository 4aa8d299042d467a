/*
 * Shortens a chosen media name for display. A null or blank name gives a random-media label,
 * chosen from the shared audio alarm index.
 */
using System;
using System.Globalization;
using MvvmCross.Platform.Converters;

using AlarmClock.Droid.Services;

namespace AlarmClock.Droid.Converters
{
    public class AlarmSelectedMediaValueConverter : MvxValueConverter<string, string>
    {
        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
			if (!string.IsNullOrWhiteSpace(value))
			{				
				// Names longer than 15 characters keep 12 characters plus "...", so the output is
				// at most 15 characters.
				return (value.Length > 15) ? string.Format("{0}...", value.Substring(0, 12)) : value;
			}
			else
			{
				return (MyGlobals.selectedAudioAlarmIndex != -1) 
					? "RANDOM VIDEO" 
					: "RANDOM AUDIO";
			}
        }
    }
}
