// Named resources the engine reads (Constants, Messages, Global.Values string tables, the error codes):
// written in their plainest form, each value fitting its key and its callers.
using System.Collections.Generic;

namespace PelleTec
{
    /// <summary>
    /// The error codes have fixed numbers from 18001 upward, so each member keeps its number even
    /// if members are reordered or new ones are added.
    /// </summary>
    public enum Error
    {
        Logic_Script_NotConnected = 18001,
        Logic_Script_SetFileTime_WrongFormat = 18002,
        Script_GetFile_IncorrectCommandFormat = 18003,
    }
}

namespace PelleTec.Logic
{
    /// <summary>
    /// Fixed strings for folder masks, folder names and command error text. Dir_separator is the
    /// only member here that is not a compile-time constant.
    /// </summary>
    public static class Constants
    {
        public const string Empty_String = "";
        public const string Dir_all = "*";
        /// <summary>
        /// The table holds two forms of the mask for every entry in a folder: the bare star in
        /// Dir_all and star-dot-star here.
        /// </summary>
        public const string Dir_all2 = "*.*";
        public const string Dir_parent_up = "..";
        /// <summary>
        /// This field is static readonly rather than const because Path.DirectorySeparatorChar is
        /// only known at run time. It is a backslash on Windows and a slash on Unix-like systems.
        /// </summary>
        public static readonly string Dir_separator = System.IO.Path.DirectorySeparatorChar.ToString();
        public const string Folder_INOUT = "TRANSFER";
        public const string Folder_Excluded = "excluded";
        public const string Logic_Script_NotConnected = "Not connected to a server.";
        /// <summary>
        /// The text starts with a space so it can follow the rejected input directly, as in the
        /// input followed by " is not a date and time in the form...".
        /// </summary>
        public const string Logic_Script_SetFileTime_WrongFormat = " is not a date and time in the form YYYY-MM-DD HH:MM:SS.";
        /// <summary>
        /// The named groups are year, month, day, hours, minutes and seconds. The year must have
        /// exactly four digits and every other part one or two. Whitespace may surround the text,
        /// and at least one whitespace character must separate date from time. Values are not
        /// range-checked, so a month of 13 or a minute of 99 still matches.
        /// </summary>
        public const string Regex_SetFileTime = @"^\s*(?<year>\d{4})-(?<month>\d{1,2})-(?<day>\d{1,2})\s+(?<hours>\d{1,2}):(?<minutes>\d{1,2}):(?<seconds>\d{1,2})\s*$";
        public const string Script_GetFile_IncorrectCommandFormat = "Incorrect command format: a file name is needed.";
    }

    /// <summary>
    /// These are fragments of command headers and results that read as one message once joined. For
    /// example, Message_GetFile_Var1 + name + Script_GetFile_Var2 gives "GETFILE(name)", and
    /// putting Script_GetFile_Var3 in place of Var2 gives "GETFILE(name, SUBDIRS)".
    /// </summary>
    public static class Messages
    {
        /// <summary>
        /// Message_DotDot holds only a closing parenthesis, not two dots.
        /// </summary>
        public const string Message_DotDot = ")";
        public const string Message_SetFileTime_Var1 = "SETFILETIME(LOCAL, ";
        public const string Message_SetFileTime_Var2 = ", ";
        public const string Message_SetFileTime_Var3 = "SETFILETIME(REMOTE, ";
        public const string Message_SetFileTime_SetLocalFileTime_Var1 = "Setting the time of ";
        public const string Message_SetFileTime_SetLocalFileTime_Var2 = " to ";
        public const string Message_SetFileTime_ErrorCatch = "SETFILETIME ERROR: ";
        public const string Message_GetFile_Var1 = "GETFILE(";
        public const string Script_GetFile_Var2 = ")";
        public const string Script_GetFile_Var3 = ", SUBDIRS)";
        public const string Message_GetFile_ErrorCatch = "GETFILE ERROR: ";
        public const string Message_PutFile_Var1 = "PUTFILE(";
        public const string Script_PutFile_Var2 = ")";
        public const string Script_PutFile_Var3 = ", SUBDIRS)";
        public const string Message_PutFile_ErrorCatch = "PUTFILE ERROR: ";
        public const string Message_GetFile2_Var1 = "GETFILE2(";
        public const string Script_GetFile2_Var2 = ", ";
        public const string Script_GetFile2_Var3 = ")";
        public const string Message_GetFile2_ErrorCatch = "GETFILE2 ERROR: ";
        /// <summary>
        /// The LOCALCHDIR notice comes in three pieces, with the local folder name going between
        /// the second and third.
        /// </summary>
        public const string Messages_Script_CD_Enabled_Var1 = "LOCALCHDIR is in effect:";
        public const string Messages_Script_CD_Enabled_Var2 = "files go to the local folder ";
        public const string Messages_Script_CD_Enabled_Var3 = ".";
        public const string Message_TransferActivity_NoFilesTransferred = "No files were transferred.";
        public const string Message_Regex_GetFile_NoRemoteFilesMatch = "No remote files match ";
        public const string Message_Regex_PutFile_NoRemoteFilesMatch = "No local files match ";
    }

