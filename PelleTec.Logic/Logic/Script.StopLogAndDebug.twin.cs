// Not built: the other version of these members is the one built.
using System;
using System.IO;
using System.Text.RegularExpressions;
using App.Ftp;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        /// <summary>
        /// Returns an empty string once CloseLogFile has run. When no log is open, the exception
        /// thrown below is caught, and the string from ExceptionHandler becomes the result, so the
        /// failure reaches the caller as a return value.
        /// </summary>
        protected string StopLog()
        {
            try
            {
                ShowMessage("StopLog", MessageStyle.Operation, null);

                // A null writer means no log is open, so there is nothing to close.
                if (logWriter == null)
                {
                    throw new PelleTecCommandException() { error_message = "NotLog", error_code = 1 };
                }

                CloseLogFile();

                ShowMessage("StopLogFile", MessageStyle.Operation, null);
                return "";
            }
            catch (Exception ex)
            {
                return ExceptionHandler(ex, "LogTo");
            }
        }

        /// <summary>
        /// Sets the output detail and whether the server conversation is reported. True selects
        /// Debug and hooks ReportServerConversationCallBack into the conversation's log callback;
        /// false selects Silent and clears that callback. The result is always an empty string.
        /// </summary>
        protected string Debug(bool enable)
        {

            if (enable)
            {
                ShowMessage("SwitchToDebugMode", MessageStyle.Operation, null);

                // This extra notice appears only when leaving Silent mode.
                if (this.outputDetail == OutputDetailType.Silent)
                {
                    ShowMessage("NormalOutput_2", MessageStyle.Operation, null);
                }

                this.outputDetail = OutputDetailType.Debug;
                ShowMessage("DebugOutput_1", MessageStyle.Operation, null);
                conversation.m_LogCallBack = new ConversationHost.ConversationCallback(ReportServerConversationCallBack);
            }
            else
            {
                ShowMessage("SwitchToSilentMode", MessageStyle.Operation, null);
                this.outputDetail = OutputDetailType.Silent;

                ShowMessage("SwitchToSilentMode2", MessageStyle.Operation, null);
                conversation.m_LogCallBack = null;
            }
            return "";
        }
    }
}
