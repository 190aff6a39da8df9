/*
 * Script commands that control output and logging: reading one field from a menu text file,
 * printing a message, switching the output detail level, and starting a log file. Each command
 * announces itself through ShowMessage and returns an empty string on success. The commands that
 * catch exceptions pass them to ExceptionHandler and return its result instead. The level switches
 * share the outputDetail field and session.m_LogCallBack: Silent and Normal clear the callback,
 * while Verbose and Debug attach ReportServerConversationCallBack. LogTo refuses to start while
 * logWriter is already set.
 */
namespace PelleTec.Logic
{
    using System;
    using System.IO;
    using System.Text.RegularExpressions;
    using App;


    abstract public partial class Script
    {
        /// <summary>
        /// Scans the file's lines in order, and the first line whose first field equals index_str
        /// wins. field_number is 1-based and selects which field to return through returned_value.
        /// Example: with line "A,B,C", separator "," and number_str "2", the text "A,B,C," yields
        /// captures A, B and C, so "B" is returned. If no line matches, an exception is thrown and
        /// the catch block sets returned_value to "".
        /// </summary>
        protected string ProMenuTextFileRead(string returned_variable_name, out string returned_value, string index_str, string number_str, string file_path, string separator)
        {
            try
            {
                ShowMessage("ReadMenuTextFile" + returned_variable_name + " " + index_str + " " + number_str + " " + file_path + " " + separator + ".", MessageStyle.Command_Header, null);

                // Captures the text before each separator. Both parts are escaped, so any
                // separator character is matched literally.
                string find_pattern = "^(?:([^" + Regex.Escape(separator) + "]*)" + Regex.Escape(separator) + ")+";

                int field_number = 0;
                // number_str must parse as an integer of at least 1. Non-numeric, zero or negative
                // input throws before the file is checked or read.
                if (!int.TryParse(number_str, out field_number) || field_number <= 0)
                {
                    throw new PelleTecCommandException() { error_message = number_str + "MenuString", error_code = 1 };
                }

                if (!File.Exists(file_path))
                {
                    throw new PelleTecCommandException() { error_message = file_path + "MenuFileNotExisits", error_code = 1 };
                }
                string[] lines = File.ReadAllLines(file_path);

                for (int i = 0; i < lines.Length; i += 1)
                {
                    // Appending the separator terminates the last field too, so the repeated group
                    // captures it like the others. A field may be empty, because the character
                    // class allows zero characters.
                    MatchCollection matches = Regex.Matches(lines[i] + separator, find_pattern);

                    if (matches.Count > 0)
                    {
                        // Only the first capture, the key field, is compared. The comparison is an
                        // exact, case-sensitive string equality.
                        if (matches[0].Groups[1].Captures[0].Value.Equals(index_str))
                        {
                            // Captures.Count is the number of fields on the matched line.
                            // Requesting a field beyond it throws and reports both counts.
                            if (matches[0].Groups[1].Captures.Count < field_number)
                            {
                                throw new PelleTecCommandException() { error_message = "Input" + field_number + " Menu" + matches[0].Groups[1].Captures.Count + ".", error_code = 1 };
                            }

                            if (matches[0].Groups[1].Captures[field_number - 1].Value != null)
                            {
                                returned_value = matches[0].Groups[1].Captures[field_number - 1].Value;
                            }
                            else
                            {
                                returned_value = "";
                            }
                            return "";
                        }
                    }
                }

                // Reached only when no line's key field equalled index_str.
                throw new PelleTecCommandException() { error_message = index_str + "specifiedNotFound", error_code = 1 };
            }
            catch (Exception ex)
            {
                // The out parameter must be assigned on this path as well, so every failure yields
                // an empty value.
                returned_value = "";
                return ExceptionHandler(ex, "ReadMenuTextFile");
            }
        }

        protected string Print(string message)
        {
            // An empty Normal-style line is shown first as a spacer before the printed message.
            ShowMessage("", MessageStyle.Normal, null);
            ShowMessage(message, MessageStyle.Print_Message, null);

            return "";
        }

