using System;
using Foundation;

namespace Mivoza.Runtime.iOS
{
    /// <summary>
    /// Extension methods.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Converts from an NSDate to a DateTime.
        /// </summary>
        /// <param name="date">Date.</param>
        public static DateTime NSDateToDateTime(this NSDate date)
        {
            // The range is checked before the cast so that out-of-range NSDate values are clamped
            // rather than converted.
            double secondsSinceReferenceDate = date.SecondsSinceReferenceDate;

            // Check DateTime min value.
            if (secondsSinceReferenceDate < -63113904000)
            {
                // Below the DateTime range, the result is clamped to MinValue.
                return DateTime.MinValue;
            }

            // Check DateTime max value.
            if (secondsSinceReferenceDate > 252423993599)
            {
                // Above the DateTime range, the result is clamped to MaxValue.
                return DateTime.MaxValue;
            }

            // If it's within the right range, then do the following assignment.
            return (DateTime)date;
        }

        /// <summary>
        /// Convert a DateTime to a NSDate. If no DateTimeKind kind specified, 
        /// it will default to DateTimeKind.Local.
        /// </summary>
        /// <param name="date"></param>
        public static NSDate DateTimeToNSDate(this DateTime date)
        {
            // Unspecified is treated as Local so the conversion has a defined offset, while Utc
            // and Local values pass through unchanged.
            if (date.Kind == DateTimeKind.Unspecified)
            {
                date = DateTime.SpecifyKind(date, DateTimeKind.Local);
            }
            return (NSDate)date;
        }

        /// <summary>
        /// Convert a DateTime to a NSDate.
        /// </summary>
        /// <param name="date"></param>
        /// <param name="kind">DateTimeKind.</param>
        public static NSDate DateTimeToNSDate(this DateTime date, DateTimeKind kind)
        {
            // Only an Unspecified value takes the given kind, and a value already marked Utc or
            // Local keeps its own kind whatever is passed.
            if (date.Kind == DateTimeKind.Unspecified)
            {
                date = DateTime.SpecifyKind(date, kind);
            }
            return (NSDate)date;
        }
    }
}
