/*
 * Implements the script's text commands. Each one takes its arguments as strings, logs the call
 * through ShowMessage, does the string operation and returns the result as a string. Any
 * exception, whether it is a parameter check's PelleTecCommandException or one from the .NET
 * string call, goes to ExceptionHandler with that command's error text, and ExceptionHandler's
 * return value becomes the command's result.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Text.RegularExpressions;
using System.Linq;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        /// <summary>
        /// Returns part of source_string, counting start from 1. A length of "0" means everything
        /// to the end. For example, ("hello", "2", "3") gives Substring(1, 3) = "ell", and
        /// ("hello", "2", "0") gives "ello".
        /// </summary>
        protected string TextCut(string source_string, string start, string length)
        {
            try
            {
                // This test only changes what is logged: the length is left out of the message.
                // The parsing below still runs on the length string.
                if (length.Equals(Strings.DICTIONARY.Default))
                {
                    ShowMessage("TEXT_CUT: " + source_string + "; " + start, MessageStyle.Normal);
                }
                else
                {
                    ShowMessage("TEXT_CUT: " + source_string + "; " + start + "; " + length, MessageStyle.Normal);
                }

                int int_start, int_length;
                // A start below 1 is rejected here, because the 1-based start is turned into a
                // 0-based index further down.
                if (!Int32.TryParse(start, out int_start) || int_start < 1)
                {
                    throw new PelleTecCommandException() { error_message = Strings.ERRORS.TEXT_CUT_INVALID_PARAMETERS, error_code = ERROR_CODES.TEXT_CUT_INVALID_PARAMETERS };
                }
                if (!Int32.TryParse(length, out int_length) || int_length < 0)
                {
                    throw new PelleTecCommandException() { error_message = Strings.ERRORS.TEXT_CUT_INVALID_PARAMETERS, error_code = ERROR_CODES.TEXT_CUT_INVALID_PARAMETERS };
                }

                // A start or length that goes past the end of the string makes Substring throw
                // ArgumentOutOfRangeException, which the catch block handles.
                if (int_length != 0)
                {
                    return source_string.Substring(int_start - 1, int_length);
                }
                else
                {
                    return source_string.Substring(int_start - 1);
                }
            }
            catch (Exception ex)
            {
                // Whatever ExceptionHandler returns is passed back as the command's result in
                // place of a substring.
                return ExceptionHandler(ex, Strings.ERRORS.TEXT_CUT_ERROR, true);
            }
        }


        protected string TextReplace(string source_text, string old_text, string new_text)
        {
            try
            {
                ShowMessage("TEXT_SCRATCH: " + source_text + "; " + old_text + "; " + new_text, MessageStyle.Normal);

                ShowMessage("TEXT_SCRATCH: new string " + old_text + " in " + source_text + " with " + new_text, MessageStyle.Normal);

                // Occurrences of old_text inside source_text are replaced with new_text, and the
                // resulting string is returned. Matching is ordinal and case-sensitive.
                return source_text.Replace(old_text, new_text);
            }
            catch (Exception ex)
            {
                return ExceptionHandler(ex, Strings.ERRORS.TEXT_SCRATCH_ERROR, true);
            }
        }

        protected string TextIndexOf(string text, string str_to_find)
        {
            try
            {
                ShowMessage("TEXT_INDEX_OF: " + text + ";" + str_to_find, MessageStyle.Normal);
                ShowMessage("TEXT_INDEX_OF: " + str_to_find + " in " + text, MessageStyle.Normal);

                // The index is 0-based, unlike TextCut's 1-based start, so "b" in "abc" gives 1.
                // IndexOf(string) compares using the current culture.
                int n = text.IndexOf(str_to_find);
                if (n == -1)
                {
                    ShowMessage("TEXT_INDEX_OF: " + "Not found -1", MessageStyle.Normal);
                }
                else
                {
                    ShowMessage("TEXT_INDEX_OF: " + "Found at index: " + n.ToString(), MessageStyle.Normal);
                }
                // A miss returns "-1", not an error, so the caller gets a number in both cases.
                return n.ToString();
            }
            catch (Exception ex)
            {
                return ExceptionHandler(ex, Strings.ERRORS.TEXT_INDEX_OF_ERROR, true);
            }
        }

        protected string TextLength(string s)
        {
            try
            {
                ShowMessage("TEXT_LENGTH: " + s, MessageStyle.Normal);
                // A null s throws here, and the exception is sent to ExceptionHandler.
                int length = s.Length;
                if (length != 0)
                {
                    ShowMessage("TEXT_LENGTH: " + "String length: " + s + " is: " + length.ToString(), MessageStyle.Normal);
                }
                else
                {
                    ShowMessage("TEXT_LENGTH: " + "Empty string 0!", MessageStyle.Normal);
                }
                return length.ToString();
            }
            catch (Exception ex)
            {
                return ExceptionHandler(ex, Strings.ERRORS.TEXT_LENGTH_ERROR, true);
            }
        }







    }
}
