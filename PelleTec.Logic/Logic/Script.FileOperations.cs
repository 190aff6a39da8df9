using System;
using System.Collections.Generic;
using System.IO;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        #region File and Folder Operation Commands

        /// <summary>
        /// Changes the mode of one remote file, of a folder (path ending in '/'), or of every file
        /// matching a wildcard, optionally in all subfolders. Returns NoErrors or the
        /// ExceptionHandler result. When the remote directory was changed, it is restored on
        /// success and on failure.
        /// </summary>
        protected string ChMod(string mode, string file, bool subdirs) {
            string curr_dir = "";
            try {
                if (subdirs)
                    ShowMessage("Executing CHMODDIR with mode " + mode + " on " + file, MessageStyle.Command_Header);
                else
                    ShowMessage("Executing CHMOD with mode " + mode + " on " + file, MessageStyle.Command_Header);

                // make sure there is a working connection
                if (!session.IsConnectionAlive())
                    throw new PelleTecCommandException() { error_message = Constants.Logic_Script_NotConnected, error_code = (int)PelleTec.Error.Logic_Script_NotConnected };

                // we must make sure that the chmod mode string doesn't contain anything than is not allowed by our protocol
                foreach (char c in mode.ToCharArray()) {
                    // Any character outside 0-7 is rejected. An empty mode passes this loop and is
                    // caught by the length check below.
                    if (c != '0' && c != '1' && c != '2' && c != '3' && c != '4' && c != '5' && c != '6' && c != '7')
                        throw new PelleTecCommandException() { error_message = mode + " is not a valid chmod mode", error_code = 18031 };
                }
                // Only exactly three digits are accepted, e.g. "755"; "0755" and "75" are
                // rejected.
                if (mode.Length != 3)
                    throw new PelleTecCommandException() { error_message = mode + " is not a valid chmod mode", error_code = 18031 };
                // this convert does not have to succeed since we don't know what
                // the protocol is, we'll find out later
                int converted_mode = 0;
                // The digits are parsed in base 10, so "644" becomes the integer 644, not the
                // octal value 420. If parsing throws, converted_mode stays 0.
                try {
                    converted_mode = Convert.ToInt32(mode);
                }
                catch {}

                // if the last char in the filename is / then we will chmod the folder too
                if (file[file.Length-1] == '/') {
                    // An empty file string has already thrown at the index check above and ended
                    // in the catch. A folder path is passed on whole, with no directory change,
                    // wildcard matching or recursion. This return happens before curr_dir is set,
                    // so there is nothing to restore.
                    ShowMessageFileOrFolderAction("Executing command CHMOD on folder", "", file, true, 0);
                    // Dispatch compares the exact runtime type, so a subclass of any of these
                    // stores ends in the unsupported-protocol branch. ChModAux uses the same
                    // pattern.
                    if (session.GetType() == typeof(App.FtpFileStore2))
                        (session as App.FtpFileStore2).SetFileMode(converted_mode, file);
                    else if (session.GetType() == typeof(App.SftpStorageProvider))
                        (session as App.SftpStorageProvider).SetFileMode(converted_mode, file);
                    else if (session.GetType() == typeof(App.FtpFileStore))
                        (session as App.FtpFileStore).SetFileMode(converted_mode, file);
                    else 
                        throw new PelleTecCommandException() { error_message = UnsupportedProtocol, error_code = 18032 };

                    // we're done
                    return NoErrors;
                }

                // so far so good (at least the mode is valid) so we can change the remote directory
                curr_dir = session.GetCurrentDirectory();

                // split file into dir and wildcard. This initializes both variables
                string filename_or_wildcard_exp;
                string dir;
                SeparatePath(file, out dir, out filename_or_wildcard_exp);

                // if the path (the 'dir' string) is not empty then we need to change the remote dir to that path before doing anything else
                if (dir.Length > 0) {
                    // curr_dir was read before this change, so the catch block can go back to it.
                    session.ChangeDirectory(dir);
                }

                // A pattern with no matches, including one whose every match is excluded, is only
                // reported as a message.
                if (!ChModAux(converted_mode, filename_or_wildcard_exp, subdirs)) { // this call does recursion
                    if (DoesFilenameContainWildcards(filename_or_wildcard_exp)) {
                        ShowMessage("Nothing to change (pattern " + filename_or_wildcard_exp + " did not match any file or folder)", MessageStyle.Normal);
                    }
                    else
                        throw new PelleTecCommandException() { error_message = "Cannot change " + mode + " on " + filename_or_wildcard_exp + " - file does not exist", error_code = 18006 };
                }

                // now we can change the remote dir back to the original one
                if (dir.Length > 0) {
                    ShowMessage("Changing the remote directory back to " + curr_dir, MessageStyle.Normal);
                    session.ChangeDirectory(curr_dir);
                }

                return NoErrors;
            }
            catch(Exception e) {
                // try to go back to the original dir
                try {
                    if (curr_dir.Length > 0)
                        session.ChangeDirectory(curr_dir);
                }
                catch { }

                return ExceptionHandler(e, "CHMOD ERROR: ", false);
            }
        }

        /// <summary>
        /// Works in the session's current directory. Returns true if at least one file was
        /// processed here or in any subfolder. If an exception is thrown, the session can be left
        /// inside a subfolder, and the caller restores its saved directory.
        /// </summary>
        protected bool ChModAux(long mode, string wildcard_exp_or_filename, bool subdirs) {
            try {
                bool ret_val = false;

                if (DoesFilenameContainWildcards(wildcard_exp_or_filename)) {
                    string wildcard_exp = wildcard_exp_or_filename;

                    // now we have to do two things. First we change the mode of all files that match the wildcard expression.
                    // To do that we get a list of filenames on the remote side.
                    string curr_dir = session.GetCurrentDirectory();
                    List<string> filenames_list = session.ListFiles(wildcard_exp);

                    // Excluded files do not set ret_val, so a pattern whose matches are all
                    // excluded counts as nothing changed.
                    foreach (string file in filenames_list) {
                        // make sure the file is not in the exclusion list
                        string curr_remote_dir = session.GetCurrentDirectory();
                        if (!exclusionList.DoesFileMatchDownloadExclusionList(curr_remote_dir, file)) {
                            // 'file' does not match any wildcard in the exclusion list so we can proceed with CHMOD    

                            ShowMessage("Executing CHMOD on " + curr_remote_dir + "/" + file + "...", MessageStyle.Normal);

                            if (session.GetType() == typeof(App.FtpFileStore2))
                                (session as App.FtpFileStore2).SetFileMode(mode, file);
                            else if (session.GetType() == typeof(App.SftpStorageProvider))
                                (session as App.SftpStorageProvider).SetFileMode(mode, file);
                            else if (session.GetType() == typeof(App.FtpFileStore))
                                (session as App.FtpFileStore).SetFileMode(mode, file);
                            else
                                throw new PelleTecCommandException() { error_message = UnsupportedProtocol, error_code = 18032 };

                            ret_val = true;
                        }
                    }

                    // the second thing we have to do is change the mode of files in subfolders,
                    // if the subdirs are to be scanned as well
                    if (subdirs) {
                        // Every subfolder is entered, whether or not it matches the pattern or the
                        // exclusion list.
                        List<string> dirs = session.ListDirectories("");
                        foreach (string localdir in dirs) {
                            session.ChangeDirectory(localdir); // change into the subdirectory
                            // The recursive call comes first so that || does not skip it once
                            // ret_val is already true.
                            ret_val = ChModAux(mode, wildcard_exp, subdirs) || ret_val; // recursion - execute CHMOD ind the subdirectory
                            // Each subfolder is entered from its parent, so the session must
                            // return to the parent before the next sibling.
                            session.ChangeDirectory("..");
                        }
                    }
                }
                else {
                    // A plain name is passed on without an existence check, so this branch returns
                    // true whenever the call does not throw.
                    if (session.GetType() == typeof(App.FtpFileStore2))
                        (session as App.FtpFileStore2).SetFileMode(mode, wildcard_exp_or_filename);
                    else if (session.GetType() == typeof(App.SftpStorageProvider))
                        (session as App.SftpStorageProvider).SetFileMode(mode, wildcard_exp_or_filename);
                    else if (session.GetType() == typeof(App.FtpFileStore))
                        (session as App.FtpFileStore).SetFileMode(mode, wildcard_exp_or_filename);
                    else
                        throw new PelleTecCommandException() { error_message = UnsupportedProtocol, error_code = 18032 };
                    ret_val = true;
                }

                return ret_val;
            }
            catch {
                throw;
            }
        }

        /// <summary>
        /// Deletes one remote file, or all files matching a wildcard in one folder without
        /// descending into subfolders. Excluded files are skipped with a message, not treated as
        /// errors.
        /// </summary>
        protected string DeleteFile(string file) {
            string curr_dir = "";
            try {
                ShowMessage("Executing DELETE on " + file, MessageStyle.Command_Header);

                // make sure there is a working connection
                if (!session.IsConnectionAlive())
                    throw new PelleTecCommandException() { error_message = Constants.Logic_Script_NotConnected, error_code = (int)PelleTec.Error.Logic_Script_NotConnected };

                // so far so good so we can change the remote directory
                curr_dir = session.GetCurrentDirectory();

                // split file into dir and wildcard. This initializes both variables
                string filename_or_wildcard_exp;
                string dir;
                SeparatePath(file, out dir, out filename_or_wildcard_exp);

                // if the path (the 'dir' string) is not empty then we need to change the remote dir to that path before doing anything else
                if (dir.Length > 0) {
                    session.ChangeDirectory(dir);
                }

                // Read after the directory change, so messages and the single-file exclusion check
                // refer to the target folder.
                string curr_remote_dir = session.GetCurrentDirectory();
                if(!DoesFilenameContainWildcards(filename_or_wildcard_exp))
                {
                    if (exclusionList.DoesFileMatchDownloadExclusionList(curr_remote_dir, filename_or_wildcard_exp))
                    {
                        ShowMessage("File " + curr_remote_dir + filename_or_wildcard_exp + " is in the exclusion list - skipping it...", MessageStyle.Normal);
                    }
                    else
                    {
                        // we change the dir and then execute a delete on just one file - we don't have to bother with stuff like escaping spaces etc.
                        session.DeleteFile(filename_or_wildcard_exp);
                        ShowMessageFileOrFolderAction("Executing command DELETE on file", "", curr_remote_dir + filename_or_wildcard_exp, true, 0);
                    }
                }
                else
                {

                    // An empty match list is not an error; it only produces the message below.
                    List<string> file_match_list = session.ListFiles(filename_or_wildcard_exp);

                    foreach (string file_name in file_match_list) {

                        // make sure the file is not in the exclusion list
                        if (exclusionList.DoesFileMatchDownloadExclusionList(curr_remote_dir, file_name)) {
                            ShowMessageFileOrFolderAction("Skipping", "File is in the exclusion list", curr_remote_dir + file_name, true, 0);
                            continue;
                        }

                        ShowMessageFileOrFolderAction("Executing command DELETE on file", "", curr_remote_dir + file_name, true, 0);
                        session.DeleteFile(file_name);
                    }

                    if (file_match_list.Count == 0)
                        ShowMessage("Nothing was deleted (no files match the file pattern in " + filename_or_wildcard_exp, MessageStyle.Normal);
                }

                // now we can change the remote dir back to the original one
                session.ChangeDirectory(curr_dir);

                return NoErrors;
            }
            catch(Exception e) {
                // try to go back to the original dir
                try {
                    if (curr_dir.Length > 0)
                        session.ChangeDirectory(curr_dir);
                }
                catch { }
                return ExceptionHandler(e, "DELETE ERROR: ", false);
            }
        }

        
        /// <summary>
        /// Returns the size in bytes as a decimal string, e.g. "1048576", or the ExceptionHandler
        /// result.
        /// </summary>
        protected string GetFileSize(Location location, string path) {
            if (location == Location.LOCAL)
                ShowMessage ("Getting local file size FILESIZE on " + path, MessageStyle.Command_Header);
            else
                ShowMessage ("Getting remote file size FTS on " + path, MessageStyle.Command_Header);

            if (location == Location.LOCAL) {
                try {
                    // File.Exists is false for a directory, so a folder path also fails with
                    // 18001.
                    if (!File.Exists(path))
                        throw new PelleTecCommandException() { error_message = "Could not get size of " + path + " - file does not exist.", error_code = 18001 };
                    FileInfo fi = new FileInfo(path);
                    string size_str = "" + fi.Length;
                    ShowMessage ("File size is " + size_str + " octets.", MessageStyle.Normal);
                    return size_str;
                }
                catch(Exception e) {
                    return ExceptionHandler (e, "GetFileSize ERROR: ", true);
                }
            }
            else { // remote location
                string curr_dir = "";
                try {
                    // make sure there is a working connection
                    if (!session.IsConnectionAlive())
                        throw new PelleTecCommandException() { error_message = Constants.Logic_Script_NotConnected, error_code = (int)PelleTec.Error.Logic_Script_NotConnected };

                    string filename_or_wildcard_exp;
                    string dir;
                    SeparatePath(path, out dir, out filename_or_wildcard_exp);
                    // curr_dir is set only when the directory is changed, so the catch block
                    // restores it only in that case.
                    if (dir.Length > 0) {
                        curr_dir = session.GetCurrentDirectory();
                        session.ChangeDirectory(dir);
                    }

                    // The name is passed on as it is; a wildcard is not expanded here.
                    long size = session.GetFileSize(filename_or_wildcard_exp);

                    if (dir.Length > 0)
                        session.ChangeDirectory(curr_dir);

                    ShowMessage ("File size is " + size.ToString() + " octets.", MessageStyle.Normal);
                    return size.ToString();
                }
                catch(Exception e) {
                    // try to go back to the original dir
                    try {
                        if (curr_dir.Length > 0)
                            session.ChangeDirectory(curr_dir);
                    }
                    catch { }
                    return ExceptionHandler (e, "GetFileSize ERROR: ", true);
                }
            }
        }

        /// <summary>
        /// Returns the last modification time as text, or the ExceptionHandler result.
        /// </summary>
        protected string GetFileTime(Location location, string path) {
            if (location == Location.LOCAL) {
                try {
                    ShowMessage ("Getting local file time FILETIME on " + path, MessageStyle.Command_Header);

                    if (!File.Exists(path))
                        throw new PelleTecCommandException() { error_message = "Could not get date/time for " + path + " - file does not exist.", error_code = 18001 };
                    FileInfo fi = new FileInfo(path);
                    // The year is not padded; month, day, hour (24-hour), minute and second get
                    // two digits each. For example, month 3 and hour 9 appear as "03" and "09".
                    // LastWriteTime is in local time.
                    string time_str = String.Format("{0}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}", fi.LastWriteTime.Year, fi.LastWriteTime.Month, fi.LastWriteTime.Day, fi.LastWriteTime.Hour, fi.LastWriteTime.Minute, fi.LastWriteTime.Second);
                    ShowMessage ("File date/time is " + time_str, MessageStyle.Normal);
                    return time_str;
                }
                catch(Exception e) {
                    return ExceptionHandler(e, "GetFileTime ERROR: ", true);
                }
            }
            else { // remote location
                string curr_dir = "";
                try {
                    ShowMessage ("Getting remote file time FTIME on " + path, MessageStyle.Command_Header);

                    // make sure there is a working connection
                    if (!session.IsConnectionAlive())
                        throw new PelleTecCommandException() { error_message = Constants.Logic_Script_NotConnected, error_code = (int)PelleTec.Error.Logic_Script_NotConnected };

                    string filename_or_wildcard_exp;
                    string dir;
                    SeparatePath(path, out dir, out filename_or_wildcard_exp);
                    if (dir.Length > 0) {
                        curr_dir = session.GetCurrentDirectory();
                        session.ChangeDirectory(dir);
                    }

                    DateTime dt = session.GetFileModifiedTime(filename_or_wildcard_exp);

                    if (dir.Length > 0)
                        session.ChangeDirectory(curr_dir);

                    // Same layout as the local branch.
                    string time_str = String.Format("{0}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
                    ShowMessage ("File date/time is " + time_str, MessageStyle.Normal);
                    return time_str;
                }
                catch (Exception e) {
                    // try to go back to the original dir
                    try {
                        if (curr_dir.Length > 0)
                            session.ChangeDirectory(curr_dir);
                    }
                    catch { }
                    return ExceptionHandler(e, "GetFileTime ERROR: ", true);
                }
            }

        }

        /// <summary>
        /// Renames one file or folder by full path, or renames all files matching a wildcard by
        /// replacing their extension. Exclusion-list matches are skipped silently.
        /// </summary>
        protected string RenameFile(string origname, string newname) {
            string curr_dir = "";
            try {
                ShowMessage("Executing RENAME on " + origname + " to " + newname, MessageStyle.Command_Header);

                // make sure there is a working connection
                if (!session.IsConnectionAlive())
                    throw new PelleTecCommandException() { error_message = Constants.Logic_Script_NotConnected, error_code = (int)PelleTec.Error.Logic_Script_NotConnected };

                // this splits the path into directory and filename so we can determine what kind of renaming we need to do (single or wildcard)
                string newpath, newfilename_or_wildcard_exp;
                string oldpath, origfilename_or_wildcard_exp;
                SeparatePath(origname, out oldpath, out origfilename_or_wildcard_exp);
                SeparatePath(newname, out newpath, out newfilename_or_wildcard_exp);

                // checks
                if (DoesFilenameContainWildcards(origfilename_or_wildcard_exp)) {
                    // With a wildcard in the original name, the new name must have the *.ext form
                    // checked by IsAsteriskDotWildcard.
                    if (!IsAsteriskDotWildcard(newfilename_or_wildcard_exp)) {
                        throw new PelleTecCommandException() { error_message = "Renaming files that contain a wildcard is allowed only in the form *.xxx to xxx.*", error_code = 18002 };
                    }
                }
                if (!DoesFilenameContainWildcards(origfilename_or_wildcard_exp)) {
                    if (DoesFilenameContainWildcards(newfilename_or_wildcard_exp))
                        throw new PelleTecCommandException() { error_message = "If the original path does not contain a wildcard, the new name cannot contain a wildcard either.", error_code = 18003 };
                }

                // we must first save the curr_dir
                curr_dir = session.GetCurrentDirectory();

                int rename_count = 0;

                // the interpretation of the RENAME command is the following.
                // If the 'origfilename_or_wildcard_exp' expression contains a wildcard (usually '*') then the 'newname' string
                // must contain a wildcard, otherwise the command will fail. The 'newname' wildcard can only be in the form of *.xxx
                // and will mean that the filename extension as specified in 'origname' wildcard will be removed and the new file extension
                // is used instead. I.e. RENAME /test/*.xml /test/*.bak will rename /test/data.xml to /test/data.bak etc.
                if (!DoesFilenameContainWildcards(origfilename_or_wildcard_exp)) {
                    // we know there's no wildcards in either origname nor newname
                    string localdir = RemoveTrailingForwardSlashFromFolderName(origname);
                    // Full paths are used here with the trailing '/' trimmed, so a folder given as
                    // "name/" can also be renamed. This branch never changes the remote directory.
                    string localnewname = RemoveTrailingForwardSlashFromFolderName(newname);
                    ShowMessage("Renaming " + localdir + " to " + localnewname, MessageStyle.Normal);
                    session.RenameFile(localdir, localnewname);
                }
                else {
                    // the files are listed and renamed in the folder part of 'origname'
                    if (oldpath.Length > 0)
                        session.ChangeDirectory(oldpath);
                    List<string> filenames_list = session.ListFiles(origfilename_or_wildcard_exp);
                    // get the extension from the 'newname' variable
                    string new_filename_extension;
                    // After the check above, the new name starts with "*.", so dotindex is 1 and
                    // "*.bak" yields "bak".
                    int dotindex = newfilename_or_wildcard_exp.IndexOf('.');
                    new_filename_extension = newfilename_or_wildcard_exp.Substring(dotindex + 1);
                    foreach (string filename in filenames_list) {
                        // make sure the file is not in the exclusion list
                        if (!exclusionList.DoesFileMatchDownloadExclusionList(session.GetCurrentDirectory(), filename)) {
                            // 'file' does not match any wildcard in the exclusion list so we can do the rename now.
                            // the next thing we have to do is get new file names for each file in 'filenames_list'.
                            // The new file name will be the one that we have just got from the 'newname'
                            // variable
                            int lastdotindex = filename.LastIndexOf('.');
                            // A name without a dot keeps its whole text, e.g. "README" becomes
                            // "README.bak".
                            if (lastdotindex == -1) {
                                lastdotindex = filename.Length;
                            }
                            // Only the last extension is replaced, e.g. "archive.tar.gz" becomes
                            // "archive.tar.bak".
                            string tempname = filename.Substring(0, lastdotindex);
                            tempname = tempname + "." + new_filename_extension;
                            ShowMessage("Renaming " + filename + " to " + tempname, MessageStyle.Normal);
                            session.RenameFile (filename, tempname);
                            rename_count += 1;
                        }
                    }
                    if (oldpath.Length > 0)
                        session.ChangeDirectory(curr_dir);
                }
                // Only wildcard renames are counted. A single rename leaves the count at 0, but
                // origname then has no wildcard, so no message appears.
                if (rename_count == 0) {
                    if (DoesFilenameContainWildcards(origname)) {
                        ShowMessage("Nothing was renamed (the file pattern could be an exact file name or it did not match any files)", MessageStyle.Normal);
                    }
                }

                return NoErrors;
            }
            catch(Exception e) {
                // try to go back to the original dir
                try {
                    if (curr_dir.Length > 0)
                        session.ChangeDirectory(curr_dir);
                }
                catch { }
                return ExceptionHandler(e, "RENAME ERROR: ", false);
            }
        }


        #endregion
    }
}
