using System.Globalization;
using System.Text.RegularExpressions;

namespace BackItUp.Network.Common
{
    /// <summary>
    /// A byte range from start to end, both inclusive. An open end is -1.
    /// </summary>
    public class RangeHelper
    {
        private static readonly Regex rangeRegex = new Regex(@"(\d+)-(\d*)");

        public RangeHelper(long start, long end)
        {
            Start = start;
            End = end;
        }

        public long Start { get; set; }

        public long End { get; set; }

        /// <summary>
        /// Reads a Range header such as "bytes=0-999".
        /// </summary>
        public static RangeHelper Parse(string range)
        {
            return ParseFromRegex(range);
        }

        /// <summary>
        /// Reads a range such as "1000-" or "0-999"; text without a range gives null.
        /// </summary>
        public static RangeHelper ParseFromRegex(string range)
        {
            var match = rangeRegex.Match(range ?? string.Empty);
            if (!match.Success)
            {
                return null;
            }
            long end = match.Groups[2].Length == 0 ? -1 : long.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
            return new RangeHelper(long.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture), end);
        }
    }

    /// <summary>
    /// A Content-Range value: "bytes 0-999/5000", or "bytes */5000" without a range.
    /// </summary>
    public class ContentRangeHelper
    {
        private RangeHelper range;
        private long total;

        public ContentRangeHelper(RangeHelper range, long total)
        {
            this.range = range;
            this.total = total;
        }

        public override string ToString()
        {
            if (range == null)
            {
                return string.Format(CultureInfo.InvariantCulture, "bytes */{0}", total);
            }
            return string.Format(CultureInfo.InvariantCulture, "bytes {0}-{1}/{2}", range.Start, range.End, total);
        }
    }
}
