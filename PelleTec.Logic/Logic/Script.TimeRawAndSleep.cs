/*
 * Implements script commands for formatting the current local time, sending raw FTP commands,
 * switching the FTP transfer mode, sleeping and stopping the process. Each command returns a
 * string to the script. GetTime, RawCommand and SetModeZ catch any exception and return whatever
 * ExceptionHandler gives back for their own name. RawCommand and SetModeZ share the session field
 * and pick FtpFileStore2 or FtpFileStore by its runtime type. Sleep and Stop have no try/catch, so
 * exceptions from them propagate to the caller.
 */
using System;
using System.Threading;
using App;

namespace PelleTec
{
    namespace Logic
    {
        public abstract partial class Script
        {
            #region private & protected members
            //-------------------------------------------------------------------------------------------------------------------
            protected string GetTime(GetTimeFormat format)
            {
                try
                {
                    // format_name only labels the debug echo. It has no effect on the returned value.
                    string format_name = "";

                    // UNDEFINED is reported as an error and then treated as FORMAT0, so the caller
                    // still gets a timestamp, but the debug echo below is skipped for this case.
                    if (format == GetTimeFormat.UNDEFINED)
                    {
                        ShowMessage("timeformat = NONE: parameter not set!", MessageStyle.Error);
                        format = GetTimeFormat.FORMAT0;
                    }
                    else
                    { // none parameter was not given
                        // Only builds the label for the debug echo; a value matching no case
                        // leaves the label empty.
                        switch (format)
                        {
                            case GetTimeFormat.FORMAT0:
                                format_name = "FORMAT0 (YYYYmmDD-HHMMSS)";
                                break;
                            case GetTimeFormat.FORMAT1:
                                format_name = "FORMAT1 (DDmmYYYY-HHMM)";
                                break;
                            case GetTimeFormat.FORMAT2:
                                format_name = "FORMAT2 (YYYY-mm-DD-HH-MM)";
                                break;
                            case GetTimeFormat.FORMAT3:
                                format_name = "FORMAT3 (YYYY-mm-DD)";
                                break;
                            case GetTimeFormat.FORMAT4:
                                format_name = "FORMAT4 (HH-MM)";
                                break;
                            case GetTimeFormat.YEAR:
                                format_name = "YEAR";
                                break;
                            case GetTimeFormat.MONTH:
                                format_name = "MONTH";
                                break;
                            case GetTimeFormat.DAY:
                                format_name = "DAY";
                                break;
                            case GetTimeFormat.HOUR:
                                format_name = "HOUR";
                                break;
                            case GetTimeFormat.MIN:
                                format_name = "MIN";
                                break;
                            case GetTimeFormat.SEC:
                                format_name = "SEC";
                                break;
                            case GetTimeFormat.WEEKDAY:
                                format_name = "WEEKDAY";
                                break;
                        }
                        // The echo is written before the clock is read, so the message is not part
                        // of the result.
                        ShowMessage("<param1> = GetTime(" + format_name + ")", MessageStyle.Debug);
                    }
                    string result = "";
                    // Reading DateTime.Now once makes every component in a composite format come
                    // from the same instant; separate reads could straddle a minute or day
                    // boundary.
                    DateTime dt = DateTime.Now;
                    // A format value matching no case returns an empty string rather than an
                    // error.
                    switch (format)
                    {
                        case GetTimeFormat.FORMAT0:
                            // Custom numeric formats pad to a minimum width, so month 3 becomes
                            // "03" and hour 7 becomes "07"; the result is always 15 characters:
                            // four year digits, four month/day digits, a hyphen and six time
                            // digits.
                            result = string.Format("{0:0000}{1:00}{2:00}-{3:00}{4:00}{5:00}", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
                            break;
                        case GetTimeFormat.FORMAT1:
                            result = string.Format("{0:00}{1:00}{2:0000}-{3:00}{4:00}", dt.Day, dt.Month, dt.Year, dt.Hour, dt.Minute);
                            break;
                        case GetTimeFormat.FORMAT2:
                            // "00" sets only a minimum width, so a four-digit year still prints
                            // all four digits here, the same as with "0000".
                            result = string.Format("{0:00}-{1:00}-{2:00}-{3:00}-{4:00}", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute);
                            break;
                        case GetTimeFormat.FORMAT3:
                            result = string.Format("{0:0000}-{1:00}-{2:00}", dt.Year, dt.Month, dt.Day);
                            break;
                        case GetTimeFormat.FORMAT4:
                            result = string.Format("{0:00}-{1:00}", dt.Hour, dt.Minute);
                            break;
                        case GetTimeFormat.YEAR:
                            result = string.Format("{0:0000}", dt.Year);
                            break;
                        case GetTimeFormat.MONTH:
                            result = string.Format("{0:00}", dt.Month);
                            break;
                        case GetTimeFormat.DAY:
                            result = string.Format("{0:00}", dt.Day);
                            break;
                        case GetTimeFormat.HOUR:
                            result = string.Format("{0:00}", dt.Hour);
                            break;
                        case GetTimeFormat.MIN:
                            result = string.Format("{0:00}", dt.Minute);
                            break;
                        case GetTimeFormat.SEC:
                            result = string.Format("{0:00}", dt.Second);
                            break;
                        case GetTimeFormat.WEEKDAY:
                            // The weekday names are fixed English strings and do not depend on the
                            // thread culture.
                            switch (dt.DayOfWeek)
                            {
                                case DayOfWeek.Sunday: result = "Sunday"; break;
                                case DayOfWeek.Monday: result = "Monday"; break;
                                case DayOfWeek.Tuesday: result = "Tuesday"; break;
                                case DayOfWeek.Wednesday: result = "Wednesday"; break;
                                case DayOfWeek.Thursday: result = "Thursday"; break;
                                case DayOfWeek.Friday: result = "Friday"; break;
                                case DayOfWeek.Saturday: result = "Saturday"; break;
                            }
                            break;
                    }
                    return result;
                }
                catch (Exception e)
                {
                    // On any failure the returned string comes from ExceptionHandler, so callers
                    // cannot tell an error from a normal result by type alone.
                    return ExceptionHandler(e, "GetTime()", false);
                }
            }
            //-------------------------------------------------------------------------------------------------------------------
            protected string RawCommand(string s)
            {
                try
                {
                    ShowMessage("<rawcommand_result> = RawCommand(" + s + ")", MessageStyle.Debug);
                    // The connection check comes first, so an unconnected session reports the
                    // not-connected error even when s is empty.
                    if (!session.IsConnectionAlive())
                    {
                        throw new PelleTecCommandException() { error_message = "Missing previous Open command",
                                                                error_code = (int)PelleTec.Error.Logic_Script_NotConnected };
                    }
                    // This compares the exact runtime type, so only a session whose type is
                    // SftpStorageProvider itself is rejected here.
                    if (session.GetType() == typeof(SftpStorageProvider))
                    {
                        throw new PelleTecCommandException() { error_message = "RawCommand is not supported during SFTP connection",
                                                                error_code = 18087 };
                    }
                    // Whitespace-only input counts as empty; a null s throws inside Trim and is
                    // routed to ExceptionHandler by the catch block.
                    if (s.Trim().Length == 0)
                    {
                        throw new PelleTecCommandException() { error_message = "No RawCommand to execute - give FTP command <s>",
                                                                error_code = 18088 };
                    }

                    string result = "";
                    // "is" also matches subclasses. FtpFileStore2 is tested first, so a session
                    // that matches both types uses the FtpFileStore2 path. A session that is
                    // neither leaves result empty.
                    if (session is FtpFileStore2)
                    {
                        result = (session as FtpFileStore2).SendRawCommand(s);
                    }
                    else if (session is FtpFileStore)
                    {
                        result = (session as FtpFileStore).SendRawCommand(s);
                    }
                    // The reply is echoed at Normal level, so it is visible even without debug
                    // output.
                    ShowMessage("PelleTec <rawcommand_result> = " + result, MessageStyle.Normal);
                    return result;
                }
                catch (Exception e)
                {
                    return ExceptionHandler(e, "RawCommand()", false);
                }
            }
            //-------------------------------------------------------------------------------------------------------------------
            protected string SetModeZ(bool activate)
            {
                try
                {
                    // The message is printed before the session type is checked, so it also
                    // appears when the command then fails for SFTP.
                    if (activate == true)
                    {
                        ShowMessage("execute command <mode> = Z (on)", MessageStyle.Normal);
                    }
                    else
                    {
                        ShowMessage("execute command <mode> = Z (off)", MessageStyle.Normal);
                    }
                    // Unlike RawCommand, these are exact type comparisons. Any session type other
                    // than these two, including a subclass of either, falls through to the 18001
                    // error. No connection check is made here first.
                    if (session.GetType() == typeof(FtpFileStore2))
                    {
                        (session as FtpFileStore2).SetTransferMode(activate);
                    }
                    else if (session.GetType() == typeof(FtpFileStore))
                    {
                        (session as FtpFileStore).SetTransferMode(activate);
                    }
                    else
                    {
                        throw new PelleTecCommandException() { error_message = "Command not usable with SFTP",
                                                                error_code = 18001 };
                    }
                    // An empty string signals success to the script.
                    return "";
                }
                catch (Exception e)
                {
                    return ExceptionHandler(e, "SetModeZ()", false);
                }
            }
            //-------------------------------------------------------------------------------------------------------------------
            protected string Sleep(string s)
            {
                ShowMessage("Sleep(" + s + ")", MessageStyle.Debug);
                // ParseInt's result -1 is the sentinel for an unbounded wait. Any other value is
                // taken as seconds.
                int seconds = ParseInt(s);
                if (seconds == -1)
                {
                    ShowMessage("Stoping sleep for infinity (press key to end program)", MessageStyle.Normal);
                }
                else
                {
                    ShowMessage("Stoping sleep for " + seconds.ToString() + " seconds", MessageStyle.Normal);
                }
                // Seconds are converted to milliseconds, so 5 sleeps 5000 ms. For -1,
                // Timeout.Infinite blocks the calling thread with no timeout.
                Thread.Sleep(seconds == -1 ? Timeout.Infinite : seconds * 1000);
                return "";
            }
            //-------------------------------------------------------------------------------------------------------------------
            protected string Stop()
            {
                ShowMessage("Execute script STOP command", MessageStyle.Debug);
                ShowMessage("Script finishing...", MessageStyle.Normal);
                // The finished callback must run before Environment.Exit, because nothing after
                // Exit executes in this process.
                report_finished_callback(0, false);
                Environment.Exit(0);
                // Never reached at run time, but the compiler requires every code path of a
                // string-returning method to return a value.
                return "";
            }
            //-------------------------------------------------------------------------------------------------------------------
            #endregion
        }
    }
}
