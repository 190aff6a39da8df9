// Not built: the other version of these members is the one built.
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
        /// Parses the timeout argument and hands it to the session. int.TryParse accepts
        /// surrounding whitespace and a leading sign, so " 30" passes. "abc" or "2.5" fails with
        /// 18007, and "0" or "-5" fails with 18008.
        /// </summary>
        protected string SetTimeout(string param)
        {
            try
            {
                ShowMessage(EncodedStringTable.ReadString(28960) + param + EncodedStringTable.ReadString(18438), MessageStyle.Command_Header);

                // Ensure param is a positive int or throw exception.
                int timeout;
                if (!int.TryParse(param, out timeout))
                {
                    throw new PelleTecCommandException() { error_message = EncodedStringTable.ReadString(28983), error_code = 18007 };
                }                
                if (timeout < 1)
                {
                    throw new PelleTecCommandException() { error_message = EncodedStringTable.ReadString(28983), error_code = 18008 };
                }

                ShowMessage(EncodedStringTable.ReadString(29165) + param + EncodedStringTable.ReadString(19802), MessageStyle.Normal);

                // This line is reached only after both checks, so the session never receives a
                // value below 1.
                session.SetTimeout(timeout);

                return EncodedStringTable.ReadString(10640);
            }
            catch (Exception exception)
            {
                return ExceptionHandler(exception, EncodedStringTable.ReadString(29226), false);
            }
        }

        /// <summary>
        /// Returns one of two table strings for the live and dead cases, so scripts test the
        /// returned text. If the check itself throws, the result comes from ExceptionHandler
        /// instead.
        /// </summary>
        protected string IsConnected()
        {
            try
            {
                ShowMessage(EncodedStringTable.ReadString(29247), MessageStyle.Command_Header);
                if (session.IsConnectionAlive())
                {
                    ShowMessage(EncodedStringTable.ReadString(29274), MessageStyle.Normal);
                    return EncodedStringTable.ReadString(11099);
                }
                else
                {
                    ShowMessage(EncodedStringTable.ReadString(29313), MessageStyle.Normal);
                    return EncodedStringTable.ReadString(11114);
                }
            }
            catch (Exception exception)
            {
                return ExceptionHandler(exception, EncodedStringTable.ReadString(29360), false);
            }
        }

        /// <summary>
        /// Checks a key file path against a case-insensitive pattern from the table, then checks
        /// that the file exists, before storing the path. A pattern mismatch gives 18016 and a
        /// missing file gives 18017. File.Exists resolves a relative path against the process
        /// current directory, which PutFile2 changes while it runs. Only keyFilePath changes here;
        /// the open connection is not touched.
        /// </summary>
        protected string SetKeyFile(string key_file_path_param)
        {
            try
            {
                ShowMessage(EncodedStringTable.ReadString(29383) + key_file_path_param + EncodedStringTable.ReadString(6324), MessageStyle.Command_Header);

                // Ensure the file name and parameters are valid.
                Regex rx = new Regex(EncodedStringTable.ReadString(29408), RegexOptions.IgnoreCase);
                if (!rx.IsMatch(key_file_path_param))
                {
                    throw new PelleTecCommandException() { error_message = EncodedStringTable.ReadString(29443), error_code = 18016 };
                }
                if (!File.Exists(key_file_path_param))
                {
                    throw new PelleTecCommandException() { error_message = EncodedStringTable.ReadString(29518), error_code = 18017 };
                }

                ShowMessage(EncodedStringTable.ReadString(29573) + key_file_path_param + EncodedStringTable.ReadString(29604), MessageStyle.Normal);

                // Set the key file path to use for key based authentication for future connections
                keyFilePath = key_file_path_param;

                return EncodedStringTable.ReadString(10640);
            }
            catch (Exception exception)
            {
                return ExceptionHandler(exception, EncodedStringTable.ReadString(29645), false);
            }
        }

        /// <summary>
        /// Cuts a substring using a one-based start. On "abcdef", start "2" with length "3" calls
        /// Substring(1, 3) and gives "bcd", while length "-1" means to the end and gives "bcdef".
        /// Start must parse to 0 or more and length to -1 or more, or TEXT_CUT_INVALID_PARAMETERS
        /// is thrown. A start of 0, or a start or length reaching past the end, makes Substring
        /// throw, and the catch returns ExceptionHandler's text.
        /// </summary>
        protected string TextCut(string source_string, string start, string length)
        {
            try
            {
                // This test only decides whether the header echoes the length. The to-the-end
                // behaviour comes from the -1 test below.
                if (length.Equals(EncodedStringTable.ReadString(29666)))
                {
                    ShowMessage(EncodedStringTable.ReadString(29671) + source_string + EncodedStringTable.ReadString(10177) + start + EncodedStringTable.ReadString(6324), MessageStyle.Command_Header);
                }
                else
                {
                    ShowMessage(EncodedStringTable.ReadString(29671) + source_string + EncodedStringTable.ReadString(10177) + start + EncodedStringTable.ReadString(10177) + length + EncodedStringTable.ReadString(6324), MessageStyle.Command_Header);
                }

                int start_num;
                if (!int.TryParse(start, out start_num) || start_num < 0)
                {
                    throw new PelleTecCommandException() { error_message = EncodedStringTable.ReadString(29690), error_code = ERROR_CODES.TEXT_CUT_INVALID_PARAMETERS };
                }

                int length_num;
                if (!int.TryParse(length, out length_num) || length_num < -1)
                {
                    throw new PelleTecCommandException() { error_message = EncodedStringTable.ReadString(29690), error_code = ERROR_CODES.TEXT_CUT_INVALID_PARAMETERS };
                }

                if (length_num == -1)
                {
                    return source_string.Substring(start_num - 1);
                }
                else
                {
                    return source_string.Substring(start_num - 1, length_num);
                }
            }
            catch (Exception exception)
            {
                return ExceptionHandler(exception, EncodedStringTable.ReadString(29854), false);
            }
        }

        /// <summary>
        /// string.Replace swaps every occurrence, comparing ordinally and case-sensitively. For
        /// example, "a-b-c" with "-" and "+" returns "a+b+c". An empty old_text makes Replace
        /// throw, and that returns through ExceptionHandler.
        /// </summary>
        protected string TextReplace(string source_text, string old_text, string new_text)
        {
            try
            {
                ShowMessage(EncodedStringTable.ReadString(29869) + source_text + EncodedStringTable.ReadString(10177) + old_text + EncodedStringTable.ReadString(10177) + new_text + EncodedStringTable.ReadString(6324), MessageStyle.Command_Header);
                ShowMessage(EncodedStringTable.ReadString(29896) + old_text + EncodedStringTable.ReadString(16464) + source_text + EncodedStringTable.ReadString(29917) + new_text, MessageStyle.Normal);

                return source_text.Replace(old_text, new_text);
            }
            catch (Exception exception)
            {
                return ExceptionHandler(exception, EncodedStringTable.ReadString(29930), false);
            }
        }

        /// <summary>
        /// The result is zero-based, unlike TextCut's one-based start. "hello" with "l" returns
        /// "2", so adding 1 gives the matching TextCut start. A miss returns "-1" as text.
        /// IndexOf(string) compares using the current culture.
        /// </summary>
        protected string TextIndexOf(string text, string str_to_find)
        {
            try
            {
                ShowMessage(EncodedStringTable.ReadString(29953) + text + EncodedStringTable.ReadString(10177) + str_to_find + EncodedStringTable.ReadString(6324), MessageStyle.Command_Header);
                ShowMessage(EncodedStringTable.ReadString(29980) + str_to_find + EncodedStringTable.ReadString(16464) + text, MessageStyle.Normal);

                int return_int = text.IndexOf(str_to_find);

                if (return_int == -1)
                {
                    ShowMessage(EncodedStringTable.ReadString(29997), MessageStyle.Normal);
                }
                else
                {
                    ShowMessage(EncodedStringTable.ReadString(30026) + return_int.ToString(), MessageStyle.Normal);
                }

                return return_int.ToString();
            }
            catch (Exception exception)
            {
                return ExceptionHandler(exception, EncodedStringTable.ReadString(30073), false);
            }
        }

        /// <summary>
        /// Returns the number of UTF-16 chars as text, so "abc" returns "3". A length of 1 gets its
        /// own message, and every other length, including 0, shares the other one.
        /// </summary>
        protected string TextLength(string s)
        {
            try
            {
                ShowMessage(EncodedStringTable.ReadString(30096) + s + EncodedStringTable.ReadString(6324), MessageStyle.Command_Header);

                int length = s.Length;

                if (length == 1)
                {
                    ShowMessage(EncodedStringTable.ReadString(30173), MessageStyle.Normal);
                }
                else
                {
                    ShowMessage(EncodedStringTable.ReadString(30121) + s + EncodedStringTable.ReadString(30150), MessageStyle.Normal);
                }

                return length.ToString();
            }
            catch (Exception exception)
            {
                return ExceptionHandler(exception, EncodedStringTable.ReadString(30224), false);
            }
        }

        /// <summary>
        /// Holds two lists of ExclusionEntry: downloadExclusions, filled by AddItemRemote, and
        /// uploadExclusions, filled by AddItemLocal. Each entry records whether it names a folder,
        /// the name, and a folder prefix that is either empty or ends with a separator string from
        /// the table.
        /// </summary>
        public class ExclusionList
        {
            /// <summary>
            /// Remote entries keep their case. A name containing '/' fails with 18011, and a folder
            /// containing a backslash fails with 18012. A non-empty folder has trailing spaces and
            /// slashes stripped and the separator string appended once, so "/var/log/" and
            /// "/var/log" are stored alike.
            /// </summary>
            public void AddItemRemote(bool is_dirname, string filename_or_dirname, string path)
            {
                // Check that the filename_or_dirname param is a valid filename, and the directory remains is valid.
                if (filename_or_dirname.Contains('/'))
                {
                    throw new PelleTecCommandException() { error_message = EncodedStringTable.ReadString(46775), error_code = 18011 };
                }
                if (path.Contains('\\'))
                {
                    throw new PelleTecCommandException() { error_message = EncodedStringTable.ReadString(47083), error_code = 18012 };
                }
                if (path.Length > 0)
                {
                    path = path.TrimEnd(' ', '/', '\\') + EncodedStringTable.ReadString(12559);
                }

                downloadExclusions.Add(new ExclusionEntry() { is_dirname = is_dirname, file_or_dirname = filename_or_dirname, path = path });
            }

            /// <summary>
            /// Local names are upper-cased before the checks and before storage, while the folder
            /// keeps its case. A name with a backslash fails with 18021, and a folder with '/'
            /// fails with 18022.
            /// </summary>
            public void AddItemLocal(bool is_dirname, string filename_or_dirname, string path)
            {
                // Check that the filename_or_dirname param is a valid filename, and the directory remains is valid.
                string filename_or_dirname_param = filename_or_dirname.ToUpper();

                if (filename_or_dirname_param.Contains('\\'))
                {
                    throw new PelleTecCommandException() { error_message = EncodedStringTable.ReadString(47239), error_code = 18021 };
                }
                if (path.Contains('/'))
                {
                    throw new PelleTecCommandException() { error_message = EncodedStringTable.ReadString(47533), error_code = 18022 };
                }
                string path_param;
                // A non-empty folder is trimmed of trailing spaces and slashes and then given the
                // table suffix exactly once. An empty folder is stored as an empty string.
                if (path.Length > 0)
                {
                    path_param = path.TrimEnd(' ', '/', '\\');
                    path_param += EncodedStringTable.ReadString(3579);
                }
                else
                {
                    path_param = "";
                }

                uploadExclusions.Add(new ExclusionEntry() { is_dirname = is_dirname, file_or_dirname = filename_or_dirname_param, path = path_param });
            }

            /// <summary>
            /// Regex.Escape makes every metacharacter in the filter literal. Two escaped tokens are
            /// then replaced with regex fragments, and the result is wrapped in a prefix and a
            /// suffix, all taken from the table. A new Regex is built on every call, and
            /// case_sensitive false adds IgnoreCase.
            /// </summary>
            private bool WildcardMatch(string filename_or_dirname, string filter_str, bool case_sensitive)
            {
                string regex_str = EncodedStringTable.ReadString(11481) + Regex.Escape(filter_str).Replace(EncodedStringTable.ReadString(11484), EncodedStringTable.ReadString(11489)).Replace(EncodedStringTable.ReadString(11494), EncodedStringTable.ReadString(1741)) + EncodedStringTable.ReadString(11499);
                Regex rx;
                if (case_sensitive)
                {
                    rx = new Regex(regex_str);
                }
                else
                {
                    rx = new Regex(regex_str, RegexOptions.IgnoreCase);
                }
                return rx.IsMatch(filename_or_dirname);
            }
            /// <summary>
            /// The test depends on whether the path contains a table string. If it does, the path
            /// counts as rooted only when it starts with '/'. Otherwise a pattern from the table
            /// decides.
            /// </summary>
            private bool IsRootedPath(string path)
            {
                if (path.Contains(EncodedStringTable.ReadString(12559)))
                {
                    if (path.Length > 0)
                    {
                        return path[0] == '/';
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return Regex.IsMatch(path, EncodedStringTable.ReadString(47687));
                }
            }
        }
    }
}
