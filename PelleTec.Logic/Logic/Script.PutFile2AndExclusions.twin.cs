// Not built: the other version of these members is the one built.
using App;
using System.Linq;
using System;
using System.IO;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        /// <summary>
        /// Uploads one local file to one remote name unless the upload exclusion list matches it.
        /// It works by moving the session's remote directory and the process current directory into
        /// the two parent folders, acting on bare names there, then restoring both directories. It
        /// returns the table's success string, or ExceptionHandler's text when any step throws.
        /// Directory.SetCurrentDirectory is process-wide, so other code that reads the current
        /// directory during this call sees the changed folder.
        /// </summary>
        protected string PutFile2(string local_file, string remote_file)
        {
            // Both history values start empty so the catch can tell whether they were captured. A
            // failure before the capture leaves them empty, and then nothing is restored.
            string historyremote = "";
            string historylocal = "";

            try
            {
                ShowMessage(EncodedStringTable.ReadString(15552) + local_file + EncodedStringTable.ReadString(10177) + remote_file + EncodedStringTable.ReadString(6324), MessageStyle.Command_Header);
                // A dead connection is reported as code 18001 before any directory has changed, so
                // the catch has nothing to undo.
                if (!session.IsConnectionAlive())
                {
                    throw new PelleTecCommandException() { error_message = EncodedStringTable.ReadString(12019), error_code = 18001 };
                }

                string local_path, local_filename;
                // Both arguments are split into folder and name. The folder parts drive the
                // directory changes below, and the names go to the exclusion check and the upload.
                SeparatePath(local_file, out local_path, out local_filename);
                string remote_path, remote_filename;
                SeparatePath(remote_file, out remote_path, out remote_filename);

                // Both directories are captured before either one changes. This order matters
                // because the success path and the catch send the session and the process back to
                // exactly these values.
                historyremote = session.GetCurrentDirectory();
                historylocal = Directory.GetCurrentDirectory() + EncodedStringTable.ReadString(3579);

                // An empty folder part means the name is used in the current remote directory,
                // with no change.
                if (remote_path.Length > 0)
                {
                    session.ChangeDirectory(remote_path);
                }

                if (local_path.Length > 0)
                {
                    Directory.SetCurrentDirectory(local_path);
                }

                // The exclusion check gets the folder and the name separately. A match only
                // reports the skip (the true argument) and no transfer happens, yet the success
                // string is still returned.
                if (!exclusionList.DoesFileMatchUploadExclusionList(local_path, local_filename))
                {
                    ShowMessageFileOrFolderAction(EncodedStringTable.ReadString(1286), "", local_path + local_filename, false, 0);
                    // local_filename is relative here, so it resolves against the current
                    // directory set at 40. Reading it before that change would look in the wrong
                    // folder. The local write time is passed along with the upload.
                    DateTime localwritetime = File.GetLastWriteTime(local_filename);
                    session.UploadFile(local_filename, remote_filename, localwritetime);
                }
                else
                {
                    ShowMessageFileOrFolderAction(EncodedStringTable.ReadString(13271), EncodedStringTable.ReadString(15465), local_path + local_filename, true, 0);
                }
                // The restore also runs on the success path. Without it, later commands would keep
                // working inside this file's folders.
                session.ChangeDirectory(historyremote);

                Directory.SetCurrentDirectory(historylocal);
                return EncodedStringTable.ReadString(10640);
            }
            catch (Exception ex)
            {
                // Restore attempts are wrapped so that a second failure here, such as an
                // unreachable remote folder, is swallowed. The original exception is the one
                // passed to ExceptionHandler.
                try
                {
                    // Each side is restored only if it was captured, so a failure between the two
                    // captures restores only the remote side.
                    if (historylocal.Length > 0)
                    {
                        Directory.SetCurrentDirectory(historylocal);
                    }
                    if (historyremote.Length > 0)
                    {
                        session.ChangeDirectory(historyremote);
                    }
                }
                catch
                {
                }
                return ExceptionHandler(ex, EncodedStringTable.ReadString(15573), false);
            }
        }

        /// <summary>
        /// Older entry point that joins a direction plus a separate name and folder into one path
        /// for AddExclusion. DOWNLOAD maps to the remote list and any other direction maps to the
        /// local list. A blank or whitespace-only folder means the name is passed alone. For
        /// example, DOWNLOAD with "a.txt" and "/data" passes PathTrailingSlash("/data") + "a.txt".
        /// The string AddExclusion returns is not passed back, so this method returns the success
        /// string unless something here throws first.
        /// </summary>
        protected string LegacyAddExclusion(ExclusionListSide direction, string filename, string path)
        {
            try
            {
                if (direction == ExclusionListSide.DOWNLOAD)
                {
                    if (path.Trim().Length > 0)
                    {
                        string Ret = AddExclusion(Location.REMOTE, PathTrailingSlash(path) + filename);
                    }
                    else
                    {
                        AddExclusion(Location.REMOTE, filename);
                    }
                }
                else
                {
                    if (path.Trim().Length > 0)
                    {
                        // Local folders get the table separator appended and are normalized before
                        // the name is joined on.
                        string Ret = AddExclusion(Location.LOCAL, NormalizeLocalPath(path + EncodedStringTable.ReadString(3579)) + filename);
                    }
                    else
                    {
                        string Ret1 = AddExclusion(Location.LOCAL, filename);
                    }
                }
            }
            catch (Exception ex)
            {
                return ExceptionHandler(ex, EncodedStringTable.ReadString(15590), false);
            }
            return EncodedStringTable.ReadString(10640);
        }

        /// <summary>
        /// Adds one entry to the exclusion list chosen by location. LOCAL entries go through
        /// AddItemLocal and affect uploads, and REMOTE entries go through AddItemRemote and affect
        /// downloads. path may name a file or, with a trailing slash or backslash, a folder, and
        /// SplitExclusionPath decides which. Any validation failure throws PelleTecCommandException
        /// and is returned through ExceptionHandler, so nothing is added. Otherwise the success
        /// string is returned.
        /// </summary>
        protected string AddExclusion(Location location, string path)
        {
            try
            {
                if (location == Location.LOCAL)
                {
                    ShowMessage(EncodedStringTable.ReadString(15615) + path + EncodedStringTable.ReadString(6324), MessageStyle.Command_Header);

                    // This check must run before SplitExclusionPath, which calls Last() and throws
                    // on an empty string. It fails with code 18001.
                    if (path.Trim().Length == 0)
                    {
                        throw new PelleTecCommandException() { error_message = EncodedStringTable.ReadString(15656), error_code = 18001 };
                    }

                    string local_path, local_filename;
                    bool local_isfolder;
                    SplitExclusionPath(path, out local_path, out local_filename, out local_isfolder);

                    // A folder part that is only a drive reference is rejected with code 18002.
                    if (IsDriveReference(local_path))
                    {
                        throw new PelleTecCommandException() { error_message = EncodedStringTable.ReadString(15725), error_code = 18002 };
                    }

                    // A folder part, when present, must be rooted according to Path.IsPathRooted.
                    // A relative folder such as "logs\" in front of a name fails with 18005. An
                    // empty folder part is allowed and means a bare name.
                    if (local_path.Length > 0)
                    {
                        if (!Path.IsPathRooted(local_path))
                        {
                            throw new PelleTecCommandException() { error_message = local_path + EncodedStringTable.ReadString(15885), error_code = 18005 };
                        }
                    }

                    // The branches below only choose the wording of the message. They split on
                    // folder versus file, on no folder part versus a rooted or unrooted one, and
                    // on whether the name is itself a drive reference. Every branch reaches the
                    // same AddItemLocal call.
                    if (local_isfolder)
                    {
                        if (local_path.Length == 0)
                        {
                            if (IsDriveReference(local_filename))
                            {
                                ShowMessage(EncodedStringTable.ReadString(16237) + local_filename + EncodedStringTable.ReadString(16316), MessageStyle.Normal);
                            }
                            else
                            {
                                ShowMessage(EncodedStringTable.ReadString(16403) + local_filename + EncodedStringTable.ReadString(16316), MessageStyle.Normal);
                            }
                        }
                        else
                        {
                            if (IsRootedPath(local_path))
                            {
                                if (IsDriveReference(local_filename))
                                {
                                    ShowMessage(EncodedStringTable.ReadString(16237) + local_filename + EncodedStringTable.ReadString(16464) + local_path + EncodedStringTable.ReadString(16316), MessageStyle.Normal);
                                }
                                else
                                {
                                    ShowMessage(EncodedStringTable.ReadString(16403) + local_filename + EncodedStringTable.ReadString(16464) + local_path + EncodedStringTable.ReadString(16316), MessageStyle.Normal);
                                }
                            }
                            else
                            {
                                if (IsDriveReference(local_filename))
                                {
                                    ShowMessage(EncodedStringTable.ReadString(16237) + local_filename + EncodedStringTable.ReadString(16473) + local_path + EncodedStringTable.ReadString(16316), MessageStyle.Normal);
                                }
                                else
                                {
                                    ShowMessage(EncodedStringTable.ReadString(16403) + local_filename + EncodedStringTable.ReadString(16522) + local_path + EncodedStringTable.ReadString(16316), MessageStyle.Normal);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (local_path.Length == 0)
                        {
                            if (IsDriveReference(local_filename))
                            {
                                ShowMessage(EncodedStringTable.ReadString(16569) + local_filename + EncodedStringTable.ReadString(16640), MessageStyle.Normal);
                            }
                            else
                            {
                                ShowMessage(EncodedStringTable.ReadString(16725) + local_filename + EncodedStringTable.ReadString(16640), MessageStyle.Normal);
                            }
                        }
                        else
                        {
                            if (IsRootedPath(local_path))
                            {
                                if (IsDriveReference(local_filename))
                                {
                                    ShowMessage(EncodedStringTable.ReadString(16569) + local_filename + EncodedStringTable.ReadString(16464) + local_path + EncodedStringTable.ReadString(16640), MessageStyle.Normal);
                                }
                                else
                                {
                                    ShowMessage(EncodedStringTable.ReadString(16725) + local_filename + EncodedStringTable.ReadString(16464) + local_path + EncodedStringTable.ReadString(16640), MessageStyle.Normal);
                                }
                            }
                            else
                            {
                                if (IsDriveReference(local_filename))
                                {
                                    ShowMessage(EncodedStringTable.ReadString(16569) + local_filename + EncodedStringTable.ReadString(16473) + local_path + EncodedStringTable.ReadString(16640), MessageStyle.Normal);
                                }
                                else
                                {
                                    ShowMessage(EncodedStringTable.ReadString(16725) + local_filename + EncodedStringTable.ReadString(16473) + local_path + EncodedStringTable.ReadString(16640), MessageStyle.Normal);
                                }
                            }
                        }
                    }
                    // AddItemLocal can still throw on separators it rejects, and that lands in the
                    // catch like the checks above.
                    exclusionList.AddItemLocal(local_isfolder, local_filename, local_path);

                    // Debug output echoes what was stored: the entry kind, the name and the
                    // folder.
                    ShowMessage(EncodedStringTable.ReadString(16776), MessageStyle.Debug);
                    if (local_isfolder)
                    {
                        ShowMessage(EncodedStringTable.ReadString(16857), MessageStyle.Debug);
                    }
                    else
                    {
                        ShowMessage(EncodedStringTable.ReadString(16888), MessageStyle.Debug);
                    }
                    ShowMessage(EncodedStringTable.ReadString(16909) + local_filename, MessageStyle.Debug);
                    ShowMessage(EncodedStringTable.ReadString(16922) + local_path, MessageStyle.Debug);
                }
                else
                {
                    // REMOTE-scope add (download skip)
                    ShowMessage(EncodedStringTable.ReadString(16935) + path + EncodedStringTable.ReadString(6324), MessageStyle.Command_Header);

                    // Same empty check as the local branch, but with code 18003 so the two sides
                    // report different codes.
                    if (path.Trim().Length == 0)
                    {
                        throw new PelleTecCommandException() { error_message = EncodedStringTable.ReadString(15656), error_code = 18003 };
                    }

                    string remote_path, remote_filename;
                    bool remote_isfolder;
                    SplitExclusionPath(path, out remote_path, out remote_filename, out remote_isfolder);

                    // The remote side rejects a drive-reference folder with 18004. Unlike the
                    // local side, it does not require a rooted folder part.
                    if (IsDriveReference(remote_path))
                    {
                        throw new PelleTecCommandException() { error_message = EncodedStringTable.ReadString(15725), error_code = 18004 };
                    }

                    // Same choice of wording as the local branch, using the remote name and
                    // folder.
                    if (remote_isfolder)
                    {
                        if (remote_path.Length == 0)
                        {
                            if (IsDriveReference(remote_filename))
                            {
                                ShowMessage(EncodedStringTable.ReadString(16978) + remote_filename + EncodedStringTable.ReadString(17057), MessageStyle.Normal);
                            }
                            else
                            {
                                ShowMessage(EncodedStringTable.ReadString(17150) + remote_filename + EncodedStringTable.ReadString(17057), MessageStyle.Normal);
                            }
                        }
                        else
                        {
                            if (IsRootedPath(remote_path))
                            {
                                if (IsDriveReference(remote_filename))
                                {
                                    ShowMessage(EncodedStringTable.ReadString(16978) + remote_filename + EncodedStringTable.ReadString(16464) + remote_path + EncodedStringTable.ReadString(17057), MessageStyle.Normal);
                                }
                                else
                                {
                                    ShowMessage(EncodedStringTable.ReadString(17150) + remote_filename + EncodedStringTable.ReadString(16464) + remote_path + EncodedStringTable.ReadString(17057), MessageStyle.Normal);
                                }
                            }
                            else
                            {
                                if (IsDriveReference(remote_filename))
                                {
                                    ShowMessage(EncodedStringTable.ReadString(16978) + remote_filename + EncodedStringTable.ReadString(16473) + remote_path + EncodedStringTable.ReadString(17057), MessageStyle.Normal);
                                }
                                else
                                {
                                    ShowMessage(EncodedStringTable.ReadString(17150) + remote_filename + EncodedStringTable.ReadString(16473) + remote_path + EncodedStringTable.ReadString(17057), MessageStyle.Normal);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (remote_path.Length == 0)
                        {
                            if (IsDriveReference(remote_filename))
                            {
                                ShowMessage(EncodedStringTable.ReadString(17213) + remote_filename + EncodedStringTable.ReadString(17286), MessageStyle.Normal);
                            }
                            else
                            {
                                ShowMessage(EncodedStringTable.ReadString(17377) + remote_filename + EncodedStringTable.ReadString(17286), MessageStyle.Normal);
                            }
                        }
                        else
                        {
                            if (IsRootedPath(remote_path))
                            {
                                if (IsDriveReference(remote_filename))
                                {
                                    ShowMessage(EncodedStringTable.ReadString(17213) + remote_filename + EncodedStringTable.ReadString(16464) + remote_path + EncodedStringTable.ReadString(17286), MessageStyle.Normal);
                                }
                                else
                                {
                                    ShowMessage(EncodedStringTable.ReadString(17377) + remote_filename + EncodedStringTable.ReadString(16464) + remote_path + EncodedStringTable.ReadString(17286), MessageStyle.Normal);
                                }
                            }
                            else
                            {
                                if (IsDriveReference(remote_filename))
                                {
                                    ShowMessage(EncodedStringTable.ReadString(17213) + remote_filename + EncodedStringTable.ReadString(16473) + remote_path + EncodedStringTable.ReadString(17286), MessageStyle.Normal);
                                }
                                else
                                {
                                    ShowMessage(EncodedStringTable.ReadString(17377) + remote_filename + EncodedStringTable.ReadString(16473) + remote_path + EncodedStringTable.ReadString(17286), MessageStyle.Normal);
                                }
                            }
                        }
                    }
                    // AddItemRemote rejects a backslash in the folder part, so a Windows-style
                    // remote folder fails here and nothing is stored.
                    exclusionList.AddItemRemote(remote_isfolder, remote_filename, remote_path);

                    ShowMessage(EncodedStringTable.ReadString(17430), MessageStyle.Debug);
                    if (remote_isfolder)
                    {
                        ShowMessage(EncodedStringTable.ReadString(16857), MessageStyle.Debug);
                    }
                    else
                    {
                        ShowMessage(EncodedStringTable.ReadString(16888), MessageStyle.Debug);
                    }
                    ShowMessage(EncodedStringTable.ReadString(16909) + remote_filename, MessageStyle.Debug);
                    ShowMessage(EncodedStringTable.ReadString(16922) + remote_path, MessageStyle.Debug);
                }
            }
            catch (Exception ex)
            {
                return ExceptionHandler(ex, EncodedStringTable.ReadString(15590), false);
            }

            return EncodedStringTable.ReadString(10640);
        }

        // new modifed version of this function supports writing the entire file path into the ADD command
        private void SplitExclusionPath(string path, out string folderPath, out string fileName, out bool isFolder)
        {
            // Are we a folder?
            string trimmed = path.Trim();
            // Last() throws on an empty string, so callers must reject blank input first, as
            // AddExclusion does.
            char lastChar = trimmed.Last();
            if ((lastChar == '\\') || (lastChar == '/'))
            {
                isFolder = true;
                // All trailing slashes of either kind are removed, so "logs//" and "logs\" both
                // give the name "logs". A path made only of slashes leaves an empty string, and
                // both outputs become empty with isFolder true.
                trimmed = trimmed.TrimEnd(new char[] { '/', '\\' });
            }
            else
            {
                isFolder = false;
            }

            // Find the file name, if any
            int stop = trimmed.Length;
            int nameStart = 0;
            // Scans for the last slash of either kind, so mixed separators work, and leaves
            // nameStart one past it. For example, "C:\data\logs\" becomes "C:\data\logs". Its last
            // backslash is at index 7, so folderPath is "C:\data\" with its trailing separator
            // kept, and fileName is "logs".
            for (int i = 0; i < stop; i++)
            {
                if (trimmed[i] == '/' || trimmed[i] == '\\')
                {
                    nameStart = i + 1;
                }
            }
            // If nameStart is 0 the path has no directories, otherwise the name follows the final slash
            folderPath = trimmed.Substring(0, nameStart);
            fileName = trimmed.Substring(nameStart);
        }
    }
}
