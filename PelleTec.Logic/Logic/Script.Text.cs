// Named resources the text, output, process and connection-setting commands read, written in
// their plainest form, each value fitting its key and its callers.

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        /// <summary>
        /// Settings of COUNTELEMENTS; _Semicolon is also the separator GETLIST joins names with.
        /// </summary>
        private static class Settings
        {
            internal static class Default
            {
                internal const string _InfoMsgNewestScriptCountElementList = "CountElements: ";
                internal const string _InfoMsgNewestScriptCountElementList2 = "";
                internal const string _Semicolon = ";";
                internal const string _zero = "0";
                internal const string _pageCountElements = "CountElements";
            }
        }

        /// <summary>
        /// Texts of TEXTCUT, TEXTREPLACE, TEXTINDEXOF and TEXTLENGTH, and of the exclusion list's AddItem errors.
        /// </summary>
        private static class Strings
        {
            internal static class DICTIONARY
            {
                /// <summary>TEXTCUT length 0: to the end of the text.</summary>
                internal const string Default = "0";
            }

            internal static class ERRORS
            {
                internal const string TEXT_CUT_INVALID_PARAMETERS = "The start must be a whole number from 1, the length a whole number from 0.";
                internal const string TEXT_CUT_ERROR = "TextCut";
                internal const string TEXT_SCRATCH_ERROR = "TextReplace";
                internal const string TEXT_INDEX_OF_ERROR = "TextIndexOf";
                internal const string TEXT_LENGTH_ERROR = "TextLength";
                internal const string EXCLUDE_INVALID_FILENAME = "An exclusion name must not contain a folder separator ('/' for REMOTE, '\\' for LOCAL).";
                internal const string EXCLUDE_INVALID_PATH = "An exclusion folder must use its own separator: '/' for REMOTE, '\\' for LOCAL.";
            }
        }

        private static class ERROR_CODES
        {
            internal const int TEXT_CUT_INVALID_PARAMETERS = 18091;
        }

        /// <summary>
        /// Results of SETTIMEOUT, SETKEYFILE and ISCONNECTED: "" for success, and the "1"/"0"
        /// true and false values EXIST and MATCH return.
        /// </summary>
        private static class ReturnValue
        {
            internal const string ReturnValueEmpty = "";
            internal const string ReturnValueConnected = "1";
            internal const string ReturnValueNotConnected = "0";
        }
    }
}

namespace PelleTec.Logic.Resources
{
    /// <summary>
    /// Texts of SETTIMEOUT, ISCONNECTED and SETKEYFILE.
    /// </summary>
    internal static class Resources
    {
        internal const string s_timeout_given_param = "SetTimeout: ";
        internal const string s_port_example = " (a whole number)";
        internal const string s_timeout_set = "Timeout set to ";
        internal const string s_port_seconds = " seconds.";
        internal const string PelleTecCommandException_invalid_timeout = "The timeout must be a whole number of seconds, 1 or more.";
        internal const string ExceptionHandler_setting_timeout_failed = "SetTimeout";
        internal const string PelleTecCommandException_isconnected_called = "IsConnected";
        internal const string PelleTecCommandException_connected = "Connected.";
        internal const string PelleTecCommandException_not_connected = "Not connected.";
        internal const string ExceptionHandler_is_connected = "IsConnected";
        internal const string sftp_key_file_given_param = "SetKeyFile: ";
        internal const string sftp_key_file_uri_format = @"^[^<>""|?*]+$";
        internal const string sftp_key_file_uri_format_invalid = "The key file name is not a valid file path.";
        internal const string sftp_key_file_path_doesnt_exist = "The key file does not exist.";
        internal const string sftp_key_file_selected = "Key file: ";
        internal const string ExceptionHandler_setting_username_failed = "SetKeyFile";
    }
}