        protected string OutputDetail(OutputDetailType output_detail)
        {
            // The level is stored before the switch. A value outside the four cases is stored but
            // leaves the callback unchanged.
            outputDetail = output_detail;

            switch (output_detail)
            {
                case OutputDetailType.Silent:
                    session.m_LogCallBack = null;
                    break;
                case OutputDetailType.Normal:
                    {
                        ShowMessage("NormalOutput_1", MessageStyle.Command_Header, null);
                        ShowMessage("NormalOutput_2", MessageStyle.Command_Header, null);
                        session.m_LogCallBack = null;
                    }
                    break;
                case OutputDetailType.Verbose:
                    {
                        ShowMessage("VerboseOutput_1", MessageStyle.Command_Header, null);
                        ShowMessage("VerboseOutput_2", MessageStyle.Command_Header, null);
                        session.m_LogCallBack = new FtpConnection.ConversationCallback(ReportServerConversationCallBack);
                    }
                    break;
                case OutputDetailType.Debug:
                    {
                        ShowMessage("DebugOutput_1", MessageStyle.Command_Header, null);
                        ShowMessage("DebugOutput_2", MessageStyle.Command_Header, null);
                        // Debug attaches the same conversation callback as Verbose. In this method
                        // the two differ only in their header messages.
                        session.m_LogCallBack = new FtpConnection.ConversationCallback(ReportServerConversationCallBack);
                    }
                    break;
            }

            return "";
        }

        protected string Silent(bool enable)
        {
            // Enabling switches to Silent without any message. Disabling ends at Normal with the
            // same headers OutputDetail shows for Normal, preceded by SwitchToNormalMode.
            if (enable)
            {
                this.outputDetail = OutputDetailType.Silent;
                session.m_LogCallBack = null;
            }
            else
            {
                ShowMessage("SwitchToNormalMode", MessageStyle.Command_Header, null);
                this.outputDetail = OutputDetailType.Normal;
                ShowMessage("NormalOutput_1", MessageStyle.Command_Header, null);
                ShowMessage("NormalOutput_2", MessageStyle.Command_Header, null);
                session.m_LogCallBack = null;
            }
            return "";
        }

        protected string Verbose(bool enable)
        {
            if (enable)
            {
                ShowMessage("SwitchToVerboseMode", MessageStyle.Command_Header, null);

                // Coming from Silent, the second Normal header is shown in addition, and then the
                // Verbose and Normal headers follow.
                if (this.outputDetail == OutputDetailType.Silent)
                {
                    ShowMessage("NormalOutput_2", MessageStyle.Command_Header, null);
                }

                this.outputDetail = OutputDetailType.Verbose;
                ShowMessage("VerboseOutput_1", MessageStyle.Command_Header, null);
                ShowMessage("NormalOutput_1", MessageStyle.Command_Header, null);
                session.m_LogCallBack = new FtpConnection.ConversationCallback(ReportServerConversationCallBack);
            }
            else
            {
                ShowMessage("SwitchToNormalMode", MessageStyle.Command_Header, null);
                this.outputDetail = OutputDetailType.Normal;
                ShowMessage("NormalOutput_1", MessageStyle.Command_Header, null);
                session.m_LogCallBack = null;
            }
            return "";
        }

        protected string LogTo(string filename, bool append)
        {
            try
            {
                if (append)
                {
                    ShowMessage("LogTo" + filename + ", Continue", MessageStyle.Command_Header, null);
                }
                else
                {
                    ShowMessage("LogTo" + filename + ".", MessageStyle.Command_Header, null);
                }

                // An open log must be closed first. This check runs before any deletion, so a
                // rejected call leaves the existing file untouched.
                if (logWriter != null)
                {
                    throw new PelleTecCommandException() { error_message = "CloseNotLog", error_code = 1 };
                }

                // Without append, any existing file is deleted so that the new log starts empty.
                // With append, OpenLogFile receives the file as it is.
                if (!append)
                {
                    if (File.Exists(filename))
                    {
                        ShowMessage("DeleteOrgLogFile", MessageStyle.Command_Header, null);
                        File.Delete(filename);
                    }
                }

                ShowMessage("StartLog:" + filename, MessageStyle.Command_Header, null);

                // Opening is the last step, after any old file has been removed.
                OpenLogFile(filename);
                return "";
            }
            catch (Exception ex)
            {
                return ExceptionHandler(ex, "LogTo");
            }
        }



    }
}
