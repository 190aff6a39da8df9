/*
 * These script commands check whether a local or remote file or directory exists, test a string
 * against a wildcard pattern, read text files and one field from a separator-delimited file, and
 * change output verbosity and log-file use. Each command first writes a header through
 * ShowMessage, then does its work and returns a string as its result: the existence and match
 * commands return table string 11099 when the item is found or matched and 11114 when not, and
 * several others return 10640. Remote checks go through the shared session and may change its
 * current directory, changing it back before a normal return. Most commands pass any exception to
 * ExceptionHandler and return whatever it gives. OutputDetail, Silent and Verbose share the
 * outputDetail field and session.m_LogCallBack.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using App;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        /// <summary>
        /// Chooses its branch first on what and then on location; an ExistWhat value other than
        /// FILE or DIRECTORY does no check and returns 11099.
        /// </summary>
        protected string Exist(ExistWhere location, ExistWhat what, string file_or_directory_name)
        {
            // The not-connected exceptions thrown below also land in this outer catch, so the
            // caller gets ExceptionHandler's string rather than an exception.
            try
            {
                if (what == ExistWhat.FILE)
                {
                    string local_parent_dir, local_filename, remote_parent_dir;
                    if (location == ExistWhere.Local)
                    {
                        ShowMessage(EncodedStringTable.ReadString(24267) + file_or_directory_name + EncodedStringTable.ReadString(6324), MessageStyle.Command_Header);
                        // A name without wildcards is checked directly with File.Exists; a name
                        // with wildcards is split and used as a search pattern, so any matching
                        // file in the parent directory counts as found.
                        if (!(FileNameHasWildcards(file_or_directory_name)))
                        {
                            if (File.Exists(file_or_directory_name))
                            {
                                ShowMessage(EncodedStringTable.ReadString(24304), MessageStyle.Normal);
                                return EncodedStringTable.ReadString(11099);
                            }
                            else
                            {
                                ShowMessage(EncodedStringTable.ReadString(24353), MessageStyle.Normal);
                                return EncodedStringTable.ReadString(11114);
                            }
                        }
                        else
                        {
                            // The name part becomes the Directory.GetFiles search pattern. If the
                            // parent part comes back empty, GetFiles throws and the outer catch
                            // handles it.
                            SeparatePath(file_or_directory_name, out local_parent_dir, out local_filename);
                            if (Directory.GetFiles(local_parent_dir, local_filename).Count() > 0)
                            {
                                ShowMessage(EncodedStringTable.ReadString(24410) + local_filename + EncodedStringTable.ReadString(16464) + local_parent_dir, MessageStyle.Normal);
                                return EncodedStringTable.ReadString(11099);
                            }
                            else
                            {
                                ShowMessage(EncodedStringTable.ReadString(24515) + local_filename + EncodedStringTable.ReadString(16464) + local_parent_dir, MessageStyle.Normal);
                                return EncodedStringTable.ReadString(11114);
                            }
                        }
                    }
                    else
                    {
                        // info carries the name or pattern; its MatchesWildcardName method is the
                        // predicate used for the non-wildcard listing check below.
                        WildcardMatch info = new WildcardMatch();
                        ShowMessage(EncodedStringTable.ReadString(24602) + file_or_directory_name + EncodedStringTable.ReadString(6324), MessageStyle.Command_Header);
                        // The connection is checked before any session call, so a dead connection
                        // never reaches ChangeDirectory or GetNameList.
                        if (!session.IsConnectionAlive())
                        {
                            throw new PelleTecCommandException
                            {
                                error_message = EncodedStringTable.ReadString(12019),
                                error_code = (int)PelleTec.Error.Logic_Script_NotConnected
                            };
                        }

                        SeparatePath(file_or_directory_name, out remote_parent_dir, out info.file_name_or_wildcard_exp);

                        // The default value is only a placeholder. Each restore below runs only
                        // when remote_parent_dir is non-empty, and in that case this variable was
                        // overwritten with the real current directory first.
                        string current_remote_dir = EncodedStringTable.ReadString(1741);
                        if (!string.IsNullOrEmpty(remote_parent_dir))
                        {
                            // The directory is saved before ChangeDirectory so that every return
                            // branch can put the session back where it was.
                            current_remote_dir = session.GetCurrentDirectory();
                            ShowMessage(EncodedStringTable.ReadString(24641) + remote_parent_dir, MessageStyle.Normal);
                            session.ChangeDirectory(remote_parent_dir);
                        }
                        else
                        {
                            ShowMessage(EncodedStringTable.ReadString(24734), MessageStyle.Normal);
                        }

                        // With wildcards, the server filters the name list by the pattern and any
                        // entry means found. Without them, the listing requested with table string
                        // 15080 is searched with info.MatchesWildcardName.
                        if (FileNameHasWildcards(info.file_name_or_wildcard_exp))
                        {
                            if (session.GetNameList(info.file_name_or_wildcard_exp).Count() > 0)
                            {
                                ShowMessage(EncodedStringTable.ReadString(24843) + info.file_name_or_wildcard_exp, MessageStyle.Normal);
                                if (!string.IsNullOrEmpty(remote_parent_dir))
                                {
                                    session.ChangeDirectory(current_remote_dir);
                                }
                                return EncodedStringTable.ReadString(11099);
                            }
                            else
                            {
                                ShowMessage(EncodedStringTable.ReadString(24950) + info.file_name_or_wildcard_exp, MessageStyle.Normal);
                                if (!string.IsNullOrEmpty(remote_parent_dir))
                                {
                                    session.ChangeDirectory(current_remote_dir);
                                }
                                return EncodedStringTable.ReadString(11114);
                            }
                        }
                        else
                        {
                            // List.Exists stops at the first entry the predicate accepts; an empty
                            // listing gives the not-found branch.
                            if (session.GetNameList(EncodedStringTable.ReadString(15080)).Exists(info.MatchesWildcardName))
                            {
                                ShowMessage(EncodedStringTable.ReadString(25039) + info.file_name_or_wildcard_exp + EncodedStringTable.ReadString(24125), MessageStyle.Normal);
                                if (!string.IsNullOrEmpty(remote_parent_dir))
                                {
                                    session.ChangeDirectory(current_remote_dir);
                                }
                                return EncodedStringTable.ReadString(11099);
                            }
                            ShowMessage(EncodedStringTable.ReadString(25072) + info.file_name_or_wildcard_exp + EncodedStringTable.ReadString(24125), MessageStyle.Normal);
                            if (!string.IsNullOrEmpty(remote_parent_dir))
                            {
                                session.ChangeDirectory(current_remote_dir);
                            }
                            return EncodedStringTable.ReadString(11114);
                        }
                    }
                }
                else if (what == ExistWhat.DIRECTORY)
                {
                    // The local directory check is a plain Directory.Exists; the remote check
                    // below has no direct test and probes by changing into the directory.
                    if (location == ExistWhere.Local)
                    {
                        ShowMessage(EncodedStringTable.ReadString(24037) + file_or_directory_name + EncodedStringTable.ReadString(6324), MessageStyle.Command_Header);
                        if (Directory.Exists(file_or_directory_name))
                        {
                            ShowMessage(EncodedStringTable.ReadString(24084) + file_or_directory_name + EncodedStringTable.ReadString(24125), MessageStyle.Normal);
                            return EncodedStringTable.ReadString(11099);
                        }
                        ShowMessage(EncodedStringTable.ReadString(24084) + file_or_directory_name + EncodedStringTable.ReadString(24146), MessageStyle.Normal);
                        return EncodedStringTable.ReadString(11114);
                    }

                    // Unlike the remote file branch, this path changes into file_or_directory_name
                    // as given, without splitting it.
                    ShowMessage(EncodedStringTable.ReadString(24175) + file_or_directory_name + EncodedStringTable.ReadString(6324), MessageStyle.Command_Header);
                    if (!session.IsConnectionAlive())
                    {
                        throw new PelleTecCommandException
                        {
                            error_message = EncodedStringTable.ReadString(12019),
                            error_code = (int)PelleTec.Error.Logic_Script_NotConnected
                        };
                    }

                    // Any exception in this block means the directory is taken to be absent, and
                    // the call returns 11114 rather than reaching ExceptionHandler.
                    try
                    {
                        // The current directory is read before the probe so the session can return
                        // to it after a successful change.
                        string current_remote_dir = session.GetCurrentDirectory();
                        session.ChangeDirectory(file_or_directory_name);
                        ShowMessage(EncodedStringTable.ReadString(24224) + file_or_directory_name + EncodedStringTable.ReadString(24125), MessageStyle.Normal);
                        session.ChangeDirectory(current_remote_dir);
                        return EncodedStringTable.ReadString(11099);
                    }
                    catch
                    {
                        ShowMessage(EncodedStringTable.ReadString(24224) + file_or_directory_name + EncodedStringTable.ReadString(24146), MessageStyle.Normal);
                        return EncodedStringTable.ReadString(11114);
                    }
                }
                // Reached only for an ExistWhat value that is neither FILE nor DIRECTORY.
                return EncodedStringTable.ReadString(11099);
            }
            catch (System.Exception exp)
            {
                return ExceptionHandler(exp, EncodedStringTable.ReadString(25103), false);
            }
        }

        /// <summary>
        /// Turns the wildcard into a regular expression and reports whether s matches it, returning
        /// the same 11099/11114 pair as Exist.
        /// </summary>
        protected string Match(string s, string wildcard, MatchIgnoreCaseParameter ignore_case)
        {
            try
            {
                // Only IgnoreCase and NotDefined print a header. Any other enum value still runs
                // the match, with no header.
                switch (ignore_case)
                {
                    case MatchIgnoreCaseParameter.IgnoreCase:
                        ShowMessage(EncodedStringTable.ReadString(25114) + s + EncodedStringTable.ReadString(10177) + wildcard + EncodedStringTable.ReadString(25129), MessageStyle.Command_Header);
                        break;
                    case MatchIgnoreCaseParameter.NotDefined:
                        ShowMessage(EncodedStringTable.ReadString(25114) + s + EncodedStringTable.ReadString(10177) + wildcard + EncodedStringTable.ReadString(6324), MessageStyle.Command_Header);
                        break;
                }
                // Regex.Escape first makes every metacharacter in the wildcard literal, so pattern
                // syntax comes back only where the two Replace calls rewrite escaped sequences.
                // The result is then wrapped between two table strings.
                string subjectWildCard = EncodedStringTable.ReadString(11481) + Regex.Escape(wildcard).Replace(EncodedStringTable.ReadString(11484), EncodedStringTable.ReadString(11489)).Replace(EncodedStringTable.ReadString(11494), EncodedStringTable.ReadString(1741)) + EncodedStringTable.ReadString(11499);
                Regex wildCardReg;
                // Only NotDefined gives a case-sensitive match; IgnoreCase and every other value
                // use RegexOptions.IgnoreCase.
                switch (ignore_case)
                {
                    case MatchIgnoreCaseParameter.NotDefined:
                        wildCardReg = new Regex(subjectWildCard);
                        break;
                    default:
                        wildCardReg = new Regex(subjectWildCard, RegexOptions.IgnoreCase);
                        break;
                }

                // IsMatch succeeds on a match anywhere in s unless the wrapping strings anchor the
                // pattern.
                if (wildCardReg.IsMatch(s))
                {
                    ShowMessage(s + EncodedStringTable.ReadString(25164) + wildcard, MessageStyle.Normal);
                    return EncodedStringTable.ReadString(11099);
                }
                ShowMessage(s + EncodedStringTable.ReadString(25231) + wildcard, MessageStyle.Normal);
                return EncodedStringTable.ReadString(11114);
            }
            catch (System.Exception exp)
            {
                // A null s or wildcard makes Regex.Escape or IsMatch throw, and that exception
                // ends here.
                return ExceptionHandler(exp, EncodedStringTable.ReadString(25312), false);
            }
        }

        /// <summary>
        /// Unlike the other commands, this one returns the whole file content as its result instead
        /// of a status string.
        /// </summary>
        protected string TextFileRead(string filename)
        {
            try
            {
                ShowMessage(EncodedStringTable.ReadString(25323) + filename + EncodedStringTable.ReadString(6324), MessageStyle.Command_Header);

                // The switch on the bool sends false to the default case. That throws error 18009,
                // which the catch below passes to ExceptionHandler.
                switch (System.IO.File.Exists(filename))
                {
                    default:
                        throw new PelleTecCommandException
                        {
                            error_message = EncodedStringTable.ReadString(25352) + filename + EncodedStringTable.ReadString(13008),
                            error_code = 18009
                        };
                    case true:
                        return System.IO.File.ReadAllText(filename);
                }
            }
            catch (System.Exception exp)
            {
                return ExceptionHandler(exp, EncodedStringTable.ReadString(25363), false);
            }
        }

        /// <summary>
        /// Returns the one-character string whose UTF-16 code is the decimal number in s, e.g. "65"
        /// gives "A".
        /// </summary>
        protected string Chr(string s)
        {
            try
            {
                ShowMessage(EncodedStringTable.ReadString(25388) + s + EncodedStringTable.ReadString(6324), MessageStyle.Command_Header);
                int code;
                // Text that is not an integer, including null or an empty string, falls back to
                // code 0 and yields the NUL character rather than an error.
                if (!int.TryParse(s, out code))
                {
                    code = 0;
                }
                // In the default unchecked context, the cast keeps only the low 16 bits. So 65601
                // gives 65 ("A") and -1 gives 65535.
                char ret_char = (char)code;
                return ret_char.ToString();
            }
            catch (System.Exception exp)
            {
                return ExceptionHandler(exp, EncodedStringTable.ReadString(25399), false);
            }
        }

        /// <summary>
        /// C# string concatenation treats a null operand as empty, so null plus "x" gives "x" and
        /// two nulls give "".
        /// </summary>
        protected string Concat(string a, string b)
        {
            return (a + b);
        }

        protected string InputStr(string prompt)
        {
            return "";
        }

        protected string InputChoice(List<string> options)
        {
            return EncodedStringTable.ReadString(11111);
        }

        protected string InputYesNo()
        {
            return EncodedStringTable.ReadString(11099);
        }

        protected string GetTransferredfilescount()
        {
            return EncodedStringTable.ReadString(11111);
        }

        /// <summary>
        /// Scans file_path for the first line whose key equals index_str and puts the number-th
        /// captured field of that line into returned_value. The fields come from a pattern built
        /// around the escaped separator. The method itself returns 10640 on success or
        /// ExceptionHandler's string on failure.
        /// </summary>
        protected string ProMenuTextFileRead(string returned_variable_name, out string returned_value, string index_str, string number_str, string file_path, string separator)
        {
            try
            {
#region ShowMessage
                ShowMessage(EncodedStringTable.ReadString(25406) + returned_variable_name + EncodedStringTable.ReadString(10177) + index_str + EncodedStringTable.ReadString(10177) + number_str + EncodedStringTable.ReadString(10177) + file_path + EncodedStringTable.ReadString(10177) + separator + EncodedStringTable.ReadString(6324), MessageStyle.Command_Header);
#endregion

                // Escaping the separator lets characters such as "|" or "." split fields literally
                // instead of acting as regex syntax.
                string regex = EncodedStringTable.ReadString(25451) + Regex.Escape(separator) + EncodedStringTable.ReadString(25466);
                MatchCollection mc_full;

                // The initial 1 never survives: TryParse sets number to 0 when it fails, and the
                // default case throws in that case anyway.
                int number = 1;
                bool number_success = int.TryParse(number_str, out number);
                // number must be a positive integer. Text that does not parse, and values of 0 or
                // less, both throw error 18001 before the file is opened.
                switch (number_success)
                {
                    case true:
                        if (number_success && (number <= 0))
                        {
                            throw new PelleTecCommandException
                            {
                                error_message = number_str + EncodedStringTable.ReadString(25481),
                                error_code = 18001
                            };
                        }
                        break;
                    default:
                        throw new PelleTecCommandException
                        {
                            error_message = number_str + EncodedStringTable.ReadString(25481),
                            error_code = 18001
                        };
                }
                // A missing file is reported as error 18002, so File.ReadAllLines below is reached
                // only for a path that existed at this check.
                if (!System.IO.File.Exists(file_path))
                {
                    throw new PelleTecCommandException
                    {
                        error_message = file_path + EncodedStringTable.ReadString(25590),
                        error_code = 18002
                    };
                }

                foreach (string item in System.IO.File.ReadAllLines(file_path))
                {
                    // Table string 25653 is appended to each line before matching, which lets the
                    // pattern treat the last field like every other one.
                    mc_full = Regex.Matches(item + EncodedStringTable.ReadString(25653), regex);
                    switch (mc_full.Count > 0)
                    {
                        case true:
                            // The first capture of group 2 is the line's key, compared with
                            // string.Equals, which is ordinal and case-sensitive. Because the key
                            // is capture 0, number 1 returns the key itself. For captures A, x, y
                            // with index A, number 3 gives "y".
                            if (mc_full[0].Groups[2].Captures[0].Value.Equals(index_str))
                            {
                                // Asking for more fields than the line has throws error 18003.
                                // With the three captures above, number 4 fails.
                                if (mc_full[0].Groups[2].Captures.Count < number)
                                {
                                    throw new PelleTecCommandException
                                    {
                                        error_message = EncodedStringTable.ReadString(25656) + number + EncodedStringTable.ReadString(25705) + mc_full[0].Groups[2].Captures.Count + EncodedStringTable.ReadString(25746),
                                        error_code = 18003
                                    };
                                }
                                if (mc_full[0].Groups[2].Captures[number - 1].Value != null)
                                {
                                    returned_value = mc_full[0].Groups[2].Captures[number - 1].Value;
                                }
                                else
                                {
                                    returned_value = "";
                                }

                                // The first line with a matching key decides the result; later
                                // lines with the same key are never looked at.
                                return EncodedStringTable.ReadString(10640);
                            }
                            break;
                    }
                }
                // Reached only when no line of the file has index_str as its key, which gives
                // error 18004.
                throw new PelleTecCommandException
                {
                    error_message = index_str + EncodedStringTable.ReadString(13008),
                    error_code = 18004
                };
            }
            catch (System.Exception exp)
            {
                // returned_value is an out parameter and must be assigned on every path, so the
                // failure path sets it to empty before handing off.
                returned_value = "";

                return ExceptionHandler(exp, EncodedStringTable.ReadString(25763), false);
            }
        }

        /// <summary>
        /// Writes a blank Normal line before the message so printed text stands apart from the
        /// command output.
        /// </summary>
        protected string Print(string message)
        {
            ShowMessage("", MessageStyle.Normal);
            ShowMessage(message, MessageStyle.Print_Message);
            return EncodedStringTable.ReadString(10640);
        }

        /// <summary>
        /// Stores the new level in outputDetail and sets the session's log callback to match it.
        /// Silent and Normal clear m_LogCallBack; Verbose and Debug attach
        /// ReportServerConversationCallBack so the server conversation is reported. Silent writes
        /// no messages.
        /// </summary>
        protected string OutputDetail(OutputDetailType output_detail)
        {
            outputDetail = output_detail;

            switch (output_detail)
            {
                case OutputDetailType.Silent:
                    session.m_LogCallBack = null;
                    break;
                case OutputDetailType.Normal:
                    ShowMessage(EncodedStringTable.ReadString(6160), MessageStyle.Command_Header);
                    ShowMessage(EncodedStringTable.ReadString(25804), MessageStyle.Normal);
                    session.m_LogCallBack = null;
                    break;
                case OutputDetailType.Verbose:
                    ShowMessage(EncodedStringTable.ReadString(6216), MessageStyle.Command_Header);
                    ShowMessage(EncodedStringTable.ReadString(25905), MessageStyle.Normal);
                    session.m_LogCallBack = new FtpConnection.ConversationCallback(ReportServerConversationCallBack);
                    break;
                case OutputDetailType.Debug:
                    ShowMessage(EncodedStringTable.ReadString(6270), MessageStyle.Command_Header);
                    ShowMessage(EncodedStringTable.ReadString(26043), MessageStyle.Normal);
                    session.m_LogCallBack = new FtpConnection.ConversationCallback(ReportServerConversationCallBack);
                    break;
            }
            return EncodedStringTable.ReadString(10640);
        }

        /// <summary>
        /// Enabling writes no messages and clears the callback. Disabling always returns to Normal,
        /// whatever the earlier level was.
        /// </summary>
        protected string Silent(bool enable)
        {
            if (enable)
            {
                outputDetail = OutputDetailType.Silent;
                session.m_LogCallBack = null;
            }
            else
            {
                ShowMessage(EncodedStringTable.ReadString(26219), MessageStyle.Command_Header);
                outputDetail = OutputDetailType.Normal;
                ShowMessage(EncodedStringTable.ReadString(26242), MessageStyle.Normal);
                ShowMessage(EncodedStringTable.ReadString(26347), MessageStyle.Normal);
                session.m_LogCallBack = null;
            }
            return EncodedStringTable.ReadString(10640);
        }

        /// <summary>
        /// Enabling moves to Verbose and attaches the conversation callback. Disabling drops to
        /// Normal and clears it, even if the level before was Silent.
        /// </summary>
        protected string Verbose(bool enable)
        {
            if (enable)
            {
                ShowMessage(EncodedStringTable.ReadString(26390), MessageStyle.Command_Header);
                // This reads the old level, so it must run before outputDetail is overwritten.
                // Leaving Silent adds the same extra message that Silent(false) prints.
                if (outputDetail == OutputDetailType.Silent)
                {
                    ShowMessage(EncodedStringTable.ReadString(26347), MessageStyle.Normal);
                }
                outputDetail = OutputDetailType.Verbose;
                ShowMessage(EncodedStringTable.ReadString(26413), MessageStyle.Normal);
                ShowMessage(EncodedStringTable.ReadString(26242), MessageStyle.Normal);
                session.m_LogCallBack = new FtpConnection.ConversationCallback(ReportServerConversationCallBack);
            }
            else
            {
                ShowMessage(EncodedStringTable.ReadString(26456), MessageStyle.Command_Header);
                outputDetail = OutputDetailType.Normal;
                ShowMessage(EncodedStringTable.ReadString(26481), MessageStyle.Normal);
                session.m_LogCallBack = null;
            }
            return EncodedStringTable.ReadString(10640);
        }

        /// <summary>
        /// Opens a log file through OpenLogFile. When append is false, an existing file of that
        /// name is deleted first; otherwise it is kept.
        /// </summary>
        protected string LogTo(string filename, bool append)
        {
            try
            {
                if (append)
                {
                    ShowMessage(EncodedStringTable.ReadString(6309) + filename + EncodedStringTable.ReadString(26524), MessageStyle.Command_Header);
                }
                else
                {
                    ShowMessage(EncodedStringTable.ReadString(6309) + filename + EncodedStringTable.ReadString(6324), MessageStyle.Command_Header);
                }

                // Only one log may be open at a time. The check runs before any delete, so a
                // second call fails with error 18008 without touching the file system.
                if (logWriter != null)
                {
                    throw new PelleTecCommandException
                    {
                        error_message = EncodedStringTable.ReadString(26543),
                        error_code = 18008
                    };
                }

                // In append mode this step is skipped and any existing file content is kept.
                if (!append)
                {
                    switch (System.IO.File.Exists(filename))
                    {
                        case true:
                            ShowMessage(EncodedStringTable.ReadString(26602), MessageStyle.Normal);
                            System.IO.File.Delete(filename);
                            break;
                    }
                }

                ShowMessage(EncodedStringTable.ReadString(26655) + filename, MessageStyle.Normal);
                OpenLogFile(filename);
                return EncodedStringTable.ReadString(10640);
            }
            catch (System.Exception exp)
            {
                return ExceptionHandler(exp, EncodedStringTable.ReadString(26694), false);
            }
        }
    }
}
