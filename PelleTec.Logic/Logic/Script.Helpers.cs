/*
 * Shared helpers for Script commands: result and progress constants, wildcard detection,
 * folder-name trimming and date arithmetic. Dates are parsed with the invariant culture against
 * two fixed formats and written back zero-padded as YYYY-MM-DD HH:MM:SS, so any text written by
 * DateTimeToString parses again. Adding, subtracting and comparing dates all work in whole
 * seconds, with the second count read through ParseInt.
 */
using System;
using System.Globalization;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        private const string NoErrors = "0";
        private const string UnsupportedProtocol = "This command is not supported by the current protocol.";

        private const string ACTION_PROGRESS_DELETE = "DELETE";
        private const string ACTION_PROGRESS_NO_ACTION = "NO ACTION";
        private const string ACTION_NO_ACTION_REASON_EXCLUSION_LIST = Constants.Folder_Excluded;
        private const int ACTION_FOLDER = 0;
        private const int ACTION_FILE = 1;

        /// <summary>
        /// The single-letter parts accept one or two digits. A date given without a time parses as
        /// midnight of that day.
        /// </summary>
        private static readonly string[] DateTimeFormats = { "yyyy-M-d H:m:s", "yyyy-M-d" };

        /// <summary>
        /// True when the name holds a wildcard (* or ?).
        /// </summary>
        private static bool DoesFilenameContainWildcards(string name)
        {
            return name != null && name.IndexOfAny(new[] { '*', '?' }) >= 0;
        }

        /// <summary>
        /// A folder name given as "name/" is used without its trailing slashes.
        /// </summary>
        private static string RemoveTrailingForwardSlashFromFolderName(string name)
        {
            // A single "/" is left as it is, since trimming it would leave nothing. For example,
            // "data//" becomes "data".
            return name.Length > 1 ? name.TrimEnd('/') : name;
        }

        /// <summary>
        /// Dates are written as GETFILETIME writes them: YYYY-MM-DD HH:MM:SS (or YYYY-MM-DD).
        /// </summary>
        private static bool IsDateTime(string s)
        {
            DateTime dt;
            return DateTime.TryParseExact((s ?? "").Trim(), DateTimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt);
        }

        private static DateTime ConvertStringToDateTime(string s)
        {
            // Text matching neither format throws FormatException, which is why IsDateTime exists
            // to test text first without throwing.
            return DateTime.ParseExact(s.Trim(), DateTimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        private static string DateTimeToString(DateTime dt)
        {
            // Every part after the year is padded to two digits, so a time of 3:7:9 is written as
            // 03:07:09.
            return String.Format("{0}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
        }

        private string AddDateToSecondsTimeSpan(string date, string seconds)
        {
            return DateTimeToString(ConvertStringToDateTime(date).AddSeconds(ParseInt(seconds)));
        }

        private string SubstractSecondsTimeSpanFromDate(string date, string seconds)
        {
            return DateTimeToString(ConvertStringToDateTime(date).AddSeconds(-ParseInt(seconds)));
        }

        private string SubstractDateFromDate(string a, string b)
        {
            // The result is a minus b in seconds, cut toward zero by the cast, so 90.5 seconds
            // gives "90". An earlier a gives a negative result.
            return ((long)(ConvertStringToDateTime(a) - ConvertStringToDateTime(b)).TotalSeconds).ToString();
        }
    }
}
