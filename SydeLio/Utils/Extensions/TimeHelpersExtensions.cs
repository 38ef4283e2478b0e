/*
 * Extension methods that turn DateTime and TimeSpan values into short display strings. The date
 * formatters use the current UI culture's month and day names, and abbreviate the full month name
 * inside the culture's month-day pattern. The TimeSpan formatters each show only the two largest
 * units, and differ in padding, separators and when they drop the smaller unit.
 */
using System;
using System.Globalization;

namespace SydeLio.Utils.Extensions
{
    public static class TimeHelpersExtensions
    {
        public static string ToMMMDDYYYY(this DateTime inputValue)
        {
            var ci = CultureInfo.CurrentUICulture;
            var abbMonthNames = ci.DateTimeFormat.AbbreviatedMonthNames;
            var fullMonthNames = ci.DateTimeFormat.MonthNames;

            // The culture's "M" pattern spells the month out in full, and the Replace swaps in the
            // abbreviation, so a full "March" becomes "Mar". The year is then appended after a
            // space.
            var monthAndDay = inputValue.ToString("M", ci).Replace(fullMonthNames[inputValue.Month - 1], abbMonthNames[inputValue.Month - 1]);

            return string.Format("{0} {1}", monthAndDay, inputValue.Year);
        }

        public static string ToSmartShortDate(this DateTime inputValue)
        {
            string result;
            var ci = CultureInfo.CurrentUICulture;
            var abbMonthNames = ci.DateTimeFormat.AbbreviatedMonthNames;
            var fullMonthNames = ci.DateTimeFormat.MonthNames;
            var dtfi = DateTimeFormatInfo.CurrentInfo;
            // The calendar, CalendarWeekRule, FirstDayOfWeek and the "t" pattern come from
            // CurrentCulture, while the month and day names come from CurrentUICulture.
            var cal = dtfi.Calendar;

            // Now is read once, so every tier below compares against the same moment.
            var today = DateTime.Now;

            // Tiers run from most to least recent. The same calendar day shows the short time, the
            // same week of the same year shows the weekday name, the same year shows the
            // abbreviated month and day, and anything older also gets the year.
            if(inputValue.Year == today.Year && inputValue.Month == today.Month && inputValue.Day == today.Day)
            {
                // Today
                result = inputValue.ToString("t");
            }
            else if (inputValue.Year == today.Year && cal.GetWeekOfYear(inputValue, dtfi.CalendarWeekRule, dtfi.FirstDayOfWeek) == cal.GetWeekOfYear(today, dtfi.CalendarWeekRule, dtfi.FirstDayOfWeek))
            {
                // Use culture's "Name of Day"
                result = ci.DateTimeFormat.DayNames[(int)inputValue.DayOfWeek];
            }
            else if (inputValue.Year == today.Year)
            {
                // Culture date short format, do not include year
                result = inputValue.ToString("M", ci).Replace(fullMonthNames[inputValue.Month - 1], abbMonthNames[inputValue.Month - 1]);
            }
            else
            {
                // The same abbreviation step as ToMMMDDYYYY, inlined here.
                var monthAndDay = inputValue.ToString("M", ci).Replace(fullMonthNames[inputValue.Month - 1], abbMonthNames[inputValue.Month - 1]);
                // Culture date format "Mmm, DD YYYY"
                result = string.Format("{0} {1}", monthAndDay, inputValue.Year);
            }

            return result;
        }

        public static string ToPrettyFormat(this TimeSpan span)
        {

            // Shows the two largest non-zero units and discards the rest. So 1 day 5 h 30 min
            // gives "01:05", 2 h 3 min gives "02:03", and 45 s gives "00:45". The result does not
            // say which units are shown.
            if (span == TimeSpan.Zero) return "00:00";

            if (span.Days > 0)
                return string.Format("{0:00}:{1:00}", span.Days, span.Hours);

            if (span.Hours > 0)
                return string.Format("{0:00}:{1:00}", span.Hours, span.Minutes);

            return string.Format("{0:00}:{1:00}",
              span.Minutes, span.Seconds);
        }

        /// <summary>
        /// Up to 10 of the top unit still shows the next unit, and more than 10 shows the top unit
        /// alone. So 3 h 5 min gives "3h 5m", 12 h 30 min gives "12h", and 45 s gives "0m 45s".
        /// </summary>
        public static string ToPrettyFormat2(this TimeSpan span)
        {

            if (span == TimeSpan.Zero) return "0s";

            if (span.Days > 0)
            {
                if(span.Days <= 10)
                {
                    return string.Format("{0}d {1}h", span.Days, span.Hours);
                }
                else
                {
                    return string.Format("{0}d", span.Days);
                }

            }

            if (span.Hours > 0)
            {
                if(span.Hours <= 10)
                {
                    return string.Format("{0}h {1}m", span.Hours, span.Minutes);
                }
                else
                {
                    return string.Format("{0}h", span.Hours);
                }
            }

            if(span.Minutes <= 10)
            {
                return string.Format("{0}m {1}s", span.Minutes, span.Seconds);
            }
            else
            {
                return string.Format("{0}m", span.Minutes);
            }

            
        }

        /// <summary>
        /// The first field is padded with spaces to width 2 instead of zeros, so 5 min 7 s gives "
        /// 5:07" and keeps columns aligned.
        /// </summary>
        public static string ToPrettyFormat3(this TimeSpan span)
        {

            if (span == TimeSpan.Zero) return " 0:00";

            if (span.Days > 0)
                return string.Format("{0,2}:{1:00}", span.Days, span.Hours);

            if (span.Hours > 0)
                return string.Format("{0,2}:{1:00}", span.Hours  , span.Minutes);

            return string.Format("{0,2}:{1:00}",
              span.Minutes, span.Seconds);
        }

        /// <summary>
        /// Always shows two labelled units, except below one minute: 2 h 3 min gives "2h 3m", and
        /// 45 s gives "45s".
        /// </summary>
        public static string ToPrettyFormat4(this TimeSpan span)
        {

            if (span == TimeSpan.Zero) return "0s";

            if (span.Days > 0)
                return string.Format("{0:0}d {1:0}h", span.Days, span.Hours);

            if (span.Hours > 0)
                return string.Format("{0:0}h {1:0}m", span.Hours, span.Minutes);

            if (span.Minutes > 0)
                return string.Format("{0:0}m {1:0}s", span.Minutes, span.Seconds);
            
            return string.Format("{0:0}s", span.Seconds);
        }
    }
}
