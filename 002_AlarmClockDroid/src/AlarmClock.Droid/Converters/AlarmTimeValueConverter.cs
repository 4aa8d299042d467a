/*
 * Formats an alarm time as 24-hour "HH:mm" or 12-hour "h:mm tt", reading the clock format setting
 * on each conversion.
 */
using System;
using System.Globalization;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;
using AlarmClock.MVVM.Services;

namespace AlarmClock.Droid.Converters
{
    public class AlarmTimeValueConverter : MvxValueConverter<DateTime, string>
    {
        /// <summary>
        /// Resolved when the converter is constructed, so the service must already be registered by
        /// then.
        /// </summary>
        private readonly IClockFormatDataService clockFormatDataService = Mvx.Resolve<IClockFormatDataService>();

        protected override string Convert(DateTime value, Type targetType, object parameter, CultureInfo culture)
        {
            var clockFormat = clockFormatDataService.Get();
            
			// A format whose Id is 0 is always shown as 24-hour.
			if (clockFormat.Id == 0)
				clockFormat.Use24Hour = true;
            
			return string.Format(clockFormat.Use24Hour ? "{0:HH:mm}" : "{0:h:mm tt}", value);
        }
    }
}
