// Not built: the other version of these members is the one built.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Text.RegularExpressions;
using System.Linq;
using App.Ftp;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        /// <summary>
        /// The class keeps two separate lists: localExclusions for uploads, emptied by ClearUpload,
        /// and remoteExclusions for downloads, emptied by ClearDownload. Each item records a name,
        /// whether it is a folder, and a path.
        /// </summary>
        public class ExclusionList
        {
            private List<ExclusionItem> localExclusions = new List<ExclusionItem>();
            private List<ExclusionItem> remoteExclusions = new List<ExclusionItem>();

            private class ExclusionItem
            {
                public bool is_dirname;
                public string file_or_dirname;
                public string path;
            }

            public ExclusionList()
            {
            }

            public void ClearUpload()
            {
                localExclusions.Clear();
            }

            public void ClearDownload()
            {
                remoteExclusions.Clear();
            }


            /// <summary>
            /// This is true when text_to_search begins with text_to_find under the current thread's
            /// culture rules. Note that the first parameter is the text being looked for. An empty
            /// text_to_find gives true, because IndexOf finds an empty string at position 0.
            /// </summary>
            private bool StartsWithCurrentCulture(string text_to_find, string text_to_search)
            {
                return Thread.CurrentThread.CurrentCulture.CompareInfo.IndexOf(text_to_search, text_to_find) == 0;
            }

        }

        public class ScriptExtractToShowSyntaxError
        {
            public string script_line_before_error_1;
            public string script_line_before_error_2;
            public string script_error_line_extract;
            public string script_line_after_error_1;
            public string script_line_after_error_2;
        }

        public class ThreadAbortExceptionExtraInfo
        {
            public bool exit_program;
        }

        /// <summary>
        /// The exception carries the command name, a numeric code and message text in public
        /// fields. The base Exception is built without a message, so the text is found in
        /// error_message and not in Message.
        /// </summary>
        public class PelleTecCommandException : Exception
        {
            public int error_code;
            public string command_being_run = "";
            public string error_message = "";

            public PelleTecCommandException(string command_name_param, int error_code_param, string error_message_param)
            {
                command_being_run = command_name_param;
                error_code = error_code_param;
                error_message = error_message_param;
            }

            /// <summary>
            /// Both the code and the text are taken from the file-transfer exception.
            /// </summary>
            public PelleTecCommandException(string command_name_param, FtpServiceException file_transfer_exception)
            {
                command_being_run = command_name_param;
                error_code = file_transfer_exception.error_code;
                error_message = file_transfer_exception.error_message;
            }

            /// <summary>
            /// This parameterless form is what object initializers use, as in the throws that set
            /// only error_message and error_code.
            /// </summary>
            public PelleTecCommandException()
            {
                command_being_run = "";
                error_code = 0;
                error_message = "";
            }
        }

        // Get a variables value by name
        // each value is a string
        private static class VariableStore
        {
            /// <summary>
            /// One dictionary is shared by all Script instances in the process, because the class
            /// and field are static. Names compare case-insensitively under the invariant culture,
            /// so "Path" and "PATH" are the same variable.
            /// </summary>
            private static Dictionary<string, string> variables;
            static VariableStore()
            {
                variables = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            }

            public static string GetVariableValue(string variable_name)
            {
                // Reading a name that has never been set adds it with the empty string and returns
                // "". A read therefore never fails, and later reads see that same "" until a value
                // is set.
                if (variables.ContainsKey(variable_name))
                {
                    return variables[variable_name];
                }
                else
                {
                    // no value, create a variable, store it and return ""
                    variables.Add(variable_name, "");
                    return "";
                }
            }

            public static void SetVariableValue(string variable_name ,string variable_value)
            {
                // Setting a name overwrites its value if it exists and adds it if not.
                if (variables.ContainsKey(variable_name))
                {
                    variables[variable_name] = variable_value;
                }
                else
                {
                    variables.Add(variable_name, variable_value);
                }
            }
        }
    }
}
