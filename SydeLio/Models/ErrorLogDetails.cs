/*
 * Record of one logged error period for display, with start, end, occurrence count and a
 * background colour.
 */
using System;

namespace SydeLio.Models
{
    public class ErrorLogDetails
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public byte ErrorCode { get; set; }
        /// <summary>
        /// Code 26, for example, shows as "26 (0x1A)".
        /// </summary>
        public string ErrorCodeString => $"{ErrorCode} (0x{ErrorCode:X2})";
        public int Occurrences { get; set; }
        public Xamarin.Forms.Color BgColor { get; set; }
    }
}
