/*
 * Script commands that check for files and directories, match wildcards and build small strings.
 * Each result is returned as a string, with "1" or "0" standing for yes or no. Local checks go
 * through the .NET file system classes. Remote checks go through the shared session: Exist changes
 * the remote working directory to test a path or list files, then changes it back so later
 * commands see the same directory. Commands log through ShowMessage and pass caught exceptions to
 * ExceptionHandler, whose return value becomes the command result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.IO;
using System.Text.RegularExpressions;
using PelleTec;
using System.CodeDom.Compiler;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {

        /// <summary>
        /// Checks, if file or directory with specified name exists and returns
        /// "1" if it does and "0" otherwise.
        /// </summary>
        /// <param name="location">"local" or "remote", determines where to check availability</param>
        /// <param name="what">"dir" (to check directory) or "file" (to check file)</param>
        /// <param name="file_or_directory_name">full or relative (to current local or remote directory) path to file or directory</param>
        /// <returns>"1" if file or directory exists and "0" otherwise</returns>
        protected string Exist(ExistWhere location, ExistWhat what, string file_or_directory_name)
        {
            // These are declared before the try so the catch block can read them; path1 stays ""
            // on every branch except the remote file check, so the catch only touches the session
            // when a remote path was actually entered.
            string path1 = "", current_remote_dir = "1";
            try
            {
                // An enum value other than DIRECTORY or FILE matches neither case and falls
                // through to the final return "1".
                switch (what)
                {
                    case ExistWhat.DIRECTORY:

                        #region
                        // Any location other than LOCAL, not just a remote value, takes the
                        // default branch and is checked on the session.
                        switch (location)
                        {
                            case ExistWhere.LOCAL:

                                ShowMessage("command: Exist local dir " + file_or_directory_name, MessageStyle.Command_Header);
                                // Directory.Exists returns false instead of throwing for null or
                                // malformed paths, so those inputs yield "0".
                                if (Directory.Exists(file_or_directory_name))
                                {
                                    ShowMessage("Directory '" + file_or_directory_name + "' exists", MessageStyle.Normal);
                                    return "1";
                                }
                                else
                                {
                                    ShowMessage("Directory '" + file_or_directory_name + "' does NOT exists", MessageStyle.Normal);
                                    return "0";
                                }

                            default:

                                ShowMessage("command: Exist remote dir " + file_or_directory_name, MessageStyle.Command_Header);
                                // A dead connection throws instead of returning "0"; the outer
                                // catch hands it to ExceptionHandler, so the caller gets that
                                // handler's result and error_code 7.
                                if (!session.IsConnectionAlive())
                                {
                                    throw new PelleTecCommandException() { error_message = Constants.Logic_Script_NotConnected, error_code = 7 };
                                }
                                try
                                {
                                    // A remote directory is judged to exist when changing into it
                                    // succeeds. Any exception inside this inner try is reported as
                                    // "0", including one from GetCurrentDirectory or from changing
                                    // back to the saved directory.
                                    string saved_remote_dir = session.GetCurrentDirectory();
                                    session.ChangeDirectory(file_or_directory_name);
                                    ShowMessage("Remote directory '" + file_or_directory_name + "' exists", MessageStyle.Normal);
                                    session.ChangeDirectory(saved_remote_dir);
                                    return "1";
                                }
                                catch
                                {
                                    ShowMessage("Remote directory '" + file_or_directory_name + "' does NOT exists", MessageStyle.Normal);
                                    return "0";
                                }
                        }
                    #endregion

                    case ExistWhat.FILE:

                        #region
                        switch (location)
                        {
                            case ExistWhere.LOCAL:

                                ShowMessage("command: Exist local file " + file_or_directory_name, MessageStyle.Command_Header);
                                // With wildcards, only the mask part is matched, and an empty
                                // directory part is replaced by "." so that the process's current
                                // directory is searched.
                                if (DoesFilenameContainWildcards(file_or_directory_name))
                                {
                                    string path, filename_mask1;
                                    SeparatePath(file_or_directory_name, out path, out filename_mask1);

                                    // Directory.GetFiles throws if the directory part does not
                                    // exist, so a missing directory reaches ExceptionHandler
                                    // instead of returning "0".
                                    if (Directory.GetFiles(path.Length > 0 ? path : ".", filename_mask1).Count() > 0)
                                    {
                                        ShowMessage("Some files that match '" + filename_mask1 + "' exist in the directory " + path, MessageStyle.Normal);
                                        return "1";
                                    }
                                    else
                                    {
                                        ShowMessage("No files that match '" + filename_mask1 + "' exist in the directory " + path, MessageStyle.Normal);
                                        return "0";
                                    }


                                }

                                // File.Exists is false for a directory of the same name and for
                                // invalid paths, so both give "0".
                                if (File.Exists(file_or_directory_name))
                                {
                                    ShowMessage("File exists", MessageStyle.Normal);
                                    return "1";
                                }
                                else
                                {
                                    ShowMessage("File does NOT exists", MessageStyle.Normal);
                                    return "0";
                                }


                            default:

                                ShowMessage("command: Exist remote file " + file_or_directory_name, MessageStyle.Command_Header);
                                if (!session.IsConnectionAlive())
                                {
                                    // This is the same connection check as for remote directories,
                                    // but it raises error_code 8 so the two cases can be told
                                    // apart.
                                    throw new PelleTecCommandException() { error_message = Constants.Logic_Script_NotConnected, error_code = 8 };
                                }

                                string filename_mask;
                                // filename_mask serves as the wildcard in the listing below and,
                                // when it has no wildcards, as the exact name compared against the
                                // listing.
                                SeparatePath(file_or_directory_name, out path1, out filename_mask);
                                // current_remote_dir (declared above) is only read back when path1 is non-empty,
                                // and then it has been replaced by the real working directory.
                                if (!String.IsNullOrEmpty(path1))
                                {
                                    // The working directory is saved before the change so every
                                    // return below, and the catch, can put it back.
                                    current_remote_dir = session.GetCurrentDirectory();
                                    ShowMessage("Remote path in command Exist: " + path1, MessageStyle.Normal);
                                    session.ChangeDirectory(path1);
                                }
                                else
                                {
                                    ShowMessage("No remote path in command Exist", MessageStyle.Normal);

                                }

                                // Each of the four return paths below restores the saved directory
                                // itself, because a return skips any shared cleanup after this
                                // block.
                                if (DoesFilenameContainWildcards(filename_mask))
                                {
                                    // A non-empty listing for the mask in the current remote
                                    // directory counts as a match.
                                    if (session.ListFiles(filename_mask).Count() > 0)
                                    {
                                        ShowMessage("Some file(s) in the remote directory match the wildcard expression " + filename_mask, MessageStyle.Normal);

                                        if (!String.IsNullOrEmpty(path1))
                                        {
                                            session.ChangeDirectory(current_remote_dir);
                                        }
                                        return "1";
                                    }
                                    else
                                    {
                                        ShowMessage("No remote file found that match the wildcard expression " + filename_mask, MessageStyle.Normal);
                                        if (!String.IsNullOrEmpty(path1))
                                        {
                                            session.ChangeDirectory(current_remote_dir);
                                        }
                                        return "0";
                                    }
                                }

                                // The full listing is searched with ==, which is an ordinal,
                                // case-sensitive comparison, so "Data.txt" does not match
                                // "data.txt".
                                if (session.ListFiles("").Exists(name => name == filename_mask))
                                {
                                    ShowMessage("Remote file '" + filename_mask + "' exists", MessageStyle.Normal);
                                    if (!String.IsNullOrEmpty(path1))
                                    {
                                        session.ChangeDirectory(current_remote_dir);
                                    }
                                    return "1";
                                }
                                else
                                {
                                    ShowMessage("No remote file '" + filename_mask + "' exists", MessageStyle.Normal);
                                    if (!String.IsNullOrEmpty(path1))
                                    {
                                        session.ChangeDirectory(current_remote_dir);
                                    }
                                    return "0";
                                }

                        }
                        #endregion

                }

                // Only reached for an unhandled ExistWhat value, because every inner branch
                // returns or throws.
                return "1";
            }
            catch (Exception ex)
            {
                // A failure after the change into path1 goes back to the saved directory first.
                try { if (!String.IsNullOrEmpty(path1)) { session.ChangeDirectory(current_remote_dir); } } catch { }
                return ExceptionHandler(ex, "Checking existence of a file or directory", true);

            }

        }

        #region Strings

        /// <summary>
        /// Checks if a string matches a wildcard expression
        /// and returns "1" if it does and "0" otherwise
        /// </summary>
        /// <param name="s">String to match</param>
        /// <param name="wildcard">Wildcard expression to match against</param>
        /// <param name="ignore_case">Should wildcard match ignore case</param>
        /// <returns>Returns "1" if there is a match and "0" otherwise</returns>
        protected string Match(string s, string wildcard, MatchIgnoreCaseParameter ignore_case)
        {

            try
            {
                // Only CaseSensitive gives a case-sensitive match. NotDefined, and any other
                // value, ignores case below, although only NotDefined logs "ignore case".
                switch (ignore_case)
                {
                    case MatchIgnoreCaseParameter.NotDefined:
                        ShowMessage("command: Match " + s + " with wildcard " + wildcard + " ignore case", MessageStyle.Command_Header);
                        break;
                    case MatchIgnoreCaseParameter.CaseSensitive:
                        ShowMessage("command: Match " + s + " with wildcard " + wildcard, MessageStyle.Command_Header);
                        break;
                }
                // The wildcard is escaped first, so that only * and ? keep a special meaning. For
                // example, "a*.t?t" escapes to "a\*\.t\?t" and becomes "^a.*\.t.t$", which matches
                // "abc.txt" but not "abc.txt.bak" because of the anchors.
                string pattern ="^" + Regex.Escape(wildcard).Replace("\\*", ".*").Replace("\\?", ".")+ "$";
                Regex match_pattern;
                if (ignore_case == MatchIgnoreCaseParameter.CaseSensitive)
                {
                    match_pattern = new Regex(pattern);
                }
                else
                {
                    match_pattern = new Regex(pattern, RegexOptions.IgnoreCase);
                }
                // A null s makes IsMatch throw, so the result then comes from ExceptionHandler
                // rather than "0".
                if (match_pattern.IsMatch(s) == true)
                {
                    ShowMessage(s + " matches wildcard expression " + wildcard, MessageStyle.Normal);
                    return "1";
                }
                else
                {
                    ShowMessage(s + " does NOT match wildcard expression " + wildcard, MessageStyle.Normal);
                    return "0";
                }
                }
            catch (Exception ex)
            {
                return ExceptionHandler(ex, "Match", true);
            }
            }



        protected string TextFileRead(string filename)
        {
            try
            {

                ShowMessage("command: TextFileRead " + filename, MessageStyle.Command_Header);


                // The existence check runs first so that a missing file produces this message and
                // error_code 16 instead of the framework's own exception.
                if (!File.Exists(filename))
                {
                    throw new PelleTecCommandException()
                    {
                        error_message = "File '" + filename + "' doesn't exist",
                        error_code = 16
                    };
                }

                // The whole file is loaded into one string. Because the existence check and the
                // read are separate steps, a file removed between them still fails through
                // ExceptionHandler.
                return File.ReadAllText(filename);

            }
            catch (Exception ex)
            {
                return ExceptionHandler(ex, "TextFileRead", true);
            }
        }

        /// <summary>
        /// Converts a character code to the corresponding character
        /// </summary>
        /// <param name="s">Character code</param>
        /// <returns>String holding the character</returns>
        protected string Chr(string s)
        {
            try
            {
                ShowMessage("command: Chr " + s, MessageStyle.Command_Header);
                int code;
                // Text that is not an integer, including null or empty, falls back to code 0 and
                // so returns the NUL character. For example, "65" gives "A".
                if (!int.TryParse(s, out code))
                {
                    code = 0;
                }
                // The cast keeps only the low 16 bits when the project compiles unchecked, so
                // values outside the char range wrap around instead of being rejected.
                char character = (char)code;
                return character.ToString();
            }
            catch (Exception ex)
            {
                return ExceptionHandler(ex, "Chr", true);
            }
        }

        /// <summary>
        /// Concatenates two strings
        /// </summary>
        /// <param name="a">First token to concatenate</param>
        /// <param name="b">Second token to concatenate</param>
        /// <returns>concatenation of the input strings</returns>

        protected string Concat(string a, string b)
        {
            // C# string concatenation treats null as empty, so a null argument yields the other
            // string unchanged, and two nulls yield "".
            return a + b;
        }

        protected string InputStr(string prompt)
        {
            return "";
        }




        #endregion

        #region Functions

        protected string InputChoice(List<string> options)
        {
            return "";
        }

        protected string InputYesNo()
        {
            // "1" is the same value Exist and Match use for a positive answer.
            return "1";
        }

        protected string GetTransferredfilescount()
        {
            return "";
        }

        #endregion

    }
}
