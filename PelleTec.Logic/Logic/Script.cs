/*
 * Base class for script commands that turns every command and expression into string results. All
 * output goes through ShowMessage, which filters by outputDetail and then passes the message to
 * the UI callback and, when a log is open, to the log file; FTP progress goes through
 * ReportFileProgressCallback. The email commands share one lazily created smtpClient, so
 * SetEmailServer must run before SendEmail or SetEmailServerPort. Commands return "0" on success
 * or an error code string from ExceptionHandler. The expression helpers read integers with
 * ParseInt, which gives 0 for unparsable text, and return "true" or "false" for comparisons.
 */
using App;
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace PelleTec.Logic
{
    /// <summary>
    /// This class is the abstract class. It only carries out the tasks all
    /// types of scripts carry out.
    /// </summary>
    abstract public partial class Script
    {
        /// <summary>
        /// Created in the constructor as an FtpFileStore2; its progress reports are passed through
        /// this class rather than straight to the caller.
        /// </summary>
        private FtpConnection session = null;

        /// <summary>
        /// Created empty in the constructor, so it is never null for members that use it.
        /// </summary>
        private ExclusionList exclusionList = null;

        /// <summary>
        /// Log file.
        /// </summary>

        private StreamWriter logWriter = null;

        private int clockDiffSeconds;
        private bool clockDiffSet;
        private bool isTransferring;
        private bool isPortSetByScript;
        private string keyFilePath;

        /// <summary>
        /// Stays null until EnsureSmtpClient runs; it holds at most one SMTP server, because
        /// SetEmailServer clears the list before adding.
        /// </summary>
        private MailBee.SmtpMail.Smtp smtpClient = null;

        /// <summary>
        /// ShowMessage invokes this without a null check, so the constructor must receive a
        /// non-null delegate.
        /// </summary>
        private ShowMessageCallBackType showMessageCallback;

        /// <summary>
        /// Invoked without a null check by ShowMessageFileOrFolderAction, so it also must be
        /// non-null.
        /// </summary>
        private ShowFileOrFolderActionMessageCallbackType showFileOrFolderActionCallback;

        protected ReportFinishedCallbackType report_finished_callback;

        /// <summary>
        /// Wraps callback device for filetransfer progress report.
        /// </summary>
        /// 
        public ReportFileTransferProgressCallbackType report_file_transfer_callback;


        /// <summary>
        /// Output detail.
        /// </summary>

        private OutputDetailType outputDetail = OutputDetailType.Normal;

        /// <summary>
        /// Constructor. Initalizes the callback object.
        /// </summary>

        public Script(ShowMessageCallBackType show_message_callback_param,
                      ShowFileOrFolderActionMessageCallbackType show_file_or_folder_action_message_callback_param,
                      ReportFinishedCallbackType report_finished_callback_param,
                      ReportFileTransferProgressCallbackType report_file_transfer_callback_param)
        {
            // Progress from the session is routed through ReportFileProgressCallback, which drops
            // reports when report_file_transfer_callback is null.
            this.session = new FtpFileStore2();
            this.session.report_file_transfer_progress_callback =
                new FtpConnection.TransferProgressCallback(ReportFileProgressCallback);
           
            this.showMessageCallback = show_message_callback_param;
            this.showFileOrFolderActionCallback = show_file_or_folder_action_message_callback_param;
            this.report_file_transfer_callback = report_file_transfer_callback_param;
            this.report_finished_callback = report_finished_callback_param;
            this.exclusionList = new ExclusionList();
        }

        /// <summary>
        /// Creates the SMTP client on first use only; later calls keep the same client and its
        /// server list.
        /// </summary>
        private void EnsureSmtpClient()
        {
            if (smtpClient == null)
            {
                // The library's global license key is assigned before the first Smtp object is
                // constructed.
                MailBee.Global.LicenseKey = "YOUR_MAILBEE_LICENSE_KEY";
                smtpClient = new MailBee.SmtpMail.Smtp();
            }
        }

        /// <summary>
        /// Replaces the single configured SMTP server and returns "0", or an error code string from
        /// ExceptionHandler on any exception.
        /// </summary>
        protected string SetEmailServer(string server_address, string user_name, string password,
            SmtpSecurityProtocol security_protocol = SmtpSecurityProtocol.NOT_SET)
        {
            try
            {
                // Only announces the command; a protocol value outside these five cases prints no
                // header but still configures the server below.
                switch (security_protocol)
                {
                    case SmtpSecurityProtocol.NOT_SET:
                        ShowMessage("SetEmailServer: server address: " + server_address + " user name: " + user_name + " security protocol: default (no protocol)",
                            MessageStyle.Command_Header);
                        break;

                    case SmtpSecurityProtocol.AUTO:
                        ShowMessage("SetEmailServer: server address: " + server_address + " user name: " + user_name + " security protocol: auto (any SSL)",
                            MessageStyle.Command_Header);
                        break;

                    case SmtpSecurityProtocol.SSL2:
                        ShowMessage("SetEmailServer: server address: " + server_address + " user name: " + user_name + " security protocol: SSL v2.0",
                            MessageStyle.Command_Header);
                        break;

                    case SmtpSecurityProtocol.SSL3:
                        ShowMessage("SetEmailServer: server address: " + server_address + " user name: " + user_name + " security protocol: SSL v3.0",
                            MessageStyle.Command_Header);
                        break;

                    case SmtpSecurityProtocol.TLS:
                        ShowMessage("SetEmailServer: server address: " + server_address + " user name: " + user_name + " security protocol: TLS",
                            MessageStyle.Command_Header);
                        break;
                }

                EnsureSmtpClient();

                // Clearing first keeps exactly one server, which is the index-0 entry that
                // SetEmailServerPort changes.
                smtpClient.SmtpServers.Clear();

                MailBee.SmtpMail.SmtpServer smtpServer;

                // Credentials are attached only when both user name and password are non-empty; if
                // either is empty, the server is added without login. A null user name throws, and
                // the catch turns that into "15000".
                if (user_name.Length == 0)
                {
                    smtpServer = new MailBee.SmtpMail.SmtpServer(server_address);
                }
                else
                {
                    if (password.Length == 0)
                    {
                        smtpServer = new MailBee.SmtpMail.SmtpServer(server_address);
                    }
                    else
                    {
                        smtpServer = new MailBee.SmtpMail.SmtpServer(server_address, user_name, password);
                    }
                }

                // Specify the SSL mode to use for the connection.

                smtpServer.SslMode = security_protocol == SmtpSecurityProtocol.NOT_SET
                    ? MailBee.Security.SslStartupMode.UseStartTlsIfSupported
                    : MailBee.Security.SslStartupMode.UseStartTls;

                // Maps the script's protocol enum to the library's protocol; NOT_SET and AUTO both
                // end up as Auto, but NOT_SET got the optional STARTTLS mode above.
                switch (security_protocol)
                {
                    case SmtpSecurityProtocol.NOT_SET:
                        smtpServer.SslProtocol = MailBee.Security.SecurityProtocol.Auto;
                        ShowMessage("SetEmailServer: server address: " + server_address + " security protocol: default (no protocol): OK",
                            MessageStyle.Normal);
                        break;

                    case SmtpSecurityProtocol.AUTO:
                        smtpServer.SslProtocol = MailBee.Security.SecurityProtocol.Auto;
                        ShowMessage("SetEmailServer: server address: " + server_address + " security protocol: auto (any SSL): OK",
                            MessageStyle.Normal);
                        break;

                    case SmtpSecurityProtocol.SSL2:
                        smtpServer.SslProtocol = MailBee.Security.SecurityProtocol.Ssl2;
                        ShowMessage("SetEmailServer: server address: " + server_address + " security protocol: SSL v2.0: OK",
                            MessageStyle.Normal);
                        break;

                    case SmtpSecurityProtocol.SSL3:
                        smtpServer.SslProtocol = MailBee.Security.SecurityProtocol.Ssl3;
                        ShowMessage("SetEmailServer: server address: " + server_address + " security protocol: SSL v3.0: OK",
                            MessageStyle.Normal);
                        break;

                    case SmtpSecurityProtocol.TLS:
                        smtpServer.SslProtocol = MailBee.Security.SecurityProtocol.Tls1;
                        ShowMessage("SetEmailServer: server address: " + server_address + " security protocol: TLS: OK",
                            MessageStyle.Normal);
                        break;
                }

                // Add the SMTP server settings to the collection
                smtpClient.SmtpServers.Add(smtpServer);

                return "0";
            }
            catch (Exception e)
            {
                return ExceptionHandler (e, "SetEmailServer");
            }
        }

        /// <summary>
        /// Sends with the server from SetEmailServer; empty attachment means no attachment, and a
        /// nonexistent attachment path fails with 18003 before anything is sent.
        /// </summary>
        protected string SendEmail(string from, string to, string cc, string bcc, string subject, string body, string attachment)
        {
            try
            {
                ShowMessage("SendEmail: from: " + from + " to: " + to + " cc: " + cc + " bcc: " + bcc + " subject: " + subject + 
                            " body: " + body + " ", MessageStyle.Command_Header);

                EnsureSmtpClient();
                
                // Without a prior successful SetEmailServer the list is empty, so the command
                // fails with code 18002.
                if (smtpClient.SmtpServers.Count == 0)
                {
                    throw new PelleTecCommandException() { error_message = "Can't open email server", error_code = 18002 };
                }

                // Addresses are given as strings and parsed by the library, so one string can hold
                // several recipients in whatever form it accepts.
                smtpClient.From.AsString = from;
                smtpClient.To.AsString = to;
                smtpClient.Cc.AsString = cc;
                smtpClient.Bcc.AsString = bcc;
                smtpClient.Subject = subject;
                smtpClient.BodyPlainText = body;
                
                if (attachment.Length > 0)
                {
                    // The path is checked before attaching so a missing file gives a script error
                    // code instead of a library exception.
                    if (File.Exists (attachment))
                    {
                        ShowMessage("SendEmail: adding attachment: " + attachment, MessageStyle.Normal);
                        smtpClient.AddAttachment(attachment);
                    }
                    else
                    {
                        throw new PelleTecCommandException() { error_message = "Can't attach file: " + attachment + " because file or folder does not exist", error_code = 18003 };
                    }
                }
                
                // Send an email message
                smtpClient.Send();
                ShowMessage("SendEmail: sent to: " + to, MessageStyle.Normal);
                return "0";
            }
            catch (Exception e)
            {
                return ExceptionHandler(e, "SendEmail");
            }
        }

        /// <summary>
        /// Changes the port of the single configured server; SetEmailServer must have run first,
        /// otherwise this fails with 18001.
        /// </summary>
        protected string SetEmailServerPort(string port_str)
        {
            try
            {
                ShowMessage("SetEmailServerPort to: " + port_str, MessageStyle.Command_Header);

                EnsureSmtpClient();

                if (smtpClient.SmtpServers.Count == 0)
                {
                    throw new PelleTecCommandException() { error_message = "Can't open email server", error_code = 18001 };
                }

                // Unparsable text becomes 0 and is rejected below with 18002; for example "587" is
                // accepted and "abc" is not.
                int port = ParseInt(port_str);
                // Accepts 1 through 65535 inclusive.
                if (port > 65535 || port <= 0)
                {
                    throw new PelleTecCommandException() { error_message = "Port value is incorrect - the port must has value above 0 and below 65535", error_code = 18002 };
                }

                // Index 0 is the only server, because SetEmailServer clears the list before adding
                // one.
                smtpClient.SmtpServers[0].Port = port;

                return "0";
            }
            catch (Exception e)
            {
                return ExceptionHandler(e, "SetEmailServerPort");
            }
        }

        /// <summary>
        /// Receives events from FTP agent that is sending server conversation.
        /// </summary>

        public void ReportServerConversationCallBack(String s)
        {
            // Server dialogue is shown only at Verbose or Debug detail, because ShowMessage hides
            // Server_Conversation at Silent and Normal.
            ShowMessage(s, MessageStyle.Server_Conversation);
        }

        /// <summary>
        /// Function that FTP client invokes to report download status.
        /// </summary>

        public void ReportFileProgressCallback(Int64 position, Int64 total, Int64 bytespersecond)
        {
            // Progress reports are dropped when the caller passed no progress callback.
            if (report_file_transfer_callback != null)
            {
                report_file_transfer_callback (position, total, bytespersecond);
            }
        }

        /// <summary>
        /// Catches exceptions and displays them as error messages.
        /// </summary>

        protected string ExceptionHandler(Exception e, string command_name_originating_the_exception, bool return_negative_error_code = false)
        {
            // Exact type comparison means a subclass of either exception type is handled by the
            // generic branch with code 15000.
            if (e.GetType () == typeof(PelleTecCommandException))
            {
                PelleTecCommandException pelletec_exc = e as PelleTecCommandException;

                int error_code_to_return;

                // With the flag set, the sign is flipped; for example error_code 18003 gives the
                // string "-18003".
                if (return_negative_error_code)
                {
                    error_code_to_return = -1*pelletec_exc.error_code;
                }
                else
                {
                    error_code_to_return = pelletec_exc.error_code;
                }

                ShowMessage(command_name_originating_the_exception + " exception caught. Error code: " + error_code_to_return.ToString(), MessageStyle.Error);
                ShowMessage(pelletec_exc.error_message, MessageStyle.Error);

                return error_code_to_return.ToString();
            }
                
            if (e.GetType () == typeof(FileStoreException))
            {
                FileStoreException ftp_exc = e as FileStoreException;

                int error_code_to_return;

                if (return_negative_error_code)
                {
                    error_code_to_return = -1 * ftp_exc.ErrorCode;
                }
                else
                {
                    error_code_to_return = ftp_exc.ErrorCode;
                }

                ShowMessage(command_name_originating_the_exception + " exception caught. Error code: " + error_code_to_return.ToString(), MessageStyle.Error);
                ShowMessage(ftp_exc.ErrorMessage, MessageStyle.Error);

                return error_code_to_return.ToString();
            }
            else
            {
                // Any other exception maps to 15000 (or -15000), and its Message is shown in place
                // of a script error text.
                int error_code_to_return;

                if (return_negative_error_code)
                {
                    error_code_to_return = -15000;
                }
                else
                {
                    error_code_to_return = 15000;
                }

                // Two Error-style messages are shown, the code and then the text, so they appear
                // even at Silent detail.
                ShowMessage(command_name_originating_the_exception + " exception caught. Error code: " + error_code_to_return.ToString(), MessageStyle.Error);
                ShowMessage(e.Message, MessageStyle.Error);

                return error_code_to_return.ToString();            
            }
        }

        /// <summary>
        /// Outputs message to an output device.
        /// </summary>

        public void ShowMessage(String msg, MessageStyle message_style = MessageStyle.Normal, ScriptExtractToShowSyntaxError script_extract = null)
        {
            // Messages are shown unless the current detail level hides their style; an unknown
            // detail level hides nothing.
            bool do_show_message = true;

            switch (this.outputDetail)
            {
                case OutputDetailType.Silent:
                    // Silent hides everything except other styles such as Error.
                    switch (message_style)
                    {
                        case MessageStyle.Command_Header:
                        case MessageStyle.Normal:
                        case MessageStyle.Server_Conversation:
                        case MessageStyle.Debug:
                            do_show_message = false;
                            break;

                        default:
                            break;
                    }
                    break;

                case OutputDetailType.Normal:
                    // Normal hides only server dialogue and debug output.
                    switch (message_style)
                    {
                        case MessageStyle.Server_Conversation:
                        case MessageStyle.Debug:
                            do_show_message = false;
                            break;
                    }
                    break;

                case OutputDetailType.Verbose:
                    switch (message_style)
                    {
                        case MessageStyle.Debug:
                            do_show_message = false;
                            break;
                    }
                    break;

                // Debug shows every style.
                case OutputDetailType.Debug:
                    do_show_message = true;
                    break;

                default:
                    break;
            }

            if (do_show_message)
            {
                // Filtered messages are neither displayed nor logged; whatever is displayed is
                // also written to the log when one is open.
                showMessageCallback(msg, message_style);
                WriteToLogFile(msg, message_style);
            }
        }

        /// <summary>
        /// This function outputs file or folder operation message to file and folder window.
        /// </summary>

        public void ShowMessageFileOrFolderAction(String action, String explanation, String path, bool hide_on_silent = false, Int32 indentation_level = 0)
        {
            // The action is hidden only when hide_on_silent is true and the detail level is
            // Silent; in every other case it is both displayed and logged.
            if (hide_on_silent == false || (hide_on_silent == true && this.outputDetail != OutputDetailType.Silent))
            {
                showFileOrFolderActionCallback(action, explanation, path, indentation_level);
                WriteFileActionToLog(action, explanation, path);
            }
        }


        /// <summary>
        /// Write message to log file. 
        /// </summary>
        /// 
        private void WriteToLogFile(String msg, MessageStyle message_style)
        {
            try
            {
                // With no open log file, logging does nothing.
                if (logWriter == null)
                {
                    return;
                }                    

                string toWrite;
                // Error lines get an "<ERROR> " prefix, and a command header is preceded by a
                // blank line so each command starts a visible block in the log.
                if (message_style == MessageStyle.Error)
                {
                    toWrite = "<ERROR> " + msg;
                }
                else if (message_style == MessageStyle.Command_Header)
                {
                    logWriter.WriteLine("");
                    toWrite = msg;
                }
                else
                {
                    toWrite = msg;
                }

                logWriter.WriteLine(toWrite);
            }
            catch (Exception e)
            {
                // Write failures are swallowed so logging can't stop a script; only an exact
                // ThreadAbortException is rethrown.
                if (e.GetType() == typeof(System.Threading.ThreadAbortException))
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Write message to log file. 
        /// </summary>
        /// 
        private void WriteFileActionToLog(String action, String explanation, string path)
        {
            try
            {
                if (logWriter == null)
                {
                    return;
                }

                // An explanation is written in angle brackets, for example "Download <reason>
                // path"; an empty one leaves only action and path.
                if (explanation.Length > 0)
                {
                    logWriter.WriteLine (action + " <" + explanation + "> " + path);
                }
                else
                {
                    logWriter.WriteLine (action + " " + path);
                }
            }
            catch (Exception e)
            {
                // Same rule as WriteToLogFile: I/O errors are ignored and only a thread abort goes
                // on.
                if (e.GetType() == typeof(System.Threading.ThreadAbortException))
                {
                    throw;
                }
            }

        }

        /// Opens a log file.

        private void OpenLogFile(string log_file_name)
        {
            // Any previous log is closed first so only one writer is open at a time.
            if (logWriter != null)
            {
                logWriter.Close();
            }
            // Opens in append mode, so an existing log keeps its earlier content, and writes
            // UTF-8.
            logWriter = new StreamWriter(log_file_name, true, Encoding.UTF8);
            logWriter.AutoFlush = true; /// We don't want the log to be lost in case of unexpected program termination
        }

        /// <summary>
        /// Closes the log file.
        /// </summary>

        protected void CloseLogFile()
        {
            if (logWriter != null)
            {
                logWriter.Close();
            }
            // Resetting to null makes later log writes return early instead of using a closed
            // writer.
            logWriter = null;
        }

        /// <summary>
        /// Returns 0 for empty, non-numeric or out-of-range text, so "abc" and "99999999999" both
        /// read as 0.
        /// </summary>
        private Int32 ParseInt(string number_str)
        {
            Int32 result = 0;
            Int32.TryParse(number_str, out result);

            return result;
        }

        /// <summary>
        /// Converts string value to boolean.
        /// </summary>

        protected bool ConvertToBoolean(String s)
        {
            // Case-insensitive after trimming: " True " gives true; any other text, "1" included,
            // gives false.
            return s.ToUpperInvariant().Trim().Equals("TRUE");
        }

        /// <summary>
        /// Applies minus to the argument. The minus of a negative number is that number without
        /// its sign.
        /// </summary>

        protected string Neg(String a)
        {
            Int32 value;
            // A parsed negative value loses its leading sign after trimming: " -5" gives "5".
            // Anything else gets "-" prefixed, including non-numbers: "abc" gives "-abc".
            if (Int32.TryParse(a, out value) && value < 0)
            {
                return a.Trim().Substring(1);
            }
            return "-" + a;
        }

        /// <summary>
        /// Adds two literals. if both are numeric, then simple add function is used.
        /// If one is DateTime, adds seconds to DateTime value.
        /// </summary>

        protected string Add(String a, String b)
        {
            // The date check decides between integer arithmetic and date arithmetic.
            bool a_is_datetime = IsDateTime(a);
            bool b_is_datetime = IsDateTime(b);

            if (!a_is_datetime && !b_is_datetime)
            {
                // Non-numeric text counts as 0, so "7" + "abc" gives "7".
                return (ParseInt(a) + ParseInt(b)).ToString();
            }
            else if (a_is_datetime && !b_is_datetime)
            {
                /// Date + Seconds

                return AddDateToSecondsTimeSpan(a, b);
            }
            else if (!a_is_datetime && b_is_datetime)
            {
                // Addition is commutative here: seconds plus a date is handled as the date plus
                // the seconds.
                return AddDateToSecondsTimeSpan(b, a);
            }

            // Two dates can't be added, so the result is this error text, not an exception.
            return "Error: in mathematical expression Add()";
        }

        /// <summary>
        /// Substracts two literals. if both are numeric, then simple substract function is used.
        /// If one is DateTime, a) substracts seconds from DateTime value or b) substracts DateTime from DateTime
        /// </summary>

        protected string Substract(String a, String b)
        {
            bool a_is_datetime = IsDateTime(a);
            bool b_is_datetime = IsDateTime(b);

            // Numeric subtraction, with unparsable text as 0: "10" - "3" gives "7".
            if (!a_is_datetime && !b_is_datetime)
            {
                return (ParseInt(a) - ParseInt(b)).ToString();
            }
            else if (a_is_datetime && !b_is_datetime)
            {
                /// Date - Seconds

                return SubstractSecondsTimeSpanFromDate(a, b);
            }
            else if (a_is_datetime && b_is_datetime)
            {
                /// Date1 - Date2

                return SubstractDateFromDate(a, b);
            }

            // Reached only when a is a number and b is a date; the result is this error text.
            return "Error: in mathematical expression Substract()";
        }

        /// <summary>
        /// Multiplys two literals. DateTime cannot be multiplied.
        /// </summary>

        protected string Multiply(String a, String b)
        {
            // Dates are parsed as integers here, so a date operand counts as 0 when ParseInt can't
            // read it.
            return (ParseInt(a) * ParseInt(b)).ToString();
        }

        /// <summary>
        /// Divides two literals. DateTime cannot be divided.
        /// </summary>

        protected string Divide(String a, String b)
        {
            try
            {
                // Division is integer division truncated toward zero: "7" / "2" gives "3".
                return (ParseInt(a) / ParseInt(b)).ToString();
            }
            catch 
            {
                // A zero divisor, including unparsable text read as 0, throws, and the result
                // becomes Int32.MaxValue as text.
                return Int32.MaxValue.ToString();
            }
        }

        /// <summary>
        /// Concatenates two literals.
        /// </summary>

        protected string Concatenate(String a, String b)
        {
            return a + b;
        }

        /// <summary>
        /// Returns true or false depending whether one operand is or is not more
        /// than another.
        /// </summary>

        protected string IsMore(String a, String b)
        {
            // Dates are compared as dates only when both operands are dates; a single date falls
            // through to integer comparison.
            if (IsDateTime (a))
            {
                if (IsDateTime (b))
                {
                    if (ConvertStringToDateTime (a) > ConvertStringToDateTime (b))
                    {
                        return "true";
                    }
                    else
                    {
                        return "false";
                    }
                }
            }

            // Numeric comparison, not text comparison: "10" is more than "9", which would not hold
            // alphabetically.
            if (ParseInt(a) > ParseInt(b))
            {
                return "true";
            }
            else
            {
                return "false";
            }
        }

        /// <summary>
        /// Returns true or false depending whether one operand is or is not more or equal
        /// than another.
        /// </summary>

        protected string IsMoreOrEqual(String a, String b)
        {
            // Same rule as IsMore: date comparison only if both sides are dates.
            if (IsDateTime (a))
            {
                if (IsDateTime (b))
                {
                    if (ConvertStringToDateTime (a) >= ConvertStringToDateTime (b))
                    {
                        return "true";
                    }
                    else
                    {
                        return "false";
                    }
                }
            }

            if (ParseInt(a) >= ParseInt(b))
            {
                return "true";
            }
            else
            {
                return "false";
            }
        }

        /// <summary>
        /// Returns true or false depending whether one operand is or is not less
        /// than another.
        /// </summary>

        protected string IsLess(String a, String b)
        {
            // Same rule as IsMore, with the opposite comparison.
            if (IsDateTime(a))
            {
                if (IsDateTime(b))
                {
                    if (ConvertStringToDateTime(a) < ConvertStringToDateTime(b))
                    {
                        return "true";
                    }
                    else
                    {
                        return "false";
                    }
                }
            }

            if (ParseInt(a) < ParseInt(b))
            {
                return "true";
            }
            else
            {
                return "false";
            }
        }

        /// <summary>
        /// Returns true or false depending whether one operand is or is not less or equal
        /// than another.
        /// </summary>

        protected string IsLessOrEqual(String a, String b)
        {
            // Same rule as IsMore: a date compared with a number is read as integers.
            if (IsDateTime (a))
            {
                if (IsDateTime (b))
                {
                    if (ConvertStringToDateTime (a) <= ConvertStringToDateTime (b))
                    {
                        return "true";
                    }
                    else
                    {
                        return "false";
                    }
                }
            }

            if (ParseInt(a) <= ParseInt(b))
            {
                return "true";
            }
            else
            {
                return "false";
            }
        }

        /// <summary>
        /// Returns true or false depending whether one operand is equal
        /// to another.
        /// </summary>

        protected string IsEqual (String a, String b)
        {
            // Ordinal, case-sensitive text comparison with no number parsing, so "5" and "05" are
            // not equal; a null a throws.
            if (a.Equals (b))
            {
                return "true";
            }
            else
            {
                return "false";
            }
        }

        /// <summary>
        /// Returns true or false depending whether one operand is not equal
        /// to another.
        /// </summary>

        protected string IsNotEqual (String a, String b)
        {
            // The negation of IsEqual's ordinal comparison, so "ABC" and "abc" count as not equal.
            if (!a.Equals (b))
            {
                return "true";
            }
            else
            {
                return "false";
            }
        }

        /// <summary>
        /// And function between two operands.
        /// </summary>

        protected string And(String a, String b)
        {
            // Both operands must read as "true" through ConvertToBoolean; any other text counts as
            // false.
            if (ConvertToBoolean(a))
            {
                if (ConvertToBoolean(b))
                {
                    return "true";
                }
            }

            return "false";
        }

        /// <summary>
        /// Or function between two operands.
        /// </summary>

        protected string Or(String a, String b)
        {
            // The second operand is parsed only when the first is not true.
            if (ConvertToBoolean(a) || ConvertToBoolean(b))
            {
                return "true";
            }
            else
            {
                return "false";
            }
        }

        /// <summary>
        /// Not function between two operands.
        /// </summary>

        protected string Not(String s)
        {
            // Any text other than "true" (ignoring case and spaces) counts as false, so Not("yes")
            // gives "true".
            if (ConvertToBoolean(s))
            {
                return "false";
            }
            else
            {
                return "true";
            }
        }

        /// <summary>
        /// Abstract function that runs the command. Specific command derives from
        /// this base class and overrides the function defining its actions
        /// implementation.
        /// </summary>

        abstract public void Run();

    }
}
