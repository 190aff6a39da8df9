/*
 * Implements script commands that set a file's modification time and copy files between the local
 * machine and a remote server through the shared session object. Each command prints a header,
 * checks its input and the connection, splits the path with SeparatePath, changes the remote
 * and/or local current directory, does the work, and then changes both back. GetFile and PutFile
 * hand the walk to DownloadRecursive and UploadRecursive. These walk subdirectories by stepping
 * into each one and back out, locally and remotely in step, and they pass a running counter
 * through the recursion. The local current directory is process-wide state. For that reason, every
 * command saves it or the remote one before changing either one. Every catch block restores them
 * on a best-effort basis and returns ExceptionHandler's result instead of Constants.Empty_String.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using System.Linq;

#endregion Using

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        #region SetFileTime

        /// <summary>
        /// Turns new_date_time into a DateTime through the named regex groups. It then applies that
        /// time either with File.SetLastWriteTime or, for a remote path, with
        /// session.SetFileModifiedTime after moving into the file's directory. It returns
        /// Constants.Empty_String on success and ExceptionHandler's string on any failure.
        /// </summary>
        protected string SetFileTime(Location location, string path, string new_date_time)
        {
            // remote working directory to return to at the end
            string working_dir = "";

            // working_dir is declared before the try so that the catch block can see whether a
            // remote directory change happened and undo it.
            try
            {
                // display the received command
                if (location == Location.LOCAL)
                    ShowMessage(Messages.Message_SetFileTime_Var1 + path + Messages.Message_SetFileTime_Var2 + new_date_time + Messages.Message_DotDot, MessageStyle.Command_Header);
                else
                    ShowMessage(Messages.Message_SetFileTime_Var3 + path + Messages.Message_SetFileTime_Var2 + new_date_time + Messages.Message_DotDot, MessageStyle.Command_Header);

                // check the format
                Match m1 = Regex.Match(new_date_time, Constants.Regex_SetFileTime, RegexOptions.IgnoreCase);

                // A regex mismatch and a parse failure both end in the same wrong-format exception
                // below.
                bool wrong_format = false;
                // The DateTime.Now starting value is never applied, because every path that leaves
                // it unchanged sets wrong_format and throws.
                DateTime new_file_time = DateTime.Now;
                if (!m1.Success)
                {
                    wrong_format = true;
                }
                else
                {
                    // The regex only checks the shape, so values the calendar rejects still reach
                    // this point. For example, groups day 31 and month 4 make the DateTime
                    // constructor throw, and an empty group makes Int32.Parse throw. Both are
                    // caught here.
                    try
                    {
                        string day = m1.Groups["day"].Value;
                        string month = m1.Groups["month"].Value;
                        string year = m1.Groups["year"].Value;
                        string hours = m1.Groups["hours"].Value;
                        string minutes = m1.Groups["minutes"].Value;
                        string seconds = m1.Groups["seconds"].Value;
                        // The DateTime is built with unspecified kind, so File.SetLastWriteTime
                        // treats it as local time.
                        new_file_time = new DateTime(Int32.Parse(year), Int32.Parse(month), Int32.Parse(day), Int32.Parse(hours), Int32.Parse(minutes), Int32.Parse(seconds));
                    }
                    catch
                    {
                        wrong_format = true;
                    }
                }
                if (wrong_format)
                {
                    // The message starts with the rejected input text, so the user sees what
                    // failed to parse.
                    throw new PelleTecCommandException() { error_message = new_date_time + Constants.Logic_Script_SetFileTime_WrongFormat, error_code = (int)PelleTec.Error.Logic_Script_SetFileTime_WrongFormat };
                }

                if (location == Location.LOCAL)
                {
                    // set the local file time
                    ShowMessage(Messages.Message_SetFileTime_SetLocalFileTime_Var1 + path + Messages.Message_SetFileTime_SetLocalFileTime_Var2 + new_date_time, MessageStyle.Normal);
                    // Local paths need no connection check, so SetFileTime on a local file works
                    // even while disconnected.
                    System.IO.File.SetLastWriteTime(path, new_file_time);
                }
                else
                {
                    // set the remote file time

                    // check the connection
                    if (!session.IsConnectionAlive())
                    {
                        // The connection is checked only in the remote branch, before any remote
                        // directory is saved or changed.
                        throw new PelleTecCommandException() { error_message = Constants.Logic_Script_NotConnected, error_code = (int)PelleTec.Error.Logic_Script_NotConnected };
                    }

                    string file_name;
                    string target_path;

                    // Reset so that the catch only changes back when this branch actually saved a
                    // directory.
                    working_dir = "";

                    // If target_path comes back empty, the file is addressed in the current remote
                    // directory and no directory change happens.
                    SeparatePath(path, out target_path, out file_name);

                    if (target_path.Length > 0)
                    {
                        // save the current directory and change to the specified directory
                        working_dir = session.GetCurrentDirectory();
                        // working_dir is saved before this change, so a failing ChangeDirectory
                        // still leads the catch to try to return to it.
                        session.ChangeDirectory(target_path);
                    }
                    // set the remote file time
                    ShowMessage(Messages.Message_SetFileTime_SetLocalFileTime_Var1 + path + Messages.Message_SetFileTime_SetLocalFileTime_Var2 + new_date_time, MessageStyle.Normal);
                    // Only the bare file name is passed, because the session is already positioned
                    // in target_path.
                    session.SetFileModifiedTime(file_name, new_file_time);

                    if (target_path.Length > 0)
                    {
                        // change to the working directory before the SetFileTime
                        session.ChangeDirectory(working_dir);
                    }
                }
            }
            catch (Exception ex)
            {
                // change to the working directory before the SetFileTime
                try { if (working_dir.Length > 0) { session.ChangeDirectory(working_dir); } }
                catch { }

                // The catch first tries to change back the remote directory and ignores any error
                // from that, so the original exception is the one reported.
                return ExceptionHandler(ex, Messages.Message_SetFileTime_ErrorCatch, false);
            }

            return Constants.Empty_String;
        }

        #endregion SetFileTime

        #region GetFile

        /// <summary>
        /// Downloads one file, a wildcard pattern, or a whole directory into the local current
        /// directory, descending into subdirectories when subdirs is true. It saves the remote
        /// directory and the local directory first and restores both afterwards, including on
        /// failure.
        /// </summary>
        protected string GetFile(string file, bool subdirs)
        {
            // Both values are set before the try so the catch block can restore them even if the
            // failure comes early.
            string working_dir = "";
            string original_local_dir = System.IO.Directory.GetCurrentDirectory() + Constants.Dir_separator;
            try
            {
                // display the received command
                if (!subdirs)
                    ShowMessage(Messages.Message_GetFile_Var1 + file + Messages.Script_GetFile_Var2, MessageStyle.Command_Header);
                else
                    ShowMessage(Messages.Message_GetFile_Var1 + file + Messages.Script_GetFile_Var3, MessageStyle.Command_Header);

                // A blank or whitespace-only argument is rejected before any connection or
                // directory work.
                if (file.Trim().Length == 0)
                {
                    throw new PelleTecCommandException() { error_message = Constants.Script_GetFile_IncorrectCommandFormat, error_code = (int)PelleTec.Error.Script_GetFile_IncorrectCommandFormat };
                }

                // check the connection
                if (!session.IsConnectionAlive())
                {
                    throw new PelleTecCommandException() { error_message = Constants.Logic_Script_NotConnected, error_code = (int)PelleTec.Error.Logic_Script_NotConnected };
                }

                // The local target folder is announced only when isTransferring is false.
                if (!isTransferring)
                {
                    ShowMessage(Messages.Messages_Script_CD_Enabled_Var1, MessageStyle.Normal);
                    ShowMessage(Messages.Messages_Script_CD_Enabled_Var2 + System.IO.Directory.GetCurrentDirectory() + Messages.Messages_Script_CD_Enabled_Var3, MessageStyle.Normal);
                }

                // parse the server path and the file
                string target_dir;
                string file_name;
                working_dir = "";

                SeparatePath(file, out target_dir, out file_name);


                // Both cases move the remote directory. The recursion steps into subdirectories
                // and the target_dir branch changes directory, so the starting point must be kept
                // for the return.
                if (subdirs || target_dir.Length > 0)
                {
                    // save the current directory to return to it at the end
                    working_dir = session.GetCurrentDirectory();
                }

                original_local_dir = System.IO.Directory.GetCurrentDirectory() + Constants.Dir_separator;

                // From here on, DownloadRecursive works relative to the remote current directory.
                if (target_dir.Length > 0)
                {
                    // change to this dir
                    session.ChangeDirectory(target_dir);
                }

                // only a directory given: transfer it with its subdirectories
                if (file_name.Trim().Length == 0)
                {
                    // With a directory but no file name, such as a path that SeparatePath splits
                    // into a non-empty directory and an empty name, the whole tree is taken.
                    // working_dir has already been saved because target_dir is non-empty.
                    if (target_dir.Trim().Length > 0)
                    {
                        subdirs = true;
                    }
                }

                if (file_name.Trim().Length == 0)
                {
                    // An empty name becomes the match-all pattern, so the directory's own files
                    // are fetched as well as its subdirectories.
                    file_name = Constants.Dir_all;
                }

                // transfer the files
                if (DownloadRecursive(file_name, subdirs, 0) == 0)
                {
                    // A zero count is reported only for wildcard patterns. A single named file
                    // that is excluded gives zero with no extra message.
                    if(DoesFilenameContainWildcards(file_name))
                    {
                        // The two match-all patterns get the generic no-files message. Any other
                        // pattern is named in the message so the user sees which one found
                        // nothing.
                        if (file_name.Equals(Constants.Dir_all) || file_name.Equals(Constants.Dir_all2))
                        {
                            ShowMessage(Messages.Message_TransferActivity_NoFilesTransferred, MessageStyle.Normal);
                        }
                        else
                        {
                            ShowMessage(Messages.Message_Regex_GetFile_NoRemoteFilesMatch + file_name, MessageStyle.Normal);
                        }
                    }
                }

                if (subdirs || target_dir.Length > 0)
                {
                    // change to the working directory before the GetFile
                    session.ChangeDirectory(working_dir);
                }

                // Restores the local directory, because DownloadRecursive changes it while
                // descending.
                System.IO.Directory.SetCurrentDirectory(original_local_dir);

                return Constants.Empty_String;
            }
            catch (Exception ex)
            {
                // change to the working directory before the GetFile
                try
                {
                    // The local directory is restored first. A failure there skips the remote
                    // change back, because both calls share one try.
                    System.IO.Directory.SetCurrentDirectory(original_local_dir);
                    if (working_dir.Length > 0) { session.ChangeDirectory(working_dir); }
                }
                catch { }

                // The caller receives ExceptionHandler's string instead of Constants.Empty_String.
                return ExceptionHandler(ex, Messages.Message_GetFile_ErrorCatch, false);
            }
        }

        /// <summary>
        /// Works in whatever remote and local directories are current, so callers must position
        /// both first. It returns transferred_files plus the entries handled at this level and
        /// below, and it leaves both current directories where they were once it returns normally.
        /// </summary>
        private int DownloadRecursive(string file_search_pattern, bool subdirs, int transferred_files)
        {
            // Errors are not handled here. They propagate to GetFile, whose catch restores the
            // directories.
            try
            {
                // save the current remote directory
                string remote_dir = session.GetCurrentDirectory();

                // A plain name without subdirs means one file. In this branch an excluded file is
                // not counted, so the result stays unchanged.
                if (!subdirs && !DoesFilenameContainWildcards(file_search_pattern))
                {
                    // just a single remote file
                    if (exclusionList.DoesFileMatchDownloadExclusionList(remote_dir, file_search_pattern))
                    {
                        // skip
                        ShowMessageFileOrFolderAction(Constants.Folder_INOUT, Constants.Folder_Excluded, remote_dir + file_search_pattern, true, 0);
                    }
                    else
                    {
                        // downloading the remote file
                        ShowMessageFileOrFolderAction(Constants.Folder_INOUT, "", remote_dir + file_search_pattern, false, 0);

                        // capture file timestamp (last modified time on the server)
                        DateTime? lastModified = null;
                        // A failure to read the server timestamp is ignored. The download still
                        // runs with lastModified left null.
                        try { lastModified = session.GetFileModifiedTime(file_search_pattern); }
                        catch { }
                        // Apply timestamp to local file.
                        session.DownloadFile(file_search_pattern, null, lastModified);

                        transferred_files++;
                    }

                    return transferred_files;
                }

                List<string> files;
                // Wildcards are expanded by the server listing. A plain name only reaches here
                // with subdirs set, so the same name is looked for in every directory of the tree.
                if (DoesFilenameContainWildcards(file_search_pattern))
                    files = session.ListFiles(file_search_pattern);
                else
                    files = new List<string>() { file_search_pattern };

                foreach (string filename in files)
                {
                    // The counter goes up before the exclusion check, so excluded files in this
                    // loop are counted too.
                    transferred_files++;
                    if (!exclusionList.DoesFileMatchDownloadExclusionList(remote_dir, filename))
                    {
                        // downloading the remote file
                        ShowMessageFileOrFolderAction(Constants.Folder_INOUT, "", remote_dir + filename, false, 0);

                        // capture file timestamp (last modified time on the server)
                        DateTime? lastModified = null;
                        // Same best-effort timestamp read as in the single-file branch.
                        try { lastModified = session.GetFileModifiedTime(filename); }
                        catch { }
                        // Apply timestamp to local file.
                        session.DownloadFile(filename, null, lastModified);
                    }
                    else
                    {
                        // skip
                        ShowMessageFileOrFolderAction(Constants.Folder_INOUT, Constants.Folder_Excluded, remote_dir + filename, true, 0);
                    }
                }

                if (subdirs)
                {
                    // Lists subdirectories of the current remote directory, which this call
                    // entered through its caller or its parent recursion level.
                    foreach (string entry in session.ListDirectories(""))
                    {
                        // Trailing separators are trimmed before the check, so entries like "../"
                        // are also treated as the parent.
                        string entry_trimmed = entry.TrimEnd('/', '\\');
                        if (entry_trimmed == "." || entry_trimmed == "..")
                        {
                            continue;
                        }

                        // The local folder name comes from the last path segment of the entry.
                        // Names that are empty, dot entries, or contain characters invalid in
                        // local file names are skipped with no message.
                        string entry_name = new DirectoryInfo(entry).Name;
                        if (entry_name.Length == 0 || entry_name == "." || entry_name == ".." || entry_name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                        {
                            continue;
                        }

                        // if this directory is not in the exclusion list, create it locally and download its content
                        if (!exclusionList.DoesDirectoryMatchDownloadExclusionList(remote_dir, entry))
                        {
                            // downloading the remote folder
                            ShowMessageFileOrFolderAction(Constants.Folder_INOUT, "", remote_dir + entry_name + Constants.Dir_separator, false, 0);

                            // An existing local folder is reused, so files downloaded into it
                            // overwrite or join what is already there.
                            if (!System.IO.Directory.Exists(entry_name))
                            {
                                System.IO.Directory.CreateDirectory(entry_name);
                            }
                            // change to it both locally and remotely
                            System.IO.Directory.SetCurrentDirectory(entry_name);
                            // The remote side uses the entry as the server listed it, while the
                            // local side uses the extracted entry_name.
                            session.ChangeDirectory(entry);
                            // download the remote files recursively
                            transferred_files = DownloadRecursive(file_search_pattern, subdirs, transferred_files);
                            // go one level up, both locally and remotely
                            System.IO.Directory.SetCurrentDirectory(Constants.Dir_parent_up);
                            // Both sides go up one level so the next sibling starts from the same
                            // place. If the recursion throws, this step is skipped and GetFile's
                            // catch restores the starting directories.
                            session.ChangeDirectory(Constants.Dir_parent_up);
                        }
                        else
                        {
                            // skip
                            ShowMessageFileOrFolderAction(Constants.Folder_INOUT, Constants.Folder_Excluded, remote_dir + entry + Constants.Dir_separator, true, 0);
                        }
                    }
                }

                return transferred_files;
            }
            catch
            {
                // The exception is rethrown unchanged, keeping its stack trace.
                throw;
            }
        }

        #endregion GetFile

        #region PutFile

        /// <summary>
        /// Uploads one file, a wildcard pattern, or a whole local directory into the remote current
        /// directory, with subdirectories when subdirs is true. The local target_dir selects where
        /// to read from, and the remote starting directory is restored at the end.
        /// </summary>
        protected string PutFile(string file, bool subdirs)
        {
            // current local dir
            string working_dir = System.IO.Directory.GetCurrentDirectory() + Constants.Dir_separator;

            // While it is empty, the catch block skips restoring the server folder.
            string original_remote_dir = "";
            // working_dir here holds the local directory, because this command changes the local
            // side first.
            try
            {
                // display the received command
                if (!subdirs)
                    ShowMessage(Messages.Message_PutFile_Var1 + file + Messages.Script_PutFile_Var2, MessageStyle.Command_Header);
                else
                    ShowMessage(Messages.Message_PutFile_Var1 + file + Messages.Script_PutFile_Var3, MessageStyle.Command_Header);

                if (file.Trim().Length == 0)
                {
                    // A blank argument is rejected with the same error constants that GetFile
                    // uses.
                    throw new PelleTecCommandException() { error_message = Constants.Script_GetFile_IncorrectCommandFormat, error_code = (int)PelleTec.Error.Script_GetFile_IncorrectCommandFormat };
                }

                // check the connection
                if (!session.IsConnectionAlive())
                {
                    throw new PelleTecCommandException() { error_message = Constants.Logic_Script_NotConnected, error_code = (int)PelleTec.Error.Logic_Script_NotConnected };
                }

                // parse the client path and the file
                string target_dir;
                string file_name;

                SeparatePath(file, out target_dir, out file_name);

                // only a directory given: transfer it with its subdirectories
                if (file_name.Trim().Length == 0)
                {
                    if (target_dir.Trim().Length > 0)
                    {
                        // A directory with no file name uploads the whole tree, as in GetFile.
                        subdirs = true;
                    }
                }

                if (file_name.Trim().Length == 0)
                {
                    // An empty name becomes the match-all pattern for Directory.GetFiles.
                    file_name = Constants.Dir_all;
                }

                // The remote directory is saved whenever it might move. Only the recursion into
                // subdirectories changes it, but a target_dir alone also triggers the save and the
                // later change back.
                if (subdirs || target_dir.Length > 0)
                {
                    // save the current remote directory to return to it at the end
                    original_remote_dir = session.GetCurrentDirectory();
                }

                // UploadRecursive reads from the local current directory, so this change selects
                // the source folder.
                if (target_dir.Length > 0)
                {
                    // change to this dir
                    System.IO.Directory.SetCurrentDirectory(target_dir);
                }

                // transfer the files
                int transferred_files = 0;
                // Starts counting from zero. The result includes excluded files from the loop in
                // UploadRecursive.
                transferred_files = UploadRecursive(file_name, subdirs, transferred_files);

                // Zero is reported only for wildcard patterns, with the generic message for the
                // two match-all patterns.
                if (transferred_files == 0)
                {
                    if(DoesFilenameContainWildcards(file_name))
                    {
                        if (file_name.Equals(Constants.Dir_all) || file_name.Equals(Constants.Dir_all2))
                        {
                            ShowMessage(Messages.Message_TransferActivity_NoFilesTransferred, MessageStyle.Normal);
                        }
                        else
                        {
                            ShowMessage(Messages.Message_Regex_PutFile_NoRemoteFilesMatch + file_name, MessageStyle.Normal);
                        }
                    }
                }

                // The remote change back is tied to the same condition that filled
                // original_remote_dir.
                if (subdirs || target_dir.Length > 0)
                {
                    // change to the working directory before the PutFile
                    session.ChangeDirectory(original_remote_dir);
                }

                System.IO.Directory.SetCurrentDirectory(working_dir);

                return Constants.Empty_String;
            }
            catch (Exception ex)
            {
                // change to the working directory before the PutFile
                try
                {
                    // A failure while setting the local directory skips the remote restore,
                    // because both sit in one try that ignores errors.
                    System.IO.Directory.SetCurrentDirectory(working_dir);
                    if (original_remote_dir.Length > 0) { session.ChangeDirectory(original_remote_dir); }
                }
                catch { }

                // The caller receives ExceptionHandler's string instead of Constants.Empty_String.
                return ExceptionHandler(ex, Messages.Message_PutFile_ErrorCatch, false);
            }
        }

        /// <summary>
        /// Mirror of DownloadRecursive for the upload side. It reads files from the local current
        /// directory, sends them into the remote current directory, and returns the running counter
        /// with both directories back where they started.
        /// </summary>
        private int UploadRecursive(string file_search_pattern, bool subdirs, int transferred_files)
        {
            try
            {
                List<string> files;
                // Directory.GetFiles returns full paths for the top level only. They are reduced
                // to bare names, because the session and the exclusion list work with names
                // relative to the current directories.
                if (DoesFilenameContainWildcards(file_search_pattern))
                    files = Directory.GetFiles(Directory.GetCurrentDirectory(), file_search_pattern, SearchOption.TopDirectoryOnly).Select(x => new FileInfo(x).Name).ToList();
                else
                    files = new List<string>() { file_search_pattern };

                string localPath = Directory.GetCurrentDirectory();
                // Makes sure localPath ends with a separator so that localPath + filename forms a
                // full path. Only a backslash counts as already present.
                if(localPath.Last() != '\\')
                    localPath += Constants.Dir_separator;

                foreach (string filename in files)
                {
                    // Counted before the exclusion check, so excluded files raise the total too.
                    transferred_files++;
                    if (!exclusionList.DoesFileMatchUploadExclusionList(localPath, filename))
                    {
                        // uploading the local file
                        ShowMessageFileOrFolderAction(Constants.Folder_INOUT, "", localPath + filename, false, 0);
                        // Get local file timestamp and apply to upload file, maintaining local timestamp in remote server.
                        DateTime localFileLastWriteTime = System.IO.File.GetLastWriteTime(localPath + filename);
                        // The local last write time is passed along with the upload so the server
                        // copy can keep the local timestamp.
                        session.UploadFile(filename, null, localFileLastWriteTime);
                    }
                    else
                    {
                        // skip
                        ShowMessageFileOrFolderAction(Constants.Folder_INOUT, Constants.Folder_Excluded, localPath + filename, true, 0);
                    }
                }

                if (subdirs)
                {
                    // GetDirectories returns full paths and is read in full before the loop, so
                    // folders created during the walk do not change the list.
                    foreach (var subdir in Directory.GetDirectories(Directory.GetCurrentDirectory()).ToList())
                    {
                        DirectoryInfo sdi = new DirectoryInfo(subdir);
                        // Only the last segment is used for the exclusion check, the remote name,
                        // and the local change into the folder.
                        string sd_name = sdi.Name;

                        // if this directory is not in the exclusion list, create it remotely and upload its content
                        if (!exclusionList.DoesDirectoryMatchUploadExclusionList(localPath, sd_name))
                        {
                            // uploading the local folder
                            ShowMessageFileOrFolderAction(Constants.Folder_INOUT, "", localPath + sd_name + Constants.Dir_separator, false, 0);

                            // The remote folder is created only when missing, and an existing one
                            // is reused.
                            if (!session.DirectoryExists(sd_name))
                            {
                                session.CreateDirectory(sd_name);
                            }
                            // change to it both locally and remotely
                            Directory.SetCurrentDirectory(sd_name);
                            // The local and remote changes must stay paired, because the recursion
                            // assumes both sides are in matching folders.
                            session.ChangeDirectory(sd_name);
                            // upload the local files recursively
                            transferred_files = UploadRecursive(file_search_pattern, subdirs, transferred_files);
                            // go one level up, both locally and remotely
                            Directory.SetCurrentDirectory(Constants.Dir_parent_up);
                            // Steps both sides back up. On an exception this is skipped, and
                            // PutFile's catch restores the starting directories.
                            session.ChangeDirectory(Constants.Dir_parent_up);
                        }
                        else
                        {
                            // skip
                            ShowMessageFileOrFolderAction(Constants.Folder_INOUT, Constants.Folder_Excluded, localPath + sd_name, true, 0);
                        }
                    }
                }

                return transferred_files;
            }
            catch
            {
                // Rethrown unchanged so PutFile's catch handles the error.
                throw;
            }
        }

        #endregion PutFile

        #region GetFile2

        /// <summary>
        /// Downloads a single remote file to the local name given by local_file, with no wildcard
        /// expansion or recursion. It always changes back to the remote directory it started in.
        /// </summary>
        protected string GetFile2(string remote_file, string local_file)
        {
            // Empty values mean nothing was saved yet, so the catch skips restoring that side.
            string local_file_current_directory = "";
            string remote_file_current_directory = "";
            try
            {
                // display the received command
                ShowMessage(Messages.Message_GetFile2_Var1 + remote_file + Messages.Script_GetFile2_Var2 + local_file + Messages.Script_GetFile2_Var3, MessageStyle.Command_Header);

                //check the connection
                if (!session.IsConnectionAlive())
                {
                    throw new PelleTecCommandException() { error_message = Constants.Logic_Script_NotConnected, error_code = (int)PelleTec.Error.Logic_Script_NotConnected };
                }

                // parse the server path and the file
                string target_dir;
                string filename;

                // target_dir is the remote directory part of remote_file, and filename is the name
                // passed to the session.
                SeparatePath(remote_file, out target_dir, out filename);

                // save the current remote directory to return to it at the end
                remote_file_current_directory = session.GetCurrentDirectory();

                // save the current local directory to return to it at the end
                local_file_current_directory = System.IO.Directory.GetCurrentDirectory() + Constants.Dir_separator;

                // Without a directory part, the file is taken from the current remote directory.
                if (target_dir.Length > 0)
                {
                    // change to this remote dir
                    session.ChangeDirectory(target_dir);
                }


                // The exclusion check receives target_dir as parsed from the argument, not the
                // session's current directory. With no directory part, that is an empty string.
                if (!exclusionList.DoesFileMatchDownloadExclusionList(target_dir, filename))
                {
                    // downloading the remote file
                    ShowMessageFileOrFolderAction(Constants.Folder_INOUT, "", target_dir + filename, false, 0);
                    // Get remote file timestamp.
                    DateTime? lastModified = null;
                    // A failure to read the timestamp is ignored, and the download proceeds with
                    // null.
                    try { lastModified = session.GetFileModifiedTime(filename); }
                    catch { }
                    // Set timestamp on local file.
                    session.DownloadFile(filename, local_file, lastModified);
                }
                else
                {
                    // skip
                    ShowMessageFileOrFolderAction(Constants.Folder_INOUT, Constants.Folder_Excluded, target_dir + filename, true, 0);
                }

                // change to the working directory before the GetFile2
                session.ChangeDirectory(remote_file_current_directory);

                // The remote directory is changed back unconditionally on success, because it was
                // always saved above.
                return Constants.Empty_String;
            }
            catch (Exception ex)
            {
                // change to the working directory before the GetFile2
                try
                {
                    // GetFile2 does not change the local folder, but it is set back here anyway in
                    // case the download did.
                    if (local_file_current_directory.Length > 0) { System.IO.Directory.SetCurrentDirectory(local_file_current_directory); }
                    // The remote directory is restored only if it was saved before the failure.
                    if (remote_file_current_directory.Length > 0) { session.ChangeDirectory(remote_file_current_directory); }
                }
                catch { }

                // The caller receives ExceptionHandler's string instead of Constants.Empty_String.
                return ExceptionHandler(ex, Messages.Message_GetFile2_ErrorCatch, false);
            }
        }

        #endregion GetFile2
    }
}
