// Not built: the other version of these members is the one built.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        /// <summary>
        /// This downloads one remote file to the given local path. The remote path is split into
        /// folder and name, the session moves into that folder for the transfer, and the previous
        /// remote folder is restored afterwards on both the success and the error path.
        /// </summary>
        protected string GetFile2(string remote_file, string local_file)
        {
            string current_local_folder = "";
            string current_remote_folder = "";

            try
            {
                ShowMessage("Trying to get remote file " + remote_file + ".  Saving it locally to " + local_file + ". ", MessageStyle.FileActionMessage);

                // A closed session fails here with ERR_CLIENT_NOT_CONNECTED, before any folder has
                // been changed.
                if (conversation.Connected() == false)
                {
                    throw new PelleTecCommandException { error_message = "Session not connected!", error_code = Constants.ERR_CLIENT_NOT_CONNECTED };
                }


                string remote_folder, remote_filename_base;

                SeparatePath(remote_file, out remote_folder, out remote_filename_base);

                // Save our current local folder
                current_local_folder = System.IO.Directory.GetCurrentDirectory() + "/";

                current_remote_folder = conversation.GetRemoteCurrentWorkingFolder();
                // A bare file name has no folder part, so the remote working folder stays where it
                // is.
                if (remote_folder.Length > 0)
                {
                    conversation.ChangeCurrentFolder(remote_folder);
                }

                // A file on the download exclusion list is not fetched. A message is shown and the
                // call still returns OK_RESULT.
                if (!exclusionFilter.DoesFileMatchDownloadExclusionList(remote_folder, remote_filename_base))
                {
                    ShowMessageFileOrFolderAction("Getting", "", remote_folder + remote_filename_base);

                    DateTime? modifiedTime = null;

                    // The modified time is optional: any failure to read it leaves it null, and
                    // the download goes ahead without it.
                    try
                    {
                        modifiedTime = conversation.GetModifiedTimeFromFileName(remote_filename_base);
                    }
                    catch
                    {
                        // Better to continue than abort
                    }

                    conversation.DownloadFileFromFtpSite(remote_filename_base, local_file, modifiedTime);
                }
                else
                {
                    ShowMessageFileOrFolderAction("Not Getting", "using Download Exclusion List", remote_folder + remote_filename_base);
                }

                conversation.ChangeCurrentFolder(current_remote_folder);
                return Constants.OK_RESULT;
            }
            catch (System.Exception e)
            {
                // if we're still connected, maybe switch folders
                try
                {
                    // Each restore step runs only when a folder was recorded. Errors while
                    // restoring are swallowed, so ExceptionHandler reports the first error rather
                    // than a later one.
                    if (current_local_folder.Length > 0)
                        System.IO.Directory.SetCurrentDirectory(current_local_folder);

                    if (current_remote_folder.Length > 0)
                        conversation.ChangeCurrentFolder(current_remote_folder);
                }
                catch
                {
                }

                return ExceptionHandler(e, "Error getting file");
            }
        }
    }
}
