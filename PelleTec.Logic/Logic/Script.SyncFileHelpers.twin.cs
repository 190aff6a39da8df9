// Not built: the other version of these members is the one built.
using MailBee.NET.Mail;
using Rebex.IO;
using Rebex.Net;
using PelleTec.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        /// <summary>
        /// Decides which side of a file pair is newer. The remote timestamp is the parsed
        /// localDateTime shifted back by ServerTimeOffset, handed out as ftpDateTime; the
        /// difference is that minus the local file's last write time, so positive means the remote
        /// copy is later. Example: parsed 12:00:30 with a one-hour offset gives 11:00:30; with the
        /// file written at 11:00:00 the difference is +30 seconds. The result is null inside the
        /// windows set by the settings, true for a large enough positive difference and false for a
        /// negative one past the lower window.
        /// </summary>
        private Nullable<bool> CompareTimestamps(string localDateTime, string localFilePath, TimeSpan ServerTimeOffset, out DateTime? ftpDateTime)
        {
            DateTime localDateTimeV = conversation.GetDateTimeFromString(localDateTime);
            FileInfo localFileInfo = new FileInfo(localFilePath);
            DateTime fileLastModif = localFileInfo.LastWriteTime;
            // ftpDateTime is set before any branch, so the caller receives it whatever the result,
            // null included.
            ftpDateTime = new DateTime?(localDateTimeV - ServerTimeOffset);
            var dateTimeDifference = ftpDateTime.Value - fileLastModif;
            // The four timestamp and offset messages appear only at Full or Normal detail; other
            // levels go straight to the comparison.
            if (outputDetail == OutputDetailType.Full || outputDetail == OutputDetailType.Normal)
            {
                var dateTimeLocalFormat = String.Format(Settings.Default._InfoMsgDateTimeValue, localDateTimeV.Year, localDateTimeV.Month, localDateTimeV.Day,
                    localDateTimeV.Hour, localDateTimeV.Minute, localDateTimeV.Second);
                ShowMessage(Settings.Default._NewestScriptCompareLocalTask + dateTimeLocalFormat, MessageStyle.Normal, null);

                var dateTimeFtpFormat = String.Format(Settings.Default._InfoMsgDateTimeValue, ftpDateTime.Value.Year, ftpDateTime.Value.Month, ftpDateTime.Value.Day,
                    ftpDateTime.Value.Hour, ftpDateTime.Value.Minute, ftpDateTime.Value.Second);
                ShowMessage(Settings.Default._NewestScriptCompareFtpTask + dateTimeFtpFormat, MessageStyle.Normal, null);

                var dateTimeFileFormat = String.Format(Settings.Default._InfoMsgDateTimeValue, fileLastModif.Year, fileLastModif.Month, fileLastModif.Day,
                    fileLastModif.Hour, fileLastModif.Minute, fileLastModif.Second);
                ShowMessage(Settings.Default._NewestScriptCompareFileTask + dateTimeFileFormat, MessageStyle.Normal, null);

                // The offset is printed as TotalSeconds, so it can be negative or fractional.
                ShowMessage(Settings.Default._NewestScriptCompFileDateTimeOffset + Convert.ToString(dateTimeDifference.TotalSeconds) + 
                    Settings.Default._NewestScriptCompFileDateTimeOffsetSec, MessageStyle.Normal, null);
            }

            // Branch order settles overlaps: the two windows touching the NegZero bound yield null
            // first, then any difference reaching the MinMin bound yields true, and anything left
            // below NegZero yields false. Each bound is converted from its setting on every
            // comparison; a setting that is not a whole number makes Convert.ToInt32 throw, and
            // nothing in this method catches it.
            if (dateTimeDifference < new TimeSpan(0, 0, Convert.ToInt32(Settings.Default._FileDateTimeCmpOffsetNegZero)) &&
                dateTimeDifference > new TimeSpan(0, 0, Convert.ToInt32(Settings.Default._FileDatTimeCmpOffsetNegMin)))
                return null;
            else if (dateTimeDifference >= new TimeSpan(0, 0, Convert.ToInt32(Settings.Default._FileDateTimeCmpOffsetNegZero)) &&
                dateTimeDifference < new TimeSpan(0, 0, Convert.ToInt32(Settings.Default._FileDateTimeCmpOffsetMaxMin)))
                return null;
            else if (dateTimeDifference >= new TimeSpan(0, 0, Convert.ToInt32(Settings.Default._FileDateTimeCmpOffsetMinMin)))
                return true;
            else if (dateTimeDifference < new TimeSpan(0, 0, Convert.ToInt32(Settings.Default._FileDateTimeCmpOffsetNegZero)))
                return false;
            else
                return null;
        }

        /// <summary>
        /// Walks the paths conversation.GetListLocalFilePath returns for filesMask. A path on the
        /// download exclusion list is only reported; a path with no file on the local disk is
        /// reported and passed to conversation.UploadFileFtp; a path whose file exists and is not
        /// excluded gets no action and no message.
        /// </summary>
        private void DownloadFiles(string filesMask)
        {
            try
            {
                // For each file that matches the file mask.
                var localFilePathList = conversation.GetListLocalFilePath(filesMask);
                // currDir only prefixes names in the messages; the existence check and the upload
                // use each path as listed, so File.Exists resolves a relative one against the
                // process current directory.
                string currDir = conversation.CurrentDirectoryLocal();
                foreach (string localFile in localFilePathList)
                {
                    // Check whether the file has been excluded by the user.
                    if (exclusionFilter.DoesFileMatchDownloadExclusionList(currDir, localFile))
                    {
                        ShowMessageFileOrFolderAction(
                            Settings.Default._InfoMsgExcludedUploadTask,
                            Settings.Default._InfoMsgFile,
                            currDir + localFile,
                            true,
                            0);
                    }
                    else if (!File.Exists(localFile))
                    {
                        // Local file doesn't exist yet.
                        ShowMessageFileOrFolderAction(
                            Settings.Default._ErrMsgSkipTask,
                            Settings.Default._ErrMsgLocalFileNotExisting,
                            currDir + localFile,
                            true,
                            0);

                        conversation.UploadFileFtp(localFile);
                    }
                }

            }
            catch (Exception ex)
            {
                // An exception from any entry ends the loop, so later entries are not processed;
                // it goes to ExceptionHandler with the true flag, an error message follows, and it
                // is not rethrown, so the caller cannot tell the work stopped.
                ExceptionHandler(ex, Settings.Default._pageUploadFileFtp, true);
                ShowMessage(Settings.Default._ErrMsgUploadFileFtp, MessageStyle.Error, null);
            }
        }

        /// <summary>
        /// Handles each folder name listed by conversation.GetListLocalFoldersName(""). Names for
        /// which a local directory already exists are skipped without a message; the others are
        /// either reported as excluded or reported and handed to DownloadDirectory.
        /// </summary>
        private void DownloadDirectories()
        {
            try
            {
                List<string> localFolderList = conversation.GetListLocalFoldersName("");
                string currDir = conversation.CurrentDirectoryLocal();
                foreach (string localFolder in localFolderList)
                {
                    if (!Directory.Exists(localFolder))
                    {
                        // Check whether the folder has been excluded by the user.
                        if (!exclusionFilter.DoesDirectoryMatchDownloadExclusionList(currDir, localFolder))
                        {
                            ShowMessageFileOrFolderAction(
                                Settings.Default._ErrMsgSkipTask,
                                Settings.Default._ErrMsgLocalFileNotExisting,
                                currDir + localFolder + Path.DirectorySeparatorChar,
                                true,
                                0);

                            // DownloadDirectory rethrows its failures, so one failing folder lands
                            // in the catch below and stops the remaining folders.
                            DownloadDirectory(localFolder);
                        }
                        else
                        {
                            // Folder has been excluded.
                            ShowMessageFileOrFolderAction(
                                Settings.Default._InfoMsgExcludedUploadTask,
                                Settings.Default._InfoMsgFile,
                                currDir + localFolder + Path.DirectorySeparatorChar,
                                true,
                                0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex, Settings.Default._pageUploadFileFtp, true);
                ShowMessage(Settings.Default._ErrMsgUploadFileFtp, MessageStyle.Error, null);
            }
        }

        /// <summary>
        /// Enters baseFolder as the remote working directory, then passes each listed non-excluded
        /// file to conversation.UploadFileFtp. Every listed subfolder then goes through
        /// DeleteDirectoryTree and conversation.RemoveDirFtp with no exclusion check. Finally it
        /// steps up one level and removes baseFolder itself. Both listings are taken after the
        /// working directory changes.
        /// </summary>
        private void DownloadDirectory(string baseFolder)
        {
            try
            {
                conversation.SetRemoteWorkingDir(baseFolder);

                // Read once after entering baseFolder and used only to prefix names in the
                // messages.
                string localCurrentDirectory = conversation.CurrentDirectoryLocal();

                // Files
                foreach (var file in conversation.GetListLocalFilePath(""))
                {
                    if (!exclusionFilter.DoesFileMatchDownloadExclusionList(localCurrentDirectory, file))
                    {
                        ShowMessageFileOrFolderAction(
                            Settings.Default._ErrMsgSkipTask,
                            Settings.Default._ErrMsgLocalFileNotExisting,
                            localCurrentDirectory + file,
                            true,
                            0);

                        conversation.UploadFileFtp(file);
                    }
                    else
                    {
                        ShowMessageFileOrFolderAction(
                            Settings.Default._InfoMsgExcludedUploadTask,
                            Settings.Default._InfoMsgFile,
                            localCurrentDirectory + file,
                            true,
                            0);
                    }
                }

                // Folders
                foreach (var folder in conversation.GetListLocalFoldersName(""))
                {
                    DeleteDirectoryTree(folder);

                    ShowMessageFileOrFolderAction(
                        Settings.Default._ErrMsgSkipTask,
                        Settings.Default._ErrMsgLocalFileNotExisting,
                        localCurrentDirectory + folder,
                        true,
                        0);

                    conversation.RemoveDirFtp(folder);
                }

                // Go back to top-level directory and resume working from there
                conversation.SetRemoteWorkingDir(Settings.Default._upDir);
                // baseFolder is removed by name from its parent, which is why the step up comes
                // first. If anything above throws, the working directory is still inside
                // baseFolder when the error reaches the caller.
                conversation.RemoveDirFtp(baseFolder);
            }
            catch
            {
                // A bare throw keeps the original stack trace and leaves handling to the caller,
                // DownloadDirectories.
                throw;
            }
        }

        /// <summary>
        /// Deletes local files matching filesMask in the directory given by the _wildCard setting.
        /// Names for the current or parent directory are skipped; names on the upload exclusion
        /// list are reported and kept; every other match is reported and deleted.
        /// </summary>
        private void DeleteLocalFiles(string filesMask)
        {
            try
            {
                // Built from the process current directory with a trailing separator and used only
                // to prefix names in the messages.
                string currDir = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar;
                // For each file that matches the file mask.
                var localFilePathList = Directory.GetFiles(Settings.Default._wildCard, filesMask);
                foreach (var file in localFilePathList)
                {
                    // FileInfo.Name keeps only the file name, so the checks and messages see a
                    // bare name, while File.Delete below still gets the full listed path.
                    var localFile = new FileInfo(file).Name;
                    if (!conversation.IsFileNameUpOrCurrent(localFile))
                    {
                        // Check whether the file has been excluded by the user.
                        if (exclusionFilter.DoesFileMatchUploadExclusionList(currDir, localFile))
                        {
                            ShowMessageFileOrFolderAction(
                                Settings.Default._InfoMsgExcludedUploadTask,
                                Settings.Default._InfoMsgExcludedDeleteTask,
                                currDir + localFile,
                                true,
                                0);
                        }
                        else
                        {
                            // Delete local file.
                            ShowMessageFileOrFolderAction(
                                Settings.Default._ErrMsgSkipTask,
                                Settings.Default._InfoMsgDeletedDeleteTask,
                                currDir + localFile,
                                true,
                                0);

                            File.Delete(file);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // As in the other helpers, the first failure, such as a file that cannot be
                // deleted, ends the loop; it is reported and not rethrown.
                ExceptionHandler(ex, Settings.Default._pageUploadFileFtp, true);
                ShowMessage(Settings.Default._ErrMsgUploadFileFtp, MessageStyle.Error, null);
            }
        }

        /// <summary>
        /// Removes local subfolders of the directory given by the _wildCard setting, skipping
        /// current and parent names and those on the download exclusion list; every other folder is
        /// reported and deleted along with all its contents.
        /// </summary>
        private void DeleteLocalDirectories()
        {
            try
            {
                var localFolderList = Directory.GetDirectories(Settings.Default._wildCard);
                string currDir = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar;
                foreach (var folder in localFolderList)
                {
                    // DirectoryInfo.Name yields the last path segment, so the name checks, the
                    // exclusion test and the messages work on the bare folder name.
                    var localFolder = new DirectoryInfo(folder).Name;
                    if (!conversation.IsDirectoryNameUpOrCurrent(localFolder))
                    {
                        // Check whether the folder has been excluded by the user.
                        if (exclusionFilter.DoesDirectoryMatchDownloadExclusionList(currDir, localFolder))
                        {
                            ShowMessageFileOrFolderAction(
                                Settings.Default._InfoMsgExcludedUploadTask,
                                Settings.Default._InfoMsgFile,
                                currDir + localFolder + Path.DirectorySeparatorChar,
                                true,
                                0);
                        }
                        else
                        {
                            // Delete local folder.
                            ShowMessageFileOrFolderAction(
                                Settings.Default._ErrMsgSkipTask,
                                Settings.Default._InfoMsgDeletedDeleteTask,
                                currDir + localFolder + Path.DirectorySeparatorChar,
                                true,
                                0);

                            // The true argument deletes recursively; without it, a folder that
                            // still holds anything makes Directory.Delete throw.
                            Directory.Delete(folder, true);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // A failure ends the loop, leaving later folders untouched; the error is reported,
                // not rethrown.
                ExceptionHandler(ex, Settings.Default._pageUploadFileFtp, true);
                ShowMessage(Settings.Default._ErrMsgUploadFileFtp, MessageStyle.Error, null);
            }
        }
    }
}
