using System;

namespace NCrontab.PCL
{
    /// <summary>
    /// A visitor delegate that is called back for each process item found in the composite crontab field.
    /// </summary>
    public delegate ExceptionProvider CrontabFieldAccumulator(int start, int end, int interval, ExceptionHandler onError);

    /// <summary>
    /// The kind of a crontab field.
    /// </summary>
    public enum CrontabFieldKind
    {
        /// <summary>
        /// Values follow the five-field crontab column order, minute first and day of week last.
        /// </summary>
        Minute = 0,

        Hour = 1,

        /// <summary>
        /// Day is the day of the month, a separate field from DayOfWeek.
        /// </summary>
        Day = 2,

        Month = 3,

        DayOfWeek = 4,
    }

    /// <summary>
    /// A callback delegate used when the next occurence of a crontab schedule needs to be calculated.
    /// </summary>
    /// <param name="e"> The User-thrown exception that is propagated</param>
    public delegate void ExceptionHandler(Exception e);

    /// <summary>
    /// A callback that generates an exception when the next occurence of a crontab schedule needs to be determined.
    /// </summary>
    /// <returns> User exception to propagate</returns>
    public delegate Exception ExceptionProvider();

    /// <summary>
    /// A single unit crontab field that must be matched during time analysis.
    /// e.g. Minute, Hour etc.
    /// </summary>
    public interface ICrontabField
    {
        /// <summary>
        /// Gets the first matcher of this field.
        /// </summary>
        int GetFirst();

        /// <summary>
        /// Gets the next match given the given start point.
        /// </summary>
        /// <param name="start">The integer start of search</param>
        /// <returns>An integer matching this crontab field index. </returns>
        int Next(int start);

        /// <summary>
        /// Indicates whether the given value is contained within this field.
        /// </summary>
        /// <param name="value">Integer value to search for</param>
        bool Contains(int value);
    }
}
