/*
 * Holds custom format strings for dates, times and time spans; the last two constants each pack
 * several formats into one comma-separated string.
 */
namespace Evmeto.Cherwell.Library.Domain
{
    public class Constants
    {
        public static class Formats
        {
            /// <summary>
            /// This pairs 24-hour HH with the AM/PM designator tt, so an hour of 14 prints as "14"
            /// followed by "PM".
            /// </summary>
            public const string CherwellDateTime = @"MM/dd/yyyy HH:mm:ss tt";
            public const string MicrosoftDateTime = @"yyyy-MM-ddTHH:mm:ss";
            public const string SystemDateTime = @"yyyy-MM-dd HH:mm:ss";
            public const string SystemDate = @"yyyy-MM-dd";
            public const string SystemTime = @"HH:mm:ss";
            /// <summary>
            /// Backslashes escape the space and colons for TimeSpan formatting, giving "3 04:05:06"
            /// for 3 days, 4 hours, 5 minutes and 6 seconds.
            /// </summary>
            public const string SystemTimeSpan = @"d\ hh\:mm\:ss";
            public const string DateFormats = @"yyyy-MM-dd,MM-dd-yyyy,dd/MM/yyyy,dd-MM-yyyy,dd.MM.yyyy";
            public const string TimeFormats = @"HH:mm:ss,hh:mm:ss tt";
        }
    }
}
