// Not built: the other version of these members is the one built.
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using MailBee;
using Rebex.Net;
using System.Windows.Controls;
using System.Windows.Documents;
using LogicNP.CryptoLicensing;
using System.Diagnostics;
using App;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        /// <summary>
        /// This returns the number of items in a delimited list as text, counted as the occurrences
        /// of Variables.DELIMITER plus one, so two delimiters give "3". Empty items count as well:
        /// a list ending in a delimiter counts one more than its visible items.
        /// </summary>
        protected string CountElements(string list)
        {
            try
            {
                ShowMessage(EncodedStringTable.ReadString(22013) + list + EncodedStringTable.ReadString(6324), MessageStyle.Command_Header, null);
                // An empty or whitespace-only list skips the count and returns the fixed result
                // below. A null list throws in Trim and is handled by ExceptionHandler.
                if (list.Trim().Count() > 0)
                {
                    int count = list.Count((c) => c == Variables.DELIMITER) + 1;
                    return count.ToString();
                }
                return EncodedStringTable.ReadString(11111);
            }
            catch (Exception ex)
            {
                return ExceptionHandler(ex, EncodedStringTable.ReadString(22044), false);
            }
        }

        /// <summary>
        /// This runs an external command in a hidden child process and shows its standard output
        /// and standard error as normal messages. It returns the process exit code as text.
        /// </summary>
        protected string Exec(string external_command)
        {
            try
            {
                ShowMessage(EncodedStringTable.ReadString(22071) + external_command + EncodedStringTable.ReadString(6324), MessageStyle.Command_Header, null);

                // UseShellExecute must be false for standard output and standard error to be
                // redirected. CreateNoWindow and the Hidden style keep a console window from
                // appearing.
                Process proc = System.Diagnostics.Process.Start(new ProcessStartInfo(EncodedStringTable.ReadString(22084), EncodedStringTable.ReadString(22091) + external_command + EncodedStringTable.ReadString(3837))
                {
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                });

                var cmd_stdout = proc.StandardOutput;
                var cmd_stderr = proc.StandardError;
                string stdout, stderror;

                // ReadToEnd blocks until each stream closes, so the first pass collects all
                // output. Later passes, while waiting for the exit, read empty strings. Stderr is
                // read meanwhile, so a command that fills it first does not wait for it.
                do
                {
                    System.Threading.Tasks.Task<string> stderr_read = cmd_stderr.ReadToEndAsync();
                    stdout = cmd_stdout.ReadToEnd();
                    ShowMessage(stdout, MessageStyle.Normal, null);
                    stderror = stderr_read.Result;
                    ShowMessage(stderror, MessageStyle.Normal, null);
                }
                while (!proc.WaitForExit(200));

                // The exit code is read before Dispose, which releases the process resources the
                // property reads from.
                int ExitCode = proc.ExitCode;
                proc.Dispose();
                return ExitCode.ToString();
            }
            catch (Exception ex)
            {
                return ExceptionHandler(ex, EncodedStringTable.ReadString(22106), false);
            }
        }

        /// <summary>
        /// This shows the command header, then reports the finished state to
        /// report_finished_callback with the parsed code, or 0 when s is null. It then ends the
        /// whole host process with Environment.Exit.
        /// </summary>
        protected string Exit(string s)
        {
            try
            {
                if (s != null)
                {
                    ShowMessage(EncodedStringTable.ReadString(22115) + s + EncodedStringTable.ReadString(6324), MessageStyle.Command_Header, null);
                }
                else
                {
                    ShowMessage(EncodedStringTable.ReadString(22128), MessageStyle.Command_Header, null);
                }

                if (s != null)
                {
                    report_finished_callback(ParseInt(s), true);
                }
                else
                {
                    report_finished_callback(0, true);
                }

                Environment.Exit(ParseInt(s));
                // This line is not reached once Environment.Exit ends the process, but the
                // compiler still requires a return on this path.
                return EncodedStringTable.ReadString(10640);
            }
            catch (Exception ex)
            {
                return ExceptionHandler(ex, EncodedStringTable.ReadString(22141), false);
            }
        }

        /// <summary>
        /// This reads an environment variable of the current process. An unset name gives
        /// Variables.EMPTY instead of null, so the result is always a string.
        /// </summary>
        protected string GetEnv(string s)
        {
            try
            {
                ShowMessage(EncodedStringTable.ReadString(22150) + s + EncodedStringTable.ReadString(6324), MessageStyle.Command_Header, null);
                var v = Environment.GetEnvironmentVariable(s);
                if (v == null) { v = Variables.EMPTY; }
                return v;
            }
            catch (Exception ex)
            {
                return ExceptionHandler(ex, EncodedStringTable.ReadString(22167), false);
            }
        }
    }
}
