/*
 * Nested helper types for Script: an exclusion list that decides whether a file or directory is
 * skipped during uploads (local side) or downloads (remote side), a process-wide store of script
 * variables, plain data holders for syntax-error context and thread-abort information, and the
 * exception that script commands throw. Entries are added to the exclusion list with AddItemLocal
 * or AddItemRemote, and later queried with the four Does…Match methods. ClearUpload and
 * ClearDownload empty one side each. The add methods reject badly formed names or paths by
 * throwing PelleTecCommandException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.IO;

using App;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {







        
        /// <summary>
        /// Keeps two independent lists: local entries feed the upload checks and remote entries
        /// feed the download checks. An entry matches when its wildcard name matches and its path
        /// condition (none, exact, or substring) holds.
        /// </summary>
        public class ExclusionList
        {
            private class ExclusionEntry
            {
                // This field is true if the item is a directory name and otherwise assumed to be 
                // the filename of a file.
                public bool is_dirname;
                /// <summary>
                /// Wildcard pattern where '*' and '?' are allowed, matched case-insensitively
                /// against names. Local entries store it upper-cased.
                /// </summary>
                public string file_or_dirname;
                /// <summary>
                /// Normalized with a single trailing separator. For local entries it is "" when no
                /// location was given, and "" means the entry matches in any directory.
                /// </summary>
                public string path;
            }

            private List<ExclusionEntry> uploadExclusions = new List<ExclusionEntry>();
            private List<ExclusionEntry> downloadExclusions = new List<ExclusionEntry>();

            public ExclusionList()
            {
            }

            /// <summary>
            /// Builds a download-side entry. It throws error code 18011 for a bad name and 18012
            /// for a bad path, before anything is added.
            /// </summary>
            public void AddItemRemote(bool is_dirname, string filename_or_dirname, string path)
            {
                // Remote names may not contain '/', and remote paths may not contain '\\'. The
                // path is stored with '/' separators.
                if (filename_or_dirname.Contains('/'))
                {
                    throw new PelleTecCommandException() { error_message = Strings.ERRORS.EXCLUDE_INVALID_FILENAME, error_code = 18011 };
                }
                if (path.Contains('\\'))
                {
                    throw new PelleTecCommandException() { error_message = Strings.ERRORS.EXCLUDE_INVALID_PATH, error_code = 18012 };
                }
                // A path longer than one character is stored with exactly one trailing '/', so
                // "dir//" becomes "dir/". A path of one character or less is stored unchanged.
                if (path.Length > 1)
                {
                    path = path.TrimEnd('/') + "/";
                }
                downloadExclusions.Add(new ExclusionEntry()
                {
                    is_dirname = is_dirname,
                    file_or_dirname = filename_or_dirname,
                    path = path,
                });
            }

            /// <summary>
            /// Builds an upload-side entry. It throws error code 18021 for a bad name and 18022 for
            /// a bad path. Because the check runs on the upper-cased name, that name is what gets
            /// stored.
            /// </summary>
            public void AddItemLocal(bool is_dirname, string filename_or_dirname, string path)
            {
                string file_or_dirname = filename_or_dirname.ToUpper();
                if (file_or_dirname.Contains("\\"))
                {
                    throw new PelleTecCommandException() { error_message = Strings.ERRORS.EXCLUDE_INVALID_FILENAME, error_code = 18021 };
                }
                if (path.Contains('/'))
                {
                    throw new PelleTecCommandException() { error_message = Strings.ERRORS.EXCLUDE_INVALID_PATH, error_code = 18022 };
                }
                // Local paths use '\\' separators. Unlike the remote list, a path of length 0 or 1
                // is stored as "" here, and longer paths get exactly one trailing '\\'.
                string path_adj = "";
                if (path.Length > 1)
                {
                    path_adj = path.TrimEnd('\\');
                    path_adj += "\\";
                }
                uploadExclusions.Add(new ExclusionEntry()
                {
                    is_dirname = is_dirname,
                    file_or_dirname = file_or_dirname,
                    path = path_adj,
                });
            }

            public void ClearUpload()
            {
                uploadExclusions.Clear();
            }

            public void ClearDownload()
            {
                downloadExclusions.Clear();
            }

            /// <summary>
            /// Returns true when any file entry (is_dirname false) on the upload list matches. The
            /// path is trimmed before it is compared, but the filename is matched as given.
            /// </summary>
            public bool DoesFileMatchUploadExclusionList(string local_path, string filename)
            {
                string local_path_local = local_path.Trim();
                string local_path_param = filename.Trim();

                bool excl = false;

                foreach (ExclusionEntry exitem in uploadExclusions.Where(e => e.is_dirname == false))
                {
                    // An empty path means the entry applies wherever the file is, so only the name
                    // is tested.
                    if (exitem.path.Length == 0)
                    {
                        excl = WildcardMatch(filename, exitem.file_or_dirname, false);
                    }
                    else
                    {
                        if (IsRootedPath(exitem.path))
                        {
                            // A rooted entry path must equal the caller's path, ignoring case. For
                            // example, an entry "\\.\\logs\\" matches ".\\LOGS\\" but not
                            // ".\\logs", so the caller must pass the same trailing separator.
                            excl = WildcardMatch(filename, exitem.file_or_dirname, false) && exitem.path.Equals(local_path_local, StringComparison.InvariantCultureIgnoreCase);
                        }
                        else
                        {
                            // An unrooted entry path matches when the caller's path contains it.
                            // For example, "logs\\" matches "C:\\app\\logs\\". The containment
                            // test uses current-culture comparison with default options, so it is
                            // case-sensitive.
                            excl = WildcardMatch(filename, exitem.file_or_dirname, false) && ContainsText(exitem.path, local_path_local);
                        }
                    }
                    // The first matching entry ends the search. A non-matching entry sets excl
                    // back to false, so only the entry that triggers the break decides the result.
                    if (excl)
                    {
                        break;
                    }
                }

                return excl;
            }

            /// <summary>
            /// Same rules as the file check, but only directory entries on the upload list are
            /// considered.
            /// </summary>
            public bool DoesDirectoryMatchUploadExclusionList(string local_path, string dirname)
            {
                string local_path_local = local_path.Trim();
                string local_path_param = dirname.Trim();

                bool excl = false;

                foreach (ExclusionEntry exitem in uploadExclusions.Where(e => e.is_dirname == true))
                {
                    if (exitem.path.Length == 0)
                    {
                        excl = WildcardMatch(dirname, exitem.file_or_dirname, false);
                    }
                    else
                    {
                        if (IsRootedPath(exitem.path))
                        {
                            excl = ((WildcardMatch(dirname, exitem.file_or_dirname, false)) && exitem.path.Equals(local_path_local, StringComparison.InvariantCultureIgnoreCase));
                        }
                        else
                        {
                            excl = ((WildcardMatch(dirname, exitem.file_or_dirname, false)) && ContainsText(exitem.path, local_path_local));
                        }
                    }
                    if (excl)
                    {
                        break;
                    }
                }

                return excl;
            }

            /// <summary>
            /// Same rules as the upload file check, applied to download entries and remote paths.
            /// </summary>
            public bool DoesFileMatchDownloadExclusionList(string remote_path, string filename)
            {
                string remote_path_local = remote_path.Trim();
                string remote_path_param = filename.Trim();

                bool excl = false;

                foreach (ExclusionEntry exitem in downloadExclusions.Where(e => e.is_dirname == false))
                {
                    if (exitem.path.Length == 0)
                    {
                        excl = WildcardMatch(filename, exitem.file_or_dirname, false);
                    }
                    else
                    {
                        if (IsRootedPath(exitem.path))
                        {
                            excl = ((WildcardMatch(filename, exitem.file_or_dirname, false)) && exitem.path.Equals(remote_path_local, StringComparison.InvariantCultureIgnoreCase));
                        }
                        else
                        {
                            excl = ((WildcardMatch(filename, exitem.file_or_dirname, false)) && ContainsText(exitem.path, remote_path_local));
                        }
                    }
                    if (excl)
                    {
                        break;
                    }
                }

                return excl;
            }

            /// <summary>
            /// Directory counterpart of the download file check.
            /// </summary>
            public bool DoesDirectoryMatchDownloadExclusionList(string remote_path, string dirname)
            {
                string remote_path_local = remote_path.Trim();
                string remote_path_param = dirname.Trim();

                bool excl = false;
                foreach (ExclusionEntry exitem in downloadExclusions.Where(e => e.is_dirname == true))
                {
                    if (exitem.path.Length == 0)
                    {
                        excl = WildcardMatch(dirname, exitem.file_or_dirname, false);
                    }
                    else
                    {
                        if (IsRootedPath(exitem.path))
                        {
                            excl = ((WildcardMatch(dirname, exitem.file_or_dirname, false)) && exitem.path.Equals(remote_path_local, StringComparison.InvariantCultureIgnoreCase));
                        }
                        else
                        {
                            excl = ((WildcardMatch(dirname, exitem.file_or_dirname, false)) && ContainsText(exitem.path, remote_path_local));
                        }
                    }
                    if (excl)
                    {
                        break;
                    }
                }

                return excl;
            }

            /// <summary>
            /// Converts a shell-style pattern into an anchored regex. For example, "*.tmp" escapes
            /// to "\\*\\.tmp", which becomes "^.*\\.tmp$". That regex matches "a.tmp" but not
            /// "a.tmp.bak". '?' matches exactly one character.
            /// </summary>
            internal static bool WildcardMatch(string text_to_search, string pattern, bool case_sensitive)
            {
                string regex_pattern = "^" + Regex.Escape(pattern).
                    Replace(@"\*", ".*").
                    Replace(@"\?", ".")
                    + "$";
                Regex regex;
                if (case_sensitive)
                {
                    regex = new Regex(regex_pattern);
                }
                else
                {
                    regex = new Regex(regex_pattern, RegexOptions.IgnoreCase);
                }
                // A new Regex is built on every call. All callers in this class pass
                // case_sensitive false.
                return regex.IsMatch(text_to_search);
            }

            /// <summary>
            /// Decides whether an entry path must match exactly (rooted) or may match as a
            /// substring.
            /// </summary>
            private bool IsRootedPath(string s)
            {
                // Any string containing '/' counts as rooted only when it starts with '/', or when
                // it is a single character. Otherwise the result depends on whether "./" or ".\\"
                // is followed by a letter or digit.
                if (s.Contains('/'))
                {
                    if (s.Length > 1)
                    {
                        return s[0] == '/';
                    }
                    return true;
                }
                else
                {
                    // Only the local-style form counts here. ".\\logs\\" contains ".\\l" and is
                    // rooted, while "C:\\data\\" and "logs\\" are not.
                    return Regex.IsMatch(s, @"(\.{1}/[a-zA-Z0-9])|(\.{1}\\[a-zA-Z0-9])");
                }
            }

            private bool ContainsText(string str, string str_to_check)
            {
                // The arguments are ordered so that str_to_check is searched for str.
                return (Thread.CurrentThread.CurrentCulture.CompareInfo.IndexOf(str_to_check, str) != -1);
            }
        }
        
        /// <summary>
        /// Static, so every Script instance and thread shares one set of variables for the life of
        /// the process.
        /// </summary>
        protected static class VariableStore
        {
            // Store the string variable name and what value it currently holds.
            // Variable names are matched case-insensitively.
            private static Dictionary<string, string> variables = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            /// <summary>
            /// A lookup of an unknown name records it with value "". From then on, ContainsKey
            /// reports it as declared.
            /// </summary>
            public static string GetVariableValue(string variable_name)
            {
                // Check if variable has been declared or not. 
                if (variables.ContainsKey(variable_name) == true)
                {
                    return variables[variable_name];
                }
                else
                {
                    // If variable isn't declared, then just return string.empty variable instead of a crash!
                    variables.Add(variable_name, "");
                    return "";
                }
            }

            /// <summary>
            /// Inserts the name or overwrites its existing value. Name comparison ignores case, so
            /// "Dir" and "DIR" refer to the same entry.
            /// </summary>
            public static void SetVariableValue(string variable_name, string variable_value)
            {
                if (variables.ContainsKey(variable_name) == true)
                {
                    variables[variable_name] = variable_value;
                }
                else
                {
                    variables.Add(variable_name, variable_value);
                }
            }

        }

        // This class extracts all of the data needed when showing a syntax error in a script file.
        // It pulls out two lines before and after the error line, plus the actual error line itself.
        public class ScriptExtractToShowSyntaxError
        {
            public string script_line_before_error_1;
            public string script_line_before_error_2;
            public string script_error_line_extract;
            public string script_line_after_error_1;
            public string script_line_after_error_2;
        }

        /// <summary>
        /// Holds a single flag, exit_program, alongside a thread abort.
        /// </summary>
        public class ThreadAbortExceptionExtraInfo
        {
            public bool exit_program;
        }
        // This class is the exception that gets thrown when an FTP command fails.
        // It keeps details of the offending command that threw the error, so info
        // about that can be read out later for the user to see. Then, the exeption
        // can be rethrown again if needed.
        public class PelleTecCommandException : Exception
        {
            /// <summary>
            /// The codes set in this file are 18011 and 18012 for remote exclusion input, and 18021
            /// and 18022 for local exclusion input.
            /// </summary>
            public int error_code;
            public string command_being_run = "";
            public string error_message = "";

            /// <summary>
            /// None of the constructors passes text to the base Exception, so the details are only
            /// in these public fields and not in Message.
            /// </summary>
            public PelleTecCommandException(string command_name_param, int error_code_param, string error_message_param)
            {
                command_being_run = command_name_param;
                error_code = error_code_param;
                error_message = error_message_param;
            }
            /// <summary>
            /// Copies the code and message from the file transfer exception and pairs them with the
            /// command name.
            /// </summary>
            public PelleTecCommandException(string command_name_param, FileStoreException file_transfer_exception)
            {
                command_being_run = command_name_param;
                error_code = file_transfer_exception.ErrorCode;
                error_message = file_transfer_exception.ErrorMessage;
            }
            /// <summary>
            /// Used with object initializers, as in the exclusion methods, which fill only
            /// error_message and error_code and leave command_being_run as "".
            /// </summary>
            public PelleTecCommandException()
            {
                command_being_run = "";
                error_code = 0;
                error_message = "";
            }
        }
    }
}
