/*
 * Script commands that adjust transfer settings on the open session and run a one-way folder
 * synchronization between a local directory and the session's remote directory. SetPassive and
 * SetSpeed check their input and pass it to the session, while SetClockDiff stores an offset in
 * clockDiffSeconds and clockDiffSet for a later Sync to use. Sync checks the connection and both
 * directories, gets the clock offset, and moves both the process working directory and the
 * session's current directory into the pair being synced. It then hands off to UploadDirectory or
 * SynchronizeDirectory, which work relative to those current directories, and afterwards tries to
 * return both sides to where they started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using App;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {

        /// <summary>
        /// Switches FTP passive mode on or off. The header is shown before the session type is
        /// checked, so it also appears when the command is rejected.
        /// </summary>
        protected string SetPassive(bool is_passive_enabled)
        {
            if (is_passive_enabled)
            {
                ShowMessage(EncodedStringTable.ReadString(18130), MessageStyle.Command_Header);
            }
            else
            {
                ShowMessage(EncodedStringTable.ReadString(18169), MessageStyle.Command_Header);
            }

            // GetType() is compared for exact equality, so only sessions whose runtime type is
            // exactly FtpFileStore2 or FtpFileStore pass; a subclass of either would be rejected
            // with error code 18007.
            if (this.session.GetType() != typeof(FtpFileStore2) && this.session.GetType() != typeof(FtpFileStore))
            {
                throw new PelleTecCommandException { error_message = EncodedStringTable.ReadString(18210), error_code = 18007 };
            }

            if (is_passive_enabled)
            {
                ShowMessage(EncodedStringTable.ReadString(18327), MessageStyle.Normal, null);
            }
            else
            {
                ShowMessage(EncodedStringTable.ReadString(18372), MessageStyle.Normal, null);
            }
            // The two exact-type checks cannot both match, so SetPassiveMode is called once, on
            // whichever concrete FTP store the session is.
            if (this.session.GetType() == typeof(FtpFileStore2))
            {
                (this.session as FtpFileStore2).SetPassiveMode(is_passive_enabled);
            }
            if (this.session.GetType() == typeof(FtpFileStore))
            {
                (this.session as FtpFileStore).SetPassiveMode(is_passive_enabled);
            }

            // Every setting command here ends by returning the string from table entry 10640.
            return EncodedStringTable.ReadString(10640);
        }

        /// <summary>
        /// Sets the session's transfer speed limit from a text argument given in KiB per second.
        /// </summary>
        protected string SetSpeed(string param)
        {
            ShowMessage(EncodedStringTable.ReadString(18419) + param + EncodedStringTable.ReadString(18438), Script.MessageStyle.Command_Header);

            int KiB_per_second;

            // TryParse accepts zero and negative numbers. Any parsed value goes to SetSpeedLimit
            // in bytes per second (KiB/s x 1024).
            if (int.TryParse(param, out KiB_per_second) == false)
            {
                throw new Script.PelleTecCommandException { error_message = EncodedStringTable.ReadString(18441), error_code = 18002 };
            }

            ShowMessage(EncodedStringTable.ReadString(18579) + KiB_per_second.ToString() + EncodedStringTable.ReadString(18654), Script.MessageStyle.Normal);
            // For example, an argument of "50" passes 51200 to SetSpeedLimit.
            this.session.SetSpeedLimit(KiB_per_second * 1024);

            return EncodedStringTable.ReadString(10640);
        }

        /// <summary>
        /// Stores a fixed local-to-remote clock offset, in seconds, for later Sync calls, which
        /// then skip measuring it.
        /// </summary>
        protected string SetClockDiff(string seconds)
        {
            ShowMessage(EncodedStringTable.ReadString(18667) + seconds + EncodedStringTable.ReadString(6324), Script.MessageStyle.Command_Header);

            int secs;

            // Text that is not a whole number fails with error code 18324 and leaves any earlier
            // offset and flag as they were.
            if (int.TryParse(seconds, out secs) == false)
            {
                throw new Script.PelleTecCommandException { error_message = EncodedStringTable.ReadString(18696), error_code = 18324 };
            }

            ShowMessage(EncodedStringTable.ReadString(18803) + secs.ToString() + EncodedStringTable.ReadString(18943), Script.MessageStyle.Normal);

            // Sync builds new TimeSpan(0, 0, clockDiffSeconds) from this value, so "-120" becomes
            // an offset of minus two minutes that is added to local write times.
            this.clockDiffSeconds = secs;
            // Once set, the flag is never cleared in this code, so every later Sync uses the
            // stored value instead of calling MeasureClockDifference.
            this.clockDiffSet = true;

            return EncodedStringTable.ReadString(10640);
        }

        /// <summary>
        /// Shows a header that depends on the requested mode, then raises a
        /// PelleTecCommandException with code 18089 for either mode, so the caller gets the
        /// exception and never a return string.
        /// </summary>
        protected string SetUploadMode(UploadMode mode)
        {
            if (mode == UploadMode.DIRECT)
            {
                ShowMessage(EncodedStringTable.ReadString(18960), Script.MessageStyle.Command_Header);
            }
            else
            {
                ShowMessage(EncodedStringTable.ReadString(19003), Script.MessageStyle.Command_Header);
            }
            throw new PelleTecCommandException { error_message = EncodedStringTable.ReadString(19042), error_code = 18089 };
        }

        /// <summary>
        /// Decides whether a path pattern is rooted. Patterns that contain table string 12559 count
        /// as rooted only when they start with '/'. All other patterns are tested against the
        /// regular expression from table entry 19234.
        /// </summary>
        private bool IsRootedPath(string pattern)
        {
            if ((pattern.Contains(EncodedStringTable.ReadString(12559)) == true))
            {
                if (pattern.Length > 0)
                {
                    return (pattern[0] == '/');
                }
                return false;
            }
            return Regex.IsMatch(pattern, EncodedStringTable.ReadString(19234));
        }

        /// <summary>
        /// Runs one sync command. Both current directories are changed for the transfer and then
        /// restored. Any exception is passed to ExceptionHandler, so the caller gets a string in
        /// both the success and the failure case.
        /// </summary>
        protected string Sync(string local_dir, string remote_dir, Script.SyncMethod method, bool subdirs, string wildcard)
        {
            // Stays empty until the remote directory has been read. The catch block uses that to
            // restore the remote side only when it was actually captured.
            string original_remote_dir = "";
            string temp_out_dir = "";

            try
            {
                // The working directory at entry, plus a suffix. Both the success path and the
                // catch block change back to this path.
                temp_out_dir = System.IO.Directory.GetCurrentDirectory() + EncodedStringTable.ReadString(3579);

                string result = "";
                // The four guarded blocks cover every combination of subdirs and whether wildcard
                // is empty. Exactly one of them sets the header text, and each form includes
                // local_dir and remote_dir.
                if (subdirs == true)
                {
                    if (wildcard.Length > 0)
                    {
                        result = EncodedStringTable.ReadString(19247) + local_dir + EncodedStringTable.ReadString(10177) + remote_dir + EncodedStringTable.ReadString(19260) + wildcard + EncodedStringTable.ReadString(6324);
                    }
                }
                if (subdirs == false)
                {
                    if (wildcard.Length > 0)
                    {
                        result = EncodedStringTable.ReadString(19247) + local_dir + EncodedStringTable.ReadString(10177) + remote_dir + EncodedStringTable.ReadString(19323) + wildcard + EncodedStringTable.ReadString(6324);
                    }
                }
                if (subdirs == true)
                {
                    if (wildcard.Length == 0)
                    {
                        result = EncodedStringTable.ReadString(19247) + local_dir + EncodedStringTable.ReadString(10177) + remote_dir + EncodedStringTable.ReadString(19370);
                    }
                }
                if (subdirs == false)
                {
                    if (wildcard.Length == 0)
                    {
                        result = EncodedStringTable.ReadString(19247) + local_dir + EncodedStringTable.ReadString(10177) + remote_dir + EncodedStringTable.ReadString(19431);
                    }
                }

                string sync_method = "";
                switch (method)
                {
                    case SyncMethod.DOWNLOAD:
                        sync_method = EncodedStringTable.ReadString(19476);
                        break;
                    case SyncMethod.DOWNLOAD_DELETE:
                        sync_method = EncodedStringTable.ReadString(19493);
                        break;
                    case SyncMethod.UPLOAD:
                        sync_method = EncodedStringTable.ReadString(19524);
                        break;
                    case SyncMethod.UPLOAD_DELETE:
                        sync_method = EncodedStringTable.ReadString(19537);
                        break;
                }

                // The header text holds the placeholder from entry 19564, which is replaced by the
                // method's text. A method outside the four cases leaves sync_method empty, and
                // later no transfer branch runs.
                result = result.Replace(EncodedStringTable.ReadString(19564), sync_method);

                ShowMessage(result, Script.MessageStyle.Command_Header);

                if (this.session.IsConnectionAlive() == false)
                {
                    throw new PelleTecCommandException { error_message = EncodedStringTable.ReadString(12019), error_code = (int)PelleTec.Error.Logic_Script_NotConnected };
                }

                // Recorded before any directory change so that it can be restored afterwards,
                // including from the catch block.
                original_remote_dir = this.session.GetCurrentDirectory();

                string temp_wildcard;

                // An empty wildcard is replaced with the default pattern from entry 15080. Only
                // the header text depends on whether the caller gave one.
                if (wildcard.Length == 0)
                {
                    temp_wildcard = EncodedStringTable.ReadString(15080);
                }
                else
                {
                    temp_wildcard = wildcard;
                }

                if (this.session.IsConnectionAlive() == false)
                {
                    throw new PelleTecCommandException { error_message = EncodedStringTable.ReadString(12019), error_code = (int)PelleTec.Error.Logic_Script_NotConnected };
                }

                ShowMessage(EncodedStringTable.ReadString(19603), Script.MessageStyle.Normal);

                TimeSpan clock_diff;

                // The offset is measured with a test upload unless SetClockDiff has supplied one.
                if (this.clockDiffSet == false)
                {
                    clock_diff = MeasureClockDifference();
                }
                else
                {
                    clock_diff = new TimeSpan(0, 0, this.clockDiffSeconds);
                }

                // Only whole seconds are shown; for example, an offset of 30.7 seconds prints as
                // 30, while the full TimeSpan is passed on.
                ShowMessage(EncodedStringTable.ReadString(19751) + Math.Truncate(clock_diff.TotalSeconds).ToString() + EncodedStringTable.ReadString(19802), Script.MessageStyle.Normal);

                // Both directories are checked before anything moves, so a missing local directory
                // (code 18002) or remote directory (code 18003) fails while both sides are still
                // at their starting points.
                if (System.IO.Directory.Exists(local_dir) == false)
                {
                    throw new PelleTecCommandException { error_message = EncodedStringTable.ReadString(19821) + local_dir + EncodedStringTable.ReadString(19854), error_code = 18002 };
                }

                if (this.session.DirectoryExists(remote_dir) == false)
                {
                    throw new PelleTecCommandException { error_message = EncodedStringTable.ReadString(19885) + remote_dir + EncodedStringTable.ReadString(19854), error_code = 18003 };
                }

                // The local and remote current directories must point at the matching pair,
                // because UploadDirectory and SynchronizeDirectory work with relative names on
                // both sides.
                System.IO.Directory.SetCurrentDirectory(local_dir);

                this.session.ChangeDirectory(remote_dir);

                string sync_method_description = "";

                switch (method)
                {
                    case SyncMethod.UPLOAD:
                        sync_method_description = EncodedStringTable.ReadString(19920) + remote_dir + EncodedStringTable.ReadString(19983) + local_dir + EncodedStringTable.ReadString(19996);
                        if (subdirs == false)
                        {
                            sync_method_description = sync_method_description + EncodedStringTable.ReadString(20001);
                        }
                        ShowMessage(sync_method_description, Script.MessageStyle.Normal);
                        // A plain upload passes false, so the delete steps in UploadDirectory are
                        // skipped.
                        UploadDirectory(subdirs, temp_wildcard, false, clock_diff);
                        break;

                    case SyncMethod.UPLOAD_DELETE:
                        sync_method_description = EncodedStringTable.ReadString(19920) + remote_dir + EncodedStringTable.ReadString(19983) + local_dir + EncodedStringTable.ReadString(19996);
                        if (subdirs == false)
                        {
                            sync_method_description = sync_method_description + EncodedStringTable.ReadString(20001);
                        }
                        // UPLOAD_DELETE adds a suffix to the description and passes true, which
                        // makes UploadDirectory call PruneMissingFiles, and also
                        // ReconcileDirectories when subdirs is set.
                        sync_method_description = sync_method_description + EncodedStringTable.ReadString(20052);
                        ShowMessage(sync_method_description, Script.MessageStyle.Normal);
                        UploadDirectory(subdirs, temp_wildcard, true, clock_diff);
                        break;

                    case SyncMethod.DOWNLOAD:
                        sync_method_description = EncodedStringTable.ReadString(20111) + local_dir + EncodedStringTable.ReadString(19983) + remote_dir + EncodedStringTable.ReadString(19996);
                        if (subdirs == false)
                        {
                            // For DOWNLOAD without subdirectories the description takes entry
                            // 20172, while the other three methods take entry 20001 in the same
                            // case.
                            sync_method_description = sync_method_description + EncodedStringTable.ReadString(20172);
                        }
                        ShowMessage(sync_method_description, Script.MessageStyle.Normal);
                        // Downloads go through SynchronizeDirectory with the same wildcard and
                        // offset. Its last argument is false here and true for DOWNLOAD_DELETE.
                        SynchronizeDirectory(subdirs, temp_wildcard, false, clock_diff);
                        break;

                    case SyncMethod.DOWNLOAD_DELETE:
                        sync_method_description = EncodedStringTable.ReadString(20111) + local_dir + EncodedStringTable.ReadString(19983) + remote_dir + EncodedStringTable.ReadString(19996);
                        if (subdirs == false)
                        {
                            sync_method_description = sync_method_description + EncodedStringTable.ReadString(20001);
                        }
                        sync_method_description = sync_method_description + EncodedStringTable.ReadString(20221);
                        ShowMessage(sync_method_description, Script.MessageStyle.Normal);
                        SynchronizeDirectory(subdirs, temp_wildcard, true, clock_diff);
                        break;
                }

                // Restoring the remote side first and then the local side returns both to their
                // starting points, or in the local case to the suffixed form of it.
                this.session.ChangeDirectory(original_remote_dir);
                System.IO.Directory.SetCurrentDirectory(temp_out_dir);
            }
            catch (Exception exc)
            {
                try
                {
                    // Restores the local side first. The remote side is restored only when its
                    // original directory was captured. Errors from these restore steps are
                    // swallowed so that the first exception is the one reported.
                    System.IO.Directory.SetCurrentDirectory(temp_out_dir);
                    if (original_remote_dir.Length > 0)
                    {
                        this.session.ChangeDirectory(original_remote_dir);
                    }
                }
                catch { }

                // The exception is turned into the command's result string with context from entry
                // 20278. The false argument is passed through as ExceptionHandler expects.
                return ExceptionHandler(exc, EncodedStringTable.ReadString(20278), false);

            }

            return EncodedStringTable.ReadString(10640);

        }

        /// <summary>
        /// Estimates the offset between the server clock and the local clock by uploading a
        /// temporary file and reading back its remote modification time.
        /// </summary>
        private TimeSpan MeasureClockDifference()
        {
            // Prepare path for a temp file
            string full_path_name = Path.GetTempFileName();
            // The upload needs a bare file name in the current directory, so the temp path is
            // split into its folder and its name.
            string folder_name = Path.GetDirectoryName(full_path_name);
            string file_name = Path.GetFileName(full_path_name);

            ShowMessage(EncodedStringTable.ReadString(20287) + full_path_name, Script.MessageStyle.Debug);
            ShowMessage(EncodedStringTable.ReadString(20328) + folder_name, Script.MessageStyle.Debug);
            ShowMessage(EncodedStringTable.ReadString(20353) + file_name, Script.MessageStyle.Debug);

            // Create a local file
            StreamWriter sw = File.CreateText(full_path_name);
            // A line of content is written to the temp file before it is uploaded.
            sw.WriteLine(EncodedStringTable.ReadString(20382));
            sw.Close();

            // Temporarily switch the local directory for the upload of one file
            string current_directory = System.IO.Directory.GetCurrentDirectory();
            // The working directory is changed only for the length of the upload. If UploadFile
            // throws, the local temp file is deleted and the exception is rethrown; in that case
            // Sync's catch block puts the working directory back.
            System.IO.Directory.SetCurrentDirectory(folder_name);
            try { this.session.UploadFile(file_name, null, null); }
            catch { File.Delete(full_path_name); throw; }
            System.IO.Directory.SetCurrentDirectory(current_directory);

            // Read after the upload, because the server sets this time when it stores the file.
            DateTime timestamp_remote = this.session.GetFileModifiedTime(file_name);

            ShowMessage(EncodedStringTable.ReadString(20441) + timestamp_remote.ToLongTimeString(), Script.MessageStyle.Server_Conversation);
            ShowMessage(EncodedStringTable.ReadString(20526) + DateTime.Now.ToLongTimeString(), Script.MessageStyle.Server_Conversation);

            // cleanup
            try
            {
                // A failed cleanup on either side is only logged at Debug level and does not stop
                // the offset from being returned.
                File.Delete(full_path_name); // cleaning up local
                this.session.DeleteFile(file_name); // in remote
            }
            catch (Exception exc)
            {
                ShowMessage(EncodedStringTable.ReadString(20597) + exc.Message, Script.MessageStyle.Debug);
            }

            // The result is the remote time minus the local time. For example, a remote stamp of
            // 12:00:30 read when the local time is 12:00:00 gives +30 seconds.
            return timestamp_remote - DateTime.Now;
        }

        /// <summary>
        /// Uploads local files that are new or newer into the current remote directory, and, when
        /// recursive is set, repeats this for each non-excluded subfolder. It relies on the local
        /// working directory and the remote current directory pointing at matching folders on
        /// entry, and it leaves them that way on a normal return.
        /// </summary>
        private void UploadDirectory(bool recursive, string wildcard, bool delete_after_finish, TimeSpan time_zone_difference)
        {
            try
            {
                // With the delete flag set, PruneMissingFiles and, when recursive is also set,
                // ReconcileDirectories run before any upload in this folder.
                if (delete_after_finish == true)
                {
                    PruneMissingFiles(wildcard);
                }

                if (delete_after_finish == true & recursive == true)
                {
                    ReconcileDirectories();
                }

                // The names in the current remote directory are listed once per folder, and the
                // existence checks below match against this list.
                List<string> remote_files = this.session.ListFiles("");
                List<string> local_file_names = new List<string>();

                // Only the top level of the folder is listed, since subfolders are handled by the
                // recursion below. Full paths are reduced to bare names, because later calls use
                // names relative to the working directory.
                foreach (string f in System.IO.Directory.GetFiles(EncodedStringTable.ReadString(1741), wildcard, SearchOption.TopDirectoryOnly))
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(f);
                    local_file_names.Add(fi.Name);
                }

                // The current folder path plus a suffix. It is used for exclusion checks and for
                // the paths shown in messages.
                string local_folder_name = System.IO.Directory.GetCurrentDirectory() + EncodedStringTable.ReadString(3579);

                foreach (string file_name in local_file_names)
                {
                    CaseInsensitiveNameFilter fl = new CaseInsensitiveNameFilter();
                    fl.filename = file_name;

                    // Files matched by the upload exclusion list are skipped before the wildcard
                    // is checked again.
                    if (this.exclusionList.DoesFileMatchUploadExclusionList(local_folder_name, fl.filename) == true)
                    {
                        ShowMessageFileOrFolderAction(EncodedStringTable.ReadString(13271), EncodedStringTable.ReadString(15465), local_folder_name + fl.filename, true, 1);
                        continue;
                    }

                    // The name is matched against the wildcard again with the third argument set
                    // to true. Files that pass GetFiles but fail this match are skipped.
                    if (ExclusionList.WildcardMatch(fl.filename, wildcard, true) == false)
                    {
                        ShowMessageFileOrFolderAction(EncodedStringTable.ReadString(13271), EncodedStringTable.ReadString(20648), local_folder_name + fl.filename, true, 1);
                        continue;
                    }

                    // The local write time is moved onto the server clock by adding the offset, so
                    // it can be compared with remote times and set as the uploaded file's time.
                    DateTime local_last_time = System.IO.File.GetLastWriteTime(fl.filename) + time_zone_difference;

                    // Names are matched through CaseInsensitiveNameFilter, so a remote name that
                    // differs only in case counts as existing.
                    if (remote_files.Exists(fl.MatchesFilename) == false)
                    {
                        ShowMessageFileOrFolderAction(EncodedStringTable.ReadString(1286), EncodedStringTable.ReadString(20691), local_folder_name + fl.filename, false, 1);
                        this.session.UploadFile(fl.filename, null, local_last_time);
                        continue;
                    }
                    else
                    {
                        string remote_file = remote_files.FirstOrDefault(fl.MatchesFilename);

                        DateTime? remote_last_time;

                        // CompareFileTimes also reports the remote time through the out parameter.
                        // Only a definite true leads to an upload; a null or false result skips
                        // the file.
                        bool? file_is_newer = CompareFileTimes(remote_file, fl.filename, time_zone_difference, out remote_last_time);

                        if (file_is_newer != null && file_is_newer.Value == true)
                        {
                            ShowMessageFileOrFolderAction(EncodedStringTable.ReadString(1286), EncodedStringTable.ReadString(20744), local_folder_name + fl.filename, false, 1);

                            this.session.UploadFile(fl.filename, null, local_last_time);
                        }
                        else
                        {
                            ShowMessageFileOrFolderAction(EncodedStringTable.ReadString(13271), EncodedStringTable.ReadString(20785), local_folder_name + fl.filename, true, 1);
                            continue;
                        }

                    }
                }

                ShowMessage(EncodedStringTable.ReadString(20836), Script.MessageStyle.Normal);

                if (recursive == true)
                {
                    ShowMessage(EncodedStringTable.ReadString(20897), Script.MessageStyle.Normal);
                    // Subfolders are listed from the same base path as the files. Each subfolder
                    // has its own exclusion check, and excluded subfolders are neither created
                    // remotely nor entered.
                    List<string> local_subfolders = System.IO.Directory.GetDirectories(EncodedStringTable.ReadString(1741)).ToList();
                    foreach (string folder_path in local_subfolders)
                    {
                        ShowMessage(EncodedStringTable.ReadString(20958), Script.MessageStyle.Normal);
                        string folder_name = new System.IO.DirectoryInfo(folder_path).Name;

                        if (this.exclusionList.DoesDirectoryMatchUploadExclusionList(local_folder_name, folder_name) == true)
                        {
                            ShowMessageFileOrFolderAction(EncodedStringTable.ReadString(13271), EncodedStringTable.ReadString(15465), local_folder_name + folder_name + EncodedStringTable.ReadString(3579), true, 0);
                            continue;
                        }
                        else
                        {
                            ShowMessageFileOrFolderAction(EncodedStringTable.ReadString(21019), "", local_folder_name + folder_name + EncodedStringTable.ReadString(3579), true, 0);

                            // A missing remote subfolder is created before it is entered, so the
                            // local and remote sides stay matched.
                            if(this.session.DirectoryExists(folder_name)==false)
                            {
                                this.session.CreateDirectory(folder_name);
                            }
                            System.IO.Directory.SetCurrentDirectory(folder_name);
                            this.session.ChangeDirectory(folder_name);
                            ShowMessage(EncodedStringTable.ReadString(21046), Script.MessageStyle.Normal);
                            // The recursive call uses the same flags and offset. It works inside
                            // the subfolder on both sides, because the local and remote current
                            // directories were changed just before it.
                            UploadDirectory(recursive, wildcard, delete_after_finish, time_zone_difference);
                            ShowMessage(EncodedStringTable.ReadString(21107), Script.MessageStyle.Normal);
                            // Both sides are changed using the same table string 12549, so they
                            // stay paired before the next sibling folder is handled.
                            System.IO.Directory.SetCurrentDirectory(EncodedStringTable.ReadString(12549));
                            this.session.ChangeDirectory(EncodedStringTable.ReadString(12549));
                            ShowMessage(EncodedStringTable.ReadString(21168), Script.MessageStyle.Normal);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Exceptions are rethrown unchanged to the caller. Sync's catch block then
                // restores the directories, so the closing message below is shown only when the
                // folder finishes without an error.
                throw;
            }

            ShowMessage(EncodedStringTable.ReadString(21229), Script.MessageStyle.Normal);
        }
    }
}