    /// <summary>
    /// These string tables are read by key through StringTableValues.GetValue.
    /// </summary>
    public static class Global
    {
        public static class Values
        {
            /// <summary>
            /// This table maps each key to a message or command header. D_COMMON_SUCCESS_CODE holds
            /// the text "0", not a number. D_OPENHOST_MSG_004 closes an OPENHOST header with four
            /// asterisks in its last place.
            /// </summary>
            public static readonly StringTableValues STRINGTABLE_STRING = new StringTableValues(new Dictionary<string, string>
            {
                { "D_COMMON_SUCCESS_CODE", "0" },
                { "D_COMMON_PRIFIXTEXT_1", "Connecting to " },
                { "D_UNEXPECTED_EXCEPTION", "Unexpected error." },
                { "D_UNMATCHED_PARAMETRS", "A password was given without a user name." },
                { "D_UNINITIALIZED_LOGFILE", "No log file is open." },
                { "D_STOPLOG_MSG_003", "STOPLOG" },
                { "D_STOPLOG_MSG_004", "Log file closed." },
                { "D_STOPLOG_NAME", "STOPLOG" },
                { "D_DEBUG_MSG_005", "DEBUG(TRUE)" },
                { "D_DEBUG_MSG_006", "Debug output is on: the server conversation is shown." },
                { "D_DEBUG_MSG_007", "DEBUG(FALSE)" },
                { "D_DEBUG_MSG_008", "Debug output is off." },
                { "D_WARNING_DEFAULTLOGTYPE", "Warning: the output detail changes from normal to debug." },
                { "D_OPENHOST_MSG_001", ", " },
                { "D_OPENHOST_MSG_002", "OPENHOST(" },
                { "D_OPENHOST_MSG_004", ", ****)" },
                { "D_OPENHOST_MSG_005", ")" },
                { "D_OPENHOST_MSG_006", "Key file: " },
                { "D_OPENHOST_MSG_007", "Connected." },
                { "D_OPENHOST_STATUSBAR_ANONYMOUSLY", " anonymously" },
                { "D_OPENFILE_NAME", "OPENHOST" },
                { "D_NOTE_PORT_ASSOCIATE", "Note: plain FTP; the port set with SETPORT is kept." },
                { "D_WARNING_MSG_002", "Closing the open connection first." },
                { "D_WARNING_MSG_003", "The address asks for explicit FTPS: the session changes." },
                { "D_WARNING_MSG_004", "The address asks for implicit FTPS: the session changes." },
                { "D_WARNING_MSG_005", "Using the default port 21." },
                { "D_WARNING_MSG_006", "Using the default port 990." },
                { "D_WARNING_MSG_007", "The address asks for SFTP: the session changes." },
                { "D_WARNING_MSG_008", "Using the default port 22." },
                { "D_CLOSEHOST_MSG_001", "CLOSEHOST" },
                { "D_CLOSEHOST_MSG_002", "Connection closed." },
                { "D_CLOSEHOST_NAME", "CLOSEHOST" },
                { "D_SETPROTOCOL_MSG_003", "SETPROTOCOL(FTP)" },
                { "D_SETPROTOCOL_MSG_004", "SETPROTOCOL(SFTP)" },
                { "D_SETPROTOCOL_MSG_005", "SETPROTOCOL(FTPS)" },
                { "D_SETPROTOCOL_MSG_006", "Protocol: FTP." },
                { "D_SETPROTOCOL_MSG_007", "Protocol: FTPS." },
                { "D_SETPROTOCOL_MSG_008", "Protocol: FTPS with implicit TLS." },
                { "D_SETPROTOCOL_MSG_009", "SETPROTOCOL(FTPS_EXPLICIT)" },
                { "D_SETPROTOCOL_MSG_010", "SETPROTOCOL(FTPS_IMPLICIT)" },
                { "D_SETPROTOCOL_MSG_011", "Protocol: FTPS with explicit TLS, data encrypted." },
                { "D_SETPROTOCOL_MSG_012", "Protocol: SFTP." },
                { "D_SETPROTOCOL_MSG_013", "SETPROTOCOL(FTPS_EXPLICIT_ENCRYPT_DATA)" },
                { "D_SETPROT_NAME", "SETPROTOCOL" },
                { "D_SETPORT_MSG_003", "SETPORT(" },
                { "D_ENCRYPT_DOLLAR", ")" },
                { "D_SETPORT_MSG_005", "Port set to " },
                { "D_SETPORT_ERRMSG_002", "The port must be a number from 1 to 65535." },
                { "D_SETPORT_NAME", "SETPORT" },
            });

            public static readonly StringTableValues STRINGTABLE_REG = new StringTableValues(new Dictionary<string, string>
            {
                { "D_URL1_FTP_REGEX", @"^[a-z]+://" },
                { "D_URL2_FTPS_EXPLICIT_REGEX", @"^ftpes://" },
                { "D_URL3_FTPS_IMPLICIT_REGEX", @"^ftps://" },
                { "D_URL4_SFTP_REGEX", @"^sftp://" },
            });
        }

        /// <summary>
        /// The table keeps the very dictionary passed to its constructor, with no copy. Any later
        /// change to that dictionary shows through GetValue.
        /// </summary>
        public class StringTableValues
        {
            private readonly Dictionary<string, string> values;

            public StringTableValues(Dictionary<string, string> values)
            {
                this.values = values;
            }

            public string GetValue(string key)
            {
                // The dictionary indexer gives no fallback text: an unknown key throws
                // KeyNotFoundException and a null key throws ArgumentNullException. The
                // dictionaries above use the default case-sensitive comparer, so "d_setport_name"
                // does not find "D_SETPORT_NAME".
                return values[key];
            }
        }
    }
}
