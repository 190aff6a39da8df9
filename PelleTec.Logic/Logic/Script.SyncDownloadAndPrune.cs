/*
 * Mirrors a remote directory tree into the local working directory through the shared session
 * object, and can also prune whatever exists on one side but not the other. SynchronizeDirectory
 * drives the download. In move mode it first deletes local files and folders the server lacks. It
 * then downloads remote files that are new or newer, and recurses into subdirectories by moving
 * the process working directory and the session's remote directory together. PruneMissingFiles,
 * ReconcileDirectories and DeleteRemoteDirectory work the other way, removing server entries that
 * have no local counterpart. Bare names resolve against the current directory on each side, so
 * both sides must stay positioned in matching directories.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using System.Diagnostics;

using App;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        /// <summary>
        /// Handles one directory level and recurses once per accepted remote subdirectory. On entry
        /// the local working directory and the session directory must correspond. Each child call
        /// restores both before the next one. An exception is rethrown, which leaves both sides
        /// wherever the failing call stood.
        /// </summary>
        private void SynchronizeDirectory(bool is_recursive, string filemask, bool move_mode, TimeSpan modified_after)
        {//download files in current remote directory, then if recursive, go into subdirectories and process them
            try
            {
                // Pruning runs before the local listing below is built, so files deleted here
                // never appear in local_files.
                if (move_mode)
                { //in "move" mode, delete local files that no longer exist on the server before performing downloads
                    PruneLocalFiles(filemask);
                }

                if (move_mode & is_recursive)
                { //in "move" mode, also delete local directories that no longer exist on the server
                    PruneLocalDirectories();
                }

                // Takes every name in the current remote directory; the mask is applied per name
                // in the loop, not by the server.
                List<string> filenames = session.ListFiles("");
                List<string> local_files = new List<string>();

                // Keeps only bare names so they can be matched against remote names;
                // subdirectories are left to the recursion, so the top level is enough.
                foreach (string relative_path in Directory.GetFiles(EncodedStringTable.ReadString(1741), filemask, SearchOption.TopDirectoryOnly))
                {
                    FileInfo fi = new FileInfo(relative_path);
                    local_files.Add(fi.Name);
                }

                // Read once for message text, since the remote directory does not change while the
                // file loop runs.
                var remote_directory = session.GetCurrentDirectory();

                foreach (string filename in filenames)
                {
                    var element_to_download = new FileEntry();
                    element_to_download.filename = filename;

                    if (!ExclusionList.WildcardMatch(element_to_download.filename, filemask, true)) { continue; } // check whether element matches the file mask

                    if (exclusionList.DoesFileMatchDownloadExclusionList(session.GetCurrentDirectory(), element_to_download.filename)) { continue; } // check whether element is on indvidual exclusion list

                    // A file missing locally is downloaded whatever its timestamp.
                    if (!local_files.Exists(element_to_download.MatchesFilename))
                    {//file doesn't exist locally, no matter what, download it
                        ShowMessageFileOrFolderAction(EncodedStringTable.ReadString(1316), EncodedStringTable.ReadString(21272), remote_directory + element_to_download.filename, false, 0);

                        // May be null when the server time query throws; the download still goes
                        // ahead.
                        DateTime? remote_date = GetAdjustedRemoteTime(element_to_download.filename, modified_after);

                        session.DownloadFile(element_to_download.filename, null, remote_date);
                    }
                    else
                    {//file exists locally, compare remote timestamp to local timestamp
                        DateTime? remote_date;
                        // The out value already has modified_after subtracted, so the same shifted
                        // time is passed to DownloadFile.
                        bool? changed = CompareFileTimes(remote_date: out remote_date,
                            ftp_name: element_to_download.filename, local_file_name: element_to_download.filename,
                            modified_after: modified_after);
                        // Only false, meaning remote newer by at least 3 s, triggers a
                        // re-download. Both null (within 3 s either way) and true (remote at least
                        // 3 s older) fall through to the skip message.
                        if (changed != null)
                        {
                            if ((bool)changed == false)
                            {
                                ShowMessageFileOrFolderAction(EncodedStringTable.ReadString(1316), EncodedStringTable.ReadString(21323), remote_directory + element_to_download.filename, false, 0);
                                session.DownloadFile(element_to_download.filename, null, remote_date);
                                continue;
                            }
                        }
                        ShowMessageFileOrFolderAction(EncodedStringTable.ReadString(13271), EncodedStringTable.ReadString(21362), remote_directory + element_to_download.filename, true, 0);
                    }
                }

                if (is_recursive)
                {
                    foreach (string remote_subdir in session.ListDirectories(""))
                    { //recursively examine each subdirectory to see if there is anything contained in it that must be downloaded                        
                        // Rejects remote names that would not resolve to a direct child of the
                        // current local directory before they reach CreateDirectory and
                        // SetCurrentDirectory.
                        if (!IsLocalChildDirectoryName(remote_subdir)) { continue; } // only names that map to a direct subdirectory of the current local directory

                        if (exclusionList.DoesDirectoryMatchDownloadExclusionList(remote_directory, remote_subdir))
                        {
                            ShowMessageFileOrFolderAction(EncodedStringTable.ReadString(13271), EncodedStringTable.ReadString(15234), remote_directory + remote_subdir + EncodedStringTable.ReadString(12559), true, 0);
                            continue;  // check whether directory is excludedon individual exclusion list
                        }

                        ShowMessageFileOrFolderAction(EncodedStringTable.ReadString(21019), ScriptResources.DownloadDir, remote_directory + remote_subdir + EncodedStringTable.ReadString(12559), true, 0);

                        // The local folder is created on first visit so the child call has a
                        // target for its downloads.
                        if (!Directory.Exists(remote_subdir))
                        {
                            Directory.CreateDirectory(remote_subdir);
                        }
                        // Both sides descend before recursing so that bare names in the child call
                        // resolve in matching directories.
                        Directory.SetCurrentDirectory(remote_subdir);
                        session.ChangeDirectory(remote_subdir);

                        SynchronizeDirectory(is_recursive, filemask, move_mode, modified_after);

                        // The same string moves both sides back up, so the loop's next
                        // subdirectory name resolves from the parent again.
                        Directory.SetCurrentDirectory(EncodedStringTable.ReadString(12549));
                        session.ChangeDirectory(EncodedStringTable.ReadString(12549));
                    }
                }
            }
            catch { throw; }
        }

        /// <summary>
        /// Example: with current directory C:\data, "sub" resolves to C:\data\sub, whose parent
        /// equals current, so it passes. Empty, ".", ".." and names holding invalid filename
        /// characters fail before any path is built. The final comparison ignores case.
        /// </summary>
        private static bool IsLocalChildDirectoryName(string name)
        {
            if (string.IsNullOrEmpty(name) || name == "." || name == "..") { return false; }
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) { return false; }
            string current = Path.GetFullPath(Directory.GetCurrentDirectory());
            string full = Path.GetFullPath(Path.Combine(current, name));
            return string.Equals(Path.GetDirectoryName(full), current, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns a tri-state result from difference = (remote time − modified_after) − local
        /// LastWriteTime. Example with modified_after zero and remote 10:00:10: local 10:00:05
        /// gives +5 s, which returns false (replace). Local 10:00:08 gives +2 s, which returns null
        /// (undecided). Local 10:00:20 gives −10 s, which returns true (keep). The local name
        /// resolves against the working directory.
        /// </summary>
        private bool? CompareFileTimes(string ftp_name, string local_file_name, TimeSpan modified_after, out DateTime? remote_date)
        {
            DateTime remote_file_timestamp = session.GetFileModifiedTime(ftp_name);
            FileInfo fi = new FileInfo(local_file_name);
            DateTime local_file_timestamp = fi.LastWriteTime;
            // The out parameter is assigned before any comparison, so callers receive it with
            // every result.
            remote_date = remote_file_timestamp - modified_after;
            TimeSpan difference = (TimeSpan)(remote_date - local_file_timestamp);

            // Diagnostic output only; it has no effect on the returned value.
            if ((outputDetail == OutputDetailType.Verbose) ||
                (outputDetail == OutputDetailType.Debug))
            {
                string prefix = EncodedStringTable.ReadString(21411);
                string t = string.Format(EncodedStringTable.ReadString(13545), remote_file_timestamp.Year, remote_file_timestamp.Month, remote_file_timestamp.Day, remote_file_timestamp.Hour, remote_file_timestamp.Minute, remote_file_timestamp.Second);
                ShowMessage(prefix + t, MessageStyle.Server_Conversation, null);

                t = string.Format(EncodedStringTable.ReadString(13545), ((DateTime)remote_date).Year, ((DateTime) remote_date).Month, ((DateTime)remote_date).Day, ((DateTime)remote_date).Hour, ((DateTime)remote_date).Minute, ((DateTime)remote_date).Second);
                ShowMessage(EncodedStringTable.ReadString(21502) + t, MessageStyle.Server_Conversation, null);

                t = string.Format(EncodedStringTable.ReadString(13545), local_file_timestamp.Year, local_file_timestamp.Month, local_file_timestamp.Day, local_file_timestamp.Hour, local_file_timestamp.Minute, local_file_timestamp.Second);
                ShowMessage(EncodedStringTable.ReadString(21611) + t, MessageStyle.Server_Conversation, null);

                ShowMessage(EncodedStringTable.ReadString(21700) + difference.TotalSeconds.ToString() + EncodedStringTable.ReadString(18943), MessageStyle.Server_Conversation, null);
            }


            if (difference <  new TimeSpan(0, 0, 0) & difference > new TimeSpan(0, 0, -3))
                { return null; } //remote timestamp less than 3 seconds earlier than local timestamp: within timestamp precision, can't tell
            if ((difference >= new TimeSpan(0, 0, 0)) & (difference < new TimeSpan(0, 0, 3)))
                { return null; } //remote timestamp less than 3 seconds later than local timestamp: within timestamp precision, can't tell

            // Past the two null checks, difference is either at least 3 s or at most −3 s, so the
            // else-if branch handles the at-most −3 s case.
            if (difference >= new TimeSpan(0, 0, 3))
            { //remote timestamp is later -- return false to indicate pre-existing file needs to be replaced
                return false; 
            }
            else if (difference < new TimeSpan(0, 0, 3))
            { //remote file timestamp is manifestly EARLIER than local timestamp -- return true to indicate no update needed
                return true;
            }
            return null;
        }

        /// <summary>
        /// Shifts the server time by modified_after. Any exception from the query becomes null
        /// instead of aborting the caller.
        /// </summary>
        private DateTime? GetAdjustedRemoteTime(string ftp_name, TimeSpan modified_after)
        {
            try
            {
                return (session.GetFileModifiedTime(ftp_name) - modified_after);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Deletes server files matching the mask that have no same-named file in the local working
        /// directory. Here the mask goes to the server listing instead of being filtered locally.
        /// Excluded files are reported and kept.
        /// </summary>
        private void PruneMissingFiles(string filemask)
        {
            try
            {
                List<string> filenames = session.ListFiles(filemask);

                var remote_directory = session.GetCurrentDirectory();

                foreach (string filename in filenames)
                {
                    if (exclusionList.DoesFileMatchDownloadExclusionList(remote_directory, filename))
                    {
                        ShowMessageFileOrFolderAction(EncodedStringTable.ReadString(21763), EncodedStringTable.ReadString(15234), remote_directory + filename, true, 0);
                        continue;
                    }
                    else if (!File.Exists(filename))
                    {
                        ShowMessageFileOrFolderAction(EncodedStringTable.ReadString(1262), EncodedStringTable.ReadString(21790), remote_directory + filename, true, 0);
                        session.DeleteFile(filename);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is reported and swallowed. Files later in the listing are not
                // processed, and the caller continues normally.
                ExceptionHandler(ex, EncodedStringTable.ReadString(20278), false);

                ShowMessage(EncodedStringTable.ReadString(21865), MessageStyle.Error, null);
            }

        }

        /// <summary>
        /// Deletes, with all their contents, remote subdirectories that have no same-named local
        /// directory and are not excluded.
        /// </summary>
        private void ReconcileDirectories()
        {
            try
            {
                List<string> subdirs = session.ListDirectories("");
                var remote_directory = session.GetCurrentDirectory();

                foreach (string subdir in subdirs)
                {
                    // A name already present locally is kept; the exclusion test applies only to
                    // directories that would be deleted.
                    if (Directory.Exists(subdir)) { continue; }

                    if (exclusionList.DoesDirectoryMatchDownloadExclusionList(remote_directory, subdir))
                    {
                        ShowMessageFileOrFolderAction(EncodedStringTable.ReadString(21763), EncodedStringTable.ReadString(15234), remote_directory + subdir + EncodedStringTable.ReadString(12559), true, 0);
                        continue;
                    }

                    ShowMessageFileOrFolderAction(EncodedStringTable.ReadString(1262), EncodedStringTable.ReadString(21790), remote_directory + subdir + EncodedStringTable.ReadString(12559), true, 0);
                    // Any failure inside DeleteRemoteDirectory is rethrown and reported by the
                    // catch below, which ends the loop.
                    DeleteRemoteDirectory(subdir);                
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex, EncodedStringTable.ReadString(20278), false);

                ShowMessage(EncodedStringTable.ReadString(21865), MessageStyle.Error, null);
            }
        }

        /// <summary>
        /// Empties subdirname on the server, then removes it. Files are deleted one by one unless
        /// excluded. Nested directories go to DeleteDirectoryTree first and are then removed. The
        /// session ends back in the starting directory.
        /// </summary>
        private void DeleteRemoteDirectory(string subdirname)
        {
            try
            {
                // Entering first lets the file and directory operations below use bare names.
                session.ChangeDirectory(subdirname);
                string remote_directory = session.GetCurrentDirectory();

                foreach (string filename in session.ListFiles(""))
                {
                    if (exclusionList.DoesFileMatchDownloadExclusionList(remote_directory, filename))
                    {
                        ShowMessageFileOrFolderAction(EncodedStringTable.ReadString(21763), EncodedStringTable.ReadString(15234), remote_directory + filename, true, 0);
                        continue;
                    }

                    ShowMessageFileOrFolderAction(EncodedStringTable.ReadString(1262), EncodedStringTable.ReadString(21790), remote_directory + filename, true, 0);
                    session.DeleteFile(filename);
                }

                // Each nested directory is passed to DeleteDirectoryTree before RemoveDirectory,
                // since the directory is expected to be empty by then.
                foreach (string dirname in session.ListDirectories(""))
                {
                    DeleteDirectoryTree(dirname);
                    ShowMessageFileOrFolderAction(EncodedStringTable.ReadString(1262), EncodedStringTable.ReadString(21790), remote_directory + dirname, true, 0);
                    session.RemoveDirectory(dirname);
                }

                // The session must step back out before it can remove subdirname by its bare name.
                session.ChangeDirectory(EncodedStringTable.ReadString(12549));
                session.RemoveDirectory(subdirname);
            }
            catch { throw; }
        }

        /// <summary>
        /// Deletes top-level local files matching the mask that have no same-named file on the
        /// server. Files matching the upload exclusion list are reported and kept. Errors are
        /// reported and swallowed, which stops the remaining files.
        /// </summary>
        private void PruneLocalFiles(string filemask)
        {
            try
            {
                foreach (string local_file_name in Directory.GetFiles(EncodedStringTable.ReadString(1741), filemask))
                { //delete local files matching the file mask that don't exist on the server
                    String relative_path = new FileInfo(local_file_name).Name;
                    // The server is checked by bare name in its current directory, which must
                    // correspond to the local working directory.
                    if (session.FileExists(relative_path)) { continue; } //skip local files that still exist on the server
                    String relative_name = new FileInfo(local_file_name).Name;
                    // Builds the local directory path used both as the exclusion-list key and in
                    // message text.
                    String local_upload_directory = Directory.GetCurrentDirectory() + EncodedStringTable.ReadString(3579);

                    if (exclusionList.DoesFileMatchUploadExclusionList(local_upload_directory, relative_name))
                    {//files matching exclusion list echo OK
                        ShowMessageFileOrFolderAction(EncodedStringTable.ReadString(21763), EncodedStringTable.ReadString(15465), local_upload_directory + relative_name, true, 0);
                    }
                    else
                    {//file doesn't match exclusion list -- delete
                        ShowMessageFileOrFolderAction(EncodedStringTable.ReadString(1262), EncodedStringTable.ReadString(21936), local_upload_directory + relative_name, true, 0);
                        // Uses the full path from GetFiles, not the bare name, so the file deleted
                        // is exactly the one that was listed.
                        File.Delete(local_file_name);


                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex, EncodedStringTable.ReadString(20278), false);

                ShowMessage(EncodedStringTable.ReadString(21865), MessageStyle.Error, null);
            }
        }

        /// <summary>
        /// Removes local subdirectories that have no same-named directory on the server and do not
        /// match the download exclusion list. The deletion is recursive, so all their contents go
        /// too.
        /// </summary>
        private void PruneLocalDirectories()
        {
            try
            {
                String[] local_subdirs = Directory.GetDirectories(EncodedStringTable.ReadString(1741));
                String LOCDIR = Directory.GetCurrentDirectory() + EncodedStringTable.ReadString(3579);
                foreach (string local_subdir in local_subdirs)
                {
                    String relative_name = new DirectoryInfo(local_subdir).Name;
                    // A directory still present remotely is kept without checking exclusions.
                    if (session.DirectoryExists(relative_name)) { continue; } //check whether remote directory matches the local directory. if it's there, ignore the local directory
                    if (exclusionList.DoesDirectoryMatchDownloadExclusionList(LOCDIR, relative_name))
                    {//directories matching exclusion list echo OK
                        ShowMessageFileOrFolderAction(EncodedStringTable.ReadString(21763), EncodedStringTable.ReadString(15234), LOCDIR + relative_name + EncodedStringTable.ReadString(3579), true, 0);
                    }
                    else
                    {//directory doesn't match exclusion list -- delete
                        ShowMessageFileOrFolderAction(EncodedStringTable.ReadString(1262), EncodedStringTable.ReadString(21936), LOCDIR + relative_name + EncodedStringTable.ReadString(3579), true, 0);
                        // The recursive flag also removes non-empty directories, including any
                        // files inside them.
                        Directory.Delete(local_subdir, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // As in the other pruning methods, the error is reported and swallowed;
                // SynchronizeDirectory continues to the downloads.
                ExceptionHandler(ex, EncodedStringTable.ReadString(20278), false);

                ShowMessage(EncodedStringTable.ReadString(21865), MessageStyle.Error, null);
            }
        }




    }
}
