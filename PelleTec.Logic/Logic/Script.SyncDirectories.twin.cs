/*
 * Mirrors a directory tree between the local file system and the server reached through
 * conversation, in either direction. UploadDirectory and DownloadDirectory each list one level on
 * both sides and match names case-insensitively. They transfer files missing on the other side, or
 * files that CompareTimestamps rules in their favour. When recursive, they then descend into each
 * subdirectory that is not on an exclusion list. Each descent changes the process current
 * directory and the server working directory together and climbs both back with "..", so the two
 * sides stay at the same level. timeAdd is added to local times to get server times and subtracted
 * going the other way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {

        #region ( Private Helpers )

        /// <summary>
        /// Uploads the current level's files that pass the exclusion list and inputMask, then
        /// recurses per subdirectory. It prints "Upload done" at the end of every call, so a
        /// recursive run prints it once per level visited.
        /// </summary>
        private void UploadDirectory(bool recursive, string inputMask, bool delete_after_finish, TimeSpan timeAdd)
        {
            try
            {
                // The preparation steps run again in every nested call, because each recursive
                // call passes the same flags.
                if (delete_after_finish)
                {
                    PrepareUpload(inputMask);
                }

                if (delete_after_finish && recursive)
                {
                    PrepareUploadRecursion();
                }

                // Make file list on server
                List<string> serverFiles = conversation.MakeFileListByMask("");
                // The empty mask above lists every file in the server's current working directory.
                List<string> files = new List<string>();
                string sourceDir;
                // Make files from external mask
                string[] locFiles = Directory.GetFiles(CommonUtils.GetDotNetDir(1), inputMask, SearchOption.TopDirectoryOnly);
                // Only bare names are kept, so they can be compared with server names and opened
                // relative to the current directory.
                foreach (string sFile in locFiles)
                {
                    FileInfo fi = new FileInfo(sFile);
                    files.Add(fi.Name);
                }
                // sourceDir only builds paths for messages and exclusion checks; the files
                // themselves are read by bare name from the current directory.
                sourceDir = Directory.GetCurrentDirectory() + "\\";

                foreach (string filename in files)
                {
                    // Check match with exclusion file list
                    if (exclusionFilter.DoesFileMatchUploadExclusionList(sourceDir, filename))
                    {
                        ShowMessageFileOrFolderAction("Skip by exclusion list", "upload", sourceDir + filename, delete_after_finish, recursive);
                        continue;
                    }

                    // A name must pass both the file-system wildcard used for the listing and
                    // IsRegexMatch.
                    if (!IsRegexMatch(filename, inputMask, delete_after_finish))  // Check the file name against the local filter
                    {
                        ShowMessageFileOrFolderAction("Skip by inclusion list", "upload", sourceDir + filename, delete_after_finish, recursive);
                        continue;
                    }

                    // The time stamped on the server is the local write time shifted by timeAdd.
                    // For example, a file written at 10:00 with timeAdd of +2 hours is uploaded as
                    // 12:00.
                    DateTime writeTime = File.GetLastWriteTime(filename) + timeAdd;
                    // Both sides are lowered before comparing, so "A.txt" locally matches "a.TXT"
                    // on the server.
                    if (serverFiles.Exists(delegate (string file)
                    {
                        return file.ToLower() == filename.ToLower();
                    }))
                    {
                        // Check Local Date Time
                        string serverMatch = serverFiles.FirstOrDefault(file => file.ToLower() == filename.ToLower());
                        DateTime? remoteDate;
                        // CompareTimestamps gets the server's own spelling of the name. True means
                        // upload; false and null both leave the server copy untouched.
                        bool? shouldUpload = CompareTimestamps(serverMatch, filename, timeAdd, out remoteDate);
                        if (shouldUpload != null && shouldUpload.Value)
                        {
                            ShowMessageFileOrFolderAction("Overwrite", "upload", sourceDir + filename, delete_after_finish, recursive);
                            conversation.UploadFile(filename, null, writeTime);       // Upload file to server with modified time
                        }
                        else
                        {
                            ShowMessageFileOrFolderAction("Skip by last write time", "upload", sourceDir + filename, delete_after_finish, recursive);
                        }
                    }
                    else
                    {
                        // A file absent on the server is uploaded without any date comparison.
                        ShowMessageFileOrFolderAction("Add", "upload", sourceDir + filename, delete_after_finish, recursive);
                        conversation.UploadFile(filename, null, writeTime);       // Add new file to server with modified time
                    }

                }

                ShowMessage(Environment.NewLine + "Scanning uploaded was successfully." + Environment.NewLine, MessageStyle.Success);

                if (recursive)
                {
                    ShowMessage(Environment.NewLine + "Remote and local subdirectories ... " + Environment.NewLine, MessageStyle.Success);
                    // Subdirectories come from the same local base used for the file listing. Each
                    // one not excluded is created on the server if missing before descending.
                    foreach (string dir in Directory.GetDirectories(CommonUtils.GetDotNetDir(1)).ToList())
                    {
                        ShowMessage(Environment.NewLine + "Scanning subdirectory: " + Environment.NewLine, MessageStyle.Success);
                        string di = new DirectoryInfo(dir).Name;
                        // Check match with exclusion folder list
                        if (exclusionFilter.DoesDirectoryMatchUploadExclusionList(sourceDir, di))
                        {
                            ShowMessageFileOrFolderAction("Skip by exclusion list", "upload", sourceDir + di + "\\", delete_after_finish, recursive);
                        }
                        else
                        {
                            ShowMessageFileOrFolderAction("Scan and compare", "", sourceDir + di + "\\", delete_after_finish, recursive);
                            // Create folder if not exist
                            if (!conversation.ServerDirectoryExists(di))
                            {
                                conversation.MakeServerDirectory(di);
                            }
                            // Both sides change together so that bare names in the nested call
                            // resolve at the same level locally and remotely. If the nested call
                            // throws, the exception propagates before the ".." steps run.
                            Directory.SetCurrentDirectory(di);
                            conversation.ChangeWorkingDirectory(di);
                            ShowMessage("Level up" + Environment.NewLine, MessageStyle.Success);

                            UploadDirectory(recursive, inputMask, delete_after_finish, timeAdd);

                            ShowMessage("Level down." + Environment.NewLine, MessageStyle.Success);
                            Directory.SetCurrentDirectory("..");
                            conversation.ChangeWorkingDirectory("..");

                            ShowMessage("Subdirectory was successfully uploaded.." + Environment.NewLine, MessageStyle.Success);
                        }
                    }
                }
            }
            catch
            {
                // A bare throw keeps the original stack trace. The final message is reached only
                // when nothing threw.
                throw;
            }
            ShowMessage("Upload done! Good game, good game!" + Environment.NewLine, MessageStyle.Success);
        }

        /// <summary>
        /// Works like UploadDirectory but is driven by the server listing. Server files passing
        /// inputMask and the download exclusion list are fetched when no local file has the same
        /// name, or overwritten when CompareTimestamps returns false.
        /// </summary>
        private void DownloadDirectory(bool recursive, string inputMask, bool delete_after_finish, TimeSpan timeAdd)
        {
            try
            {
                if (delete_after_finish)
                {
                    PrepareDownload(inputMask);
                }

                if (delete_after_finish && recursive)
                {
                    PrepareDownloadRecursion();
                }

                // Make file list on server

                List<string> serverFiles = conversation.MakeFileListByMask("");
                List<string> files = new List<string>();
                // The local listing only decides whether each server file already exists here.
                string[] locFiles = Directory.GetFiles(CommonUtils.GetDotNetDir(1), inputMask, SearchOption.TopDirectoryOnly);
                foreach (string sFile in locFiles)
                {
                    FileInfo fi = new FileInfo(sFile);
                    files.Add(fi.Name);
                }
                string destinationDir = conversation.GetDestinationDirectory();

                // Unlike the upload, the inclusion check comes before the exclusion check, and
                // skipped files produce no message.
                foreach (string filename in serverFiles)
                {
                    if (!IsRegexMatch(filename, inputMask, delete_after_finish))
                    {
                        continue;
                    }
                    // Check match with exclusion file list
                    if (exclusionFilter.DoesFileMatchDownloadExclusionList(conversation.GetDestinationDirectory(), filename))
                    {
                        continue;
                    }
                    if (!files.Exists(delegate (string file)
                    {
                        return file.ToLower() == filename.ToLower();
                    }))
                    {
                        ShowMessageFileOrFolderAction("Add", "download", destinationDir + filename, delete_after_finish, recursive);
                        // New files keep the server time shifted back by timeAdd. When the server
                        // date cannot be read, null is passed on.
                        DateTime? remoteDate = GetAdjustedRemoteTime(filename, timeAdd);
                        // Download file
                        conversation.DownloadFile(filename, null, remoteDate);
                    }
                    else
                    {
                        // Check Local Date Time
                        DateTime? remoteDate;
                        // Both name arguments are the server name. False means the server copy
                        // replaces the local one; true and null skip it.
                        bool? shouldDownload = CompareTimestamps(filename, filename, timeAdd, out remoteDate);
                        if (shouldDownload != null && !shouldDownload.Value)
                        {
                            ShowMessageFileOrFolderAction("Overwrite", "download", destinationDir + filename, delete_after_finish, recursive);
                            conversation.DownloadFile(filename, null, remoteDate);
                        }
                        else
                        {
                            ShowMessageFileOrFolderAction("Skip by last write time", "download", destinationDir + filename, delete_after_finish, recursive);
                        }
                    }
                }
                if (recursive)
                {
                    // Subdirectories come from the server. A missing local folder is created, then
                    // both sides descend and climb back together as in the upload.
                    foreach (string di in conversation.MakeDirectoryListByMask(""))
                    {
                        // Check match with exclusion folder list
                        if (exclusionFilter.DoesDirectoryMatchDownloadExclusionList(destinationDir, di))
                        {
                            ShowMessageFileOrFolderAction("Skip by exclusion list", "download", destinationDir + di + "\\", delete_after_finish, recursive);
                            continue;
                        }
                        else
                        {
                            ShowMessageFileOrFolderAction("Scan and compare", "", destinationDir + di + "\\", delete_after_finish, recursive);
                            // Create folder if not exist
                            if (!Directory.Exists(di))
                            {
                                Directory.CreateDirectory(di);
                            }
                            Directory.SetCurrentDirectory(di);
                            conversation.ChangeWorkingDirectory(di);

                            DownloadDirectory(recursive, inputMask, delete_after_finish, timeAdd);

                            Directory.SetCurrentDirectory("..");
                            conversation.ChangeWorkingDirectory("..");

                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Converts the server modification time to local time by subtracting timeAdd; for example,
        /// 12:00 on the server with +2 hours gives 10:00. Any exception from the server query
        /// yields null instead of propagating.
        /// </summary>
        private DateTime? GetAdjustedRemoteTime(string filename, TimeSpan timeAdd)
        {
            try
            {
                return conversation.GetModificationDateOfFile(filename) - timeAdd;
            }
            catch
            {
                return null;
            }
        }

        #endregion
    }
}
