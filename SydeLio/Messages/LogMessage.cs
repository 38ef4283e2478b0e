/*
 * Holds the details of one write/read exchange as preset strings and counts, and formats them for
 * display. Message puts type, write and read bytes with their lengths, the residual buffer, and
 * read and total times on one line. MessageNL puts each on its own line. WriteLine, ReadLine and
 * StatsLine each give one part. The Type property is not used by any of these formatters.
 */
using System;

namespace SydeLio.Messages
{
    public class LogMessage
    {
        public string Message
        {
            get
            {
                // Any non-null Info, even an empty string, replaces the whole formatted summary.
                if (Info is not null)
                    return Info;

                return $"{MessageType} | Write[{WriteLength}]: {WriteStr}; Read[{ReadLength}]: {ReadStr}; " +
                    $"ResidualBytes[{ResidualCount}]={ResidualBufferStr}  | TR={TimeRead}  - TT={TimeTotal}";
            }
        }

        public string MessageNL
        {
            get
            {
                if (Info is not null)
                    return Info;

                return $"{MessageType}\nWrite[{WriteLength}]: {WriteStr}\nRead[{ReadLength}]: {ReadStr}\n" +
                        $"ResidualBytes[{ResidualCount}]={ResidualBufferStr}\nTR={TimeRead}  - TT={TimeTotal}";
            }
        }

        public string WriteLine
        {
            get => $"W[{WriteLength}]: {WriteStr}";
        }

        public string ReadLine
        {
            get => $"R[{ReadLength}]: {ReadStr}";
        }

        public string StatsLine
        {
            get => $"{MessageType} | TimeRead={TimeRead} | TimeRoundtrip={TimeTotal} | ResidualBytes[{ResidualCount}]={ResidualBufferStr}";
        }

        public string Type { get; set; }
        public string MessageType { get; set; }
        public string WriteStr { get; set; }
        public string ReadStr { get; set; }
        public int ReadLength { get; set; }
        public int WriteLength { get; set; }
        /// <summary>
        /// Both times are stored as strings and printed exactly as given.
        /// </summary>
        public string TimeTotal { get; set; }
        public string TimeRead { get; set; }
        public int ResidualCount { get; set; }
        public string ResidualBufferStr { get; set; }
        public string Info { get; set; }

        public LogMessage()
        {
        }
    }
}
