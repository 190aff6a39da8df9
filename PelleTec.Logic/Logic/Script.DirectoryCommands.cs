/*
 * Directory commands for scripts, plus small string and path helpers. Local commands act on the
 * process working directory through System.IO; remote commands go through the shared session, with
 * paths first normalized to forward slashes. Each command shows a header message, does its work,
 * and returns a result string: the directory for the current-directory queries, otherwise no
 * result. Any exception, including the command's own PelleTecCommandException for bad input, is
 * caught and turned into the return value by ExceptionHandler. Remote RmDir saves the session
 * directory, lets DeleteDirectoryTree walk the tree with relative directory changes, then restores
 * the saved directory whether it succeeds or fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Security.Cryptography.X509Certificates;


namespace PelleTec.Logic
{
	/// <summary>
	/// Base class that runs all the scripts.
	/// </summary>
	public abstract partial class Script
	{
        private string FormatTimestamp(DateTime dt)
		{
			// Concatenates the six date and time components in order from year to second, with
			// nothing between them.
			return dt.Year.ToString("") + "" + dt.Month.ToString("") + "" + dt.Day.ToString("") + "" + dt.Hour.ToString("") + "" + dt.Minute.ToString("") + "" + dt.Second.ToString("");
		}
		private bool IsOptionEnabled(string cmd)
		{
			// Checks only the final character, and needs at least two characters, so "DIRC" and
			// "dirc" give true but a lone "C" gives false.
			return cmd.Length > 1 && (cmd[cmd.Length - 1] == 'C' || cmd[cmd.Length - 1] == 'c');
		}
        /// <summary>
        /// The script might have variables in the path, we need to expand them to variable values.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
		protected string ExpandString(string s)
		{
			// The "%%" alternative is tried first at each position, so a doubled percent escapes a
			// token: "%%TODAY%" matches "%%" and becomes "%TODAY%", and the rest no longer matches
			// any token.
			return Regex.Replace(s, @"%{2}|%LASTNAME%|%LASTNAME PATTERN%|%LASTNAME PATTERN WITHOUT EXTENTION%|%LASTNAME WITHOUT EXTENTION%|%DIRLASTNAME%|%TODAY%|%YESTERDAY%|%MONTH%|%DAY%|%PADDEDMONTH%|%PADDEDDAY%|%YEAR%|%DATE%|%DATE WITHOUT YEAR%|%TIME%|%TIME WITHOUT YEAR%",
				delegate (Match m) {
					// Only "%%" has a case here; every other matched token falls through to the
					// return after the switch.
					switch (m.Value.ToUpper())
					{
						case "%%": return "%";
					}
					return "";
			});
		}
		private bool HasLineBreakWithoutSlash(string cmd)
        {
            // True only when the command has no '/' anywhere and contains a carriage return or
            // line feed.
            return (cmd.IndexOf('/') == -1 && (cmd.IndexOf('\r') != -1 || cmd.IndexOf('\n') != -1));
        }

		private bool MatchesPattern(string cmd, string operatorName, bool caseSensitive)
		{
			// Regex.Escape leaves '%' alone, so each "%%" in operatorName survives and becomes
			// optional spaces. For example, "GET%%FILE" builds ^([ ]*)GET[ ]*FILE([ ]+), which
			// matches "GETFILE x" and "GET FILE x". The trailing [ ]+ means the operator must be
			// followed by at least one space.
			string regexStr = @"^([ ]*)" + Regex.Escape(operatorName).Replace(@"%%", @"[ ]*") + @"([ ]+)";
			Regex r;
			if (caseSensitive)
                r = new Regex(regexStr);
            else
                r = new Regex(regexStr, RegexOptions.IgnoreCase);
			return r.IsMatch(cmd);
		}
        /// <summary>
		/// Splits a full path e.g. /abc/ddd/efg.xml as /abc/ddd/ and /efg.xml parts
		/// </summary>
		/// <param name="path">full path</param>
		/// <param name="dir">directory part</param>
		/// <param name="filename">file name part</param>
		public void SeparatePath(string path, out string dir, out string filename)
		{
			int length = path.Length;
			int pos = 0;
            // Leaves pos just after the last '/' or '\', so "/abc/ddd/efg.xml" gives dir
            // "/abc/ddd/" and filename "efg.xml". With no separator, pos stays 0, dir is empty and
            // filename is the whole path.
            for (int i = 0; i < length; i++)
            {
                if (path[i] == '/' || path[i] == '\\')
                {
                    pos = i + 1;
                }
            }
			dir = path.Substring(0, pos);
			filename = path.Substring(pos);
		}

		private string FormatEmptyTime(DateTime dt)
        {
            return "";
        }
        private bool IsFileAllowed(string path, string name, int kind, string filter)
        {
            return false;
        }
        private string ResolveRemotePath(string term)
        {
            string termVal = term.Trim();
            if (termVal.Length > 0)
            {
                // A leading '/' is tested on the trimmed text, but the untrimmed term is returned
                // as absolute.
                if (termVal[0] == '/')
                    return term;
            }
            // Relative terms are appended to the session directory with no separator added, so the
            // result depends on how that directory string ends.
            return session.GetCurrentDirectory() + term;
        }
        protected string LocalChDir(string dir)
        {
            try
            {
			    ShowMessage("LCHDIR " + dir + "...", MessageStyle.Command_Header);
                if (dir.Trim().Length == 0)
                    throw new PelleTecCommandException(){error_message="The directory should not be empty when changing local directory", error_code= 2 };
                // This changes the working directory for the whole process, so later relative
                // local paths resolve against it.
                Directory.SetCurrentDirectory(dir); // change the current working dir
                ShowMessage("Current Dir=" + Directory.GetCurrentDirectory() + "...", MessageStyle.Normal);
                return ""; // no result
			}
            catch (Exception e)
            {
            	return ExceptionHandler(e, "", true);
            }
		}

        protected string LocalCwDir()
        {
            try{
                ShowMessage("Getting Local Current Directory...", MessageStyle.Command_Header);
                string dir = Directory.GetCurrentDirectory();
                ShowMessage("Local Current Directory=" + dir, MessageStyle.Normal);
                return dir;
			}
            catch (Exception e)
            {
            	return ExceptionHandler(e, "", true);
            }
		}

        protected string LocalMkDir(string dir)
        {
            try
            {
                ShowMessage("LMKDIR " + dir + "...", MessageStyle.Command_Header);
                string path = dir;
                ShowMessage("MKDIR " + path, MessageStyle.Normal);
                Directory.CreateDirectory(path);
                return ""; // no result
			}
            catch (Exception e)
            {
            	return ExceptionHandler(e, "", true);
            }
		}

        protected string LocalRmDir(string dir)
        {
            try
            {
                ShowMessage("LDELDIR " + dir + "...", MessageStyle.Command_Header);
                string path = dir;
			    // Recursive delete: contents are removed too, and unlike remote RmDir no exclusion
			    // list is consulted.
			    Directory.Delete(path, true);
                ShowMessage("DELDIR " + path + " done...", MessageStyle.Normal);
                return ""; // no result
			}
            catch (Exception e)
            {
            	return ExceptionHandler(e, "", true);
            }
		}
		/// <summary>
		/// Change directory
		/// </summary>
		/// <param name="dir"></param>
		protected string ChDir(string dir)
		{
			try
			{
                ShowMessage("CHDIR " + dir + "...", MessageStyle.Command_Header);
                // Checked before the empty-name test, so with no connection the error is code 5
                // even for an empty name.
                if (!session.IsConnectionAlive())
                {
                    throw new PelleTecCommandException() { error_message = "Unable to change directory when there are no connections to the server", error_code = 5 };
                }
                if (dir.Trim().Length == 0)
                    throw new PelleTecCommandException(){error_message="The directory should not be empty when changing directory", error_code= 9 };
                // Only backslashes are rewritten; a relative name is passed on as is and resolved
                // by the session.
                string targetDir = NormalizePath(dir);
                session.ChangeDirectory(targetDir);
                ShowMessage("Current Dir=" + NormalizePath(session.GetCurrentDirectory()), MessageStyle.Normal);
                return ""; // no result
            }
			catch (Exception e)
			{
				return ExceptionHandler(e, "", true);
			}
		}
		/// <summary>
		/// Get current directory
		/// </summary>
		/// <returns></returns>
		protected string CwDir()
		{
            try
            {
                ShowMessage("CWDIR...", MessageStyle.Command_Header);
                string dir = NormalizePath(session.GetCurrentDirectory());
                ShowMessage("Current Dir=" + dir, MessageStyle.Normal);
                return dir;
            }
			catch (Exception e)
			{
				return ExceptionHandler(e, "", true);
			}
        }

		/// <summary>
		/// Create directory
		/// </summary>
		/// <param name="dir"></param>
		protected string MkDir(string dir)
        {
            try
            {
                ShowMessage("MKDIR " + dir + "...", MessageStyle.Command_Header);
                string path = NormalizePath(dir);
                ShowMessage("MKDIR " + path, MessageStyle.Normal);
                session.CreateDirectory(path);
                return ""; // no result
			}
            catch (Exception e)
            {
            	return ExceptionHandler(e, "", true);
            }
		}

		/// <summary>
		/// Remove directory
		/// </summary>
		/// <param name="dir"></param>
		protected string RmDir(string dir)
        {
            string curDir = "";
            try
            {
                ShowMessage("DELDIR " + dir + "...", MessageStyle.Command_Header);
                // The directory is saved before DeleteDirectoryTree moves around the tree, so the
                // session goes back to it, on success below and on failure in the catch block.
                curDir = session.GetCurrentDirectory();
                string dirAbsPath = NormalizePath(dir);
                DeleteDirectoryTree(dirAbsPath);
                // DeleteDirectoryTree leaves the session in the parent of the target; returning to
                // the saved directory makes the absolute removal below independent of where the
                // walk ended.
                session.ChangeDirectory(curDir);
                ShowMessage("DELDIR " + dirAbsPath, MessageStyle.Normal);
                // Removes the target itself after its contents are gone; the walk only removes
                // subdirectories.
                session.RemoveDirectory(dirAbsPath);
                return ""; // no result
			}
            catch (Exception e)
            {
                // A failed restore is ignored so that the original exception is the one reported.
                try
                {
                    session.ChangeDirectory(curDir); // restore the current working dir
                }
                catch
                {
                }
                return ExceptionHandler(e, "", true);
            }
		}

        /// <summary>
        /// This is a private function that will do the recursive removal of a directory specified by path
        /// Only deals with fully qualified path.
        /// </summary>
        /// <param name="path">fully qualified path</param>
        private void DeleteDirectoryTree(string path)
        {
            try
            {
                // Entering the directory lets files and subdirectories be handled by bare names.
                // Recursive calls pass such bare names, which resolve because each level returns
                // to its parent.
                session.ChangeDirectory(path);
                string currentDir = session.GetCurrentDirectory();
                List<string> fileList = session.ListFiles("");
                foreach (string file in fileList)
                {
                    // Files matching the download exclusion list are kept and reported as no
                    // action.
                    if (!exclusionList.DoesFileMatchDownloadExclusionList(currentDir, file))
                    {
                        ShowMessageFileOrFolderAction(ACTION_PROGRESS_DELETE, "", currentDir + file, false, ACTION_FILE);
                        session.DeleteFile(file); // delete this file
                    }
                    else
                        ShowMessageFileOrFolderAction(ACTION_PROGRESS_NO_ACTION, ACTION_NO_ACTION_REASON_EXCLUSION_LIST, currentDir + file, false, ACTION_FILE);
                }
                List<string> dirList = session.ListDirectories("");
                foreach (string dir in dirList)
                {
                    if (!exclusionList.DoesDirectoryMatchDownloadExclusionList(currentDir, dir))
                    {
                        // Recursion must finish before RemoveDirectory, because the child has to
                        // be emptied first and the session has to be back in this directory.
                        DeleteDirectoryTree(dir); // go recursive on this dir
                        ShowMessageFileOrFolderAction(ACTION_PROGRESS_DELETE, "", currentDir + dir, false, ACTION_FOLDER);
                        session.RemoveDirectory(dir);
                    }
                    else
                        ShowMessageFileOrFolderAction(ACTION_PROGRESS_NO_ACTION, ACTION_NO_ACTION_REASON_EXCLUSION_LIST, currentDir + dir, false, ACTION_FOLDER);
                }
                // Skipped if anything above throws, so after a failure the session can be left
                // deep in the tree; RmDir restores its saved directory for that reason.
                session.ChangeDirectory("..");// restore the current working dir
            }
            catch { throw; }
        }

        private string NormalizePath(string path)
        {
            // Trims, then turns each run of backslashes into a single '/'. For example,
            // "a\\\\b\\c" becomes "a/b/c".
            return Regex.Replace(path.Trim(), @"[\\]+", @"/", RegexOptions.IgnoreCase);
        }

		protected bool IsAsteriskDotWildcard(string s)
		{
			if (s == null || s.Length < 2)
			{
				return false;
			}
			if (s[0] != '*')
			{
				return false;
			}
			if (s[1] != '.')
			{
				return false;
			}
			// After the "*." prefix, further wildcards make it more than a plain extension
			// pattern, so "*.t?t" and "*.t*" are rejected while "*.txt" passes.
			if (s.IndexOfAny(new char[2]
			{
				'*',
				'?'
			}, 2) != -1)
			{
				return false;
			}
			// Path separators and angle brackets after the prefix are rejected too, so "*./x"
			// gives false.
			if (s.IndexOfAny(new char[4]
			{
				'\\',
				'/',
				'<',
				'>'
			}, 2) != -1)
			{
				return false;
			}
			return true;
		}
    }
}
