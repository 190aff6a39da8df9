/*
 * Uploads one local file to the connected session under a chosen remote name, and turns legacy
 * exclusion entries into local or remote exclusion paths, with a helper that splits a path into a
 * folder and a final name. PutFile2 switches both the process working folder and the session's
 * remote folder to the files' folders, so the bare file names resolve there. It then restores both
 * folders, on failure too. Files matching the upload exclusion list are reported and skipped
 * instead of sent. Errors in PutFile2 and LegacyAddExclusion go to ExceptionHandler, whose string
 * becomes the return value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {

        protected string PutFile2(string local_file, string remote_file)
        {
            // These start empty so the catch block can tell whether the folders were saved before
            // the failure; an empty value means there is nothing to restore.
            string current_local_folder = "";
            string current_remote_folder = "";

            try
            {
                ShowMessage("Trying to put local file " + local_file + ".  Saving it remotely as " + remote_file + ". ", MessageStyle.Normal);

                // This check runs before any folder is changed, so this throw leaves both working
                // folders as they were and the catch restores nothing.
                if (session.IsConnectionAlive() == false)
                {
                    throw new PelleTecCommandException { error_message = "Session not connected!", error_code = (int)PelleTec.Error.Logic_Script_NotConnected };
                }

                // Take apart my file names
                string local_folder, local_filename_base;

                SeparatePath(local_file, out local_folder, out local_filename_base);

                string remote_folder, remote_filename_base;

                SeparatePath(remote_file, out remote_folder, out remote_filename_base);

                // Save our current local folder
                current_local_folder = System.IO.Directory.GetCurrentDirectory() + "/";
                // Both folders are captured before either directory change, so the session can be
                // returned here after the upload or in the catch.
                current_remote_folder = session.GetCurrentDirectory();

                // An empty folder part means the name had no folder, so the current remote folder
                // is used as is.
                if (remote_folder.Length > 0)
                {
                    session.ChangeDirectory(remote_folder);
                }

                // Change current folder if needed
                if (local_folder.Length > 0)
                {
                    System.IO.Directory.SetCurrentDirectory(local_folder);
                }

                // The exclusion check gets the folder and the bare name separately. The write time
                // and the upload both use the bare name, which is relative to the local folder
                // just made current.
                if (!exclusionList.DoesFileMatchUploadExclusionList(local_folder, local_filename_base))
                {
                    ShowMessageFileOrFolderAction("Putting", "", local_folder + local_filename_base);
                    var lastModifiedDateTime = System.IO.File.GetLastWriteTime(local_filename_base);
                    session.UploadFile(local_filename_base, remote_filename_base, lastModifiedDateTime);
                }
                else
                {
                    ShowMessageFileOrFolderAction("Not Putting", "using Upload Exclusion List", local_folder + local_filename_base);
                }

                session.ChangeDirectory(current_remote_folder);

                // Restore our current local folder
                System.IO.Directory.SetCurrentDirectory(current_local_folder);


                return App.EncodedStringTable.ReadString(10640);
            }
            catch (System.Exception e)
            {
                // if we're still connected, maybe switch folders
                try
                {
                    // The local folder is restored first, then the remote one. Any error here is
                    // swallowed so that the original exception is the one reported.
                    if (current_local_folder.Length > 0)
                        System.IO.Directory.SetCurrentDirectory(current_local_folder);

                    if (current_remote_folder.Length > 0)
                        session.ChangeDirectory(current_remote_folder);
                }
                catch 
                {
                }

                return ExceptionHandler(e, "Error getting file");
                
            }
        }

        protected string LegacyAddExclusion(ExclusionListSide direction, string filename, string path)
        {
            try
            {
                // UPLOAD entries become LOCAL exclusions, and every other side becomes REMOTE.
                if (direction == ExclusionListSide.UPLOAD)
                {
                    // A path of only spaces counts as blank, so the filename is added alone.
                    if (path.Trim().Length > 0)
                    {
                        return AddExclusion(Location.LOCAL, NormalizeLocalPath(path) + filename);
                    }
                    else
                    {
                        return AddExclusion(Location.LOCAL, filename);
                    }
                }
                else
                {
                    if (path.Trim().Length > 0)
                    {
                        // A slash is appended before normalizing the remote folder; for example,
                        // path "docs" with filename "a.txt" gives NormalizePath("docs/") +
                        // "a.txt".
                        return AddExclusion(Location.REMOTE, NormalizePath(path + "/") + filename);
                    }
                    else
                    {
                        return AddExclusion(Location.REMOTE, filename);
                    }
                }
            }
            catch (System.Exception e)
            {
                return ExceptionHandler(e, "Error adding to exclusion list");
            }
            return App.EncodedStringTable.ReadString(10640);
        }

        private void SplitTrailingSeparator(string inputFileNameAndPath, out string outputPath, out string outputFilename, out bool isPath)
        {
            var trimmedInputFileNameAndPath = inputFileNameAndPath.Trim();
            // An empty or all-blank input makes Last throw InvalidOperationException.
            var lastChar = trimmedInputFileNameAndPath.Last();

            // A trailing slash or backslash marks the input as a folder. All trailing separators
            // are then removed, so the last remaining part becomes the name.
            if (lastChar == '\\' || lastChar == '/')
            {
                isPath = true;
                trimmedInputFileNameAndPath = trimmedInputFileNameAndPath.TrimEnd('/', '\\');
            }
            else
            {
                isPath = false;
            }

            var lengthOfString = trimmedInputFileNameAndPath.Length;
            int firstPartOfMatchingExpression = 0;
            // This scans for the last separator of either kind; the split index is just after it,
            // or 0 if there is none. For example, "dir/sub/" gives isPath true, trimmed "dir/sub",
            // index 4, path "dir/" and filename "sub", while "a.txt" gives path "" and filename
            // "a.txt".
            for (int i = 0; i < lengthOfString; i++)
            {
                if (trimmedInputFileNameAndPath[i] == '/' || trimmedInputFileNameAndPath[i] == '\\')
                {
                    firstPartOfMatchingExpression = i + 1;
                }
            }

            outputPath = trimmedInputFileNameAndPath.Substring(0, firstPartOfMatchingExpression);
            outputFilename = trimmedInputFileNameAndPath.Substring(firstPartOfMatchingExpression);
        }
    }
}
