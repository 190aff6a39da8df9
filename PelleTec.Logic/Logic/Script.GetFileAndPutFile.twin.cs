using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace PelleTec.Logic
{
	public abstract partial class Script
	{
		#region ========== METHODS ==========

		// File is the name of the file (with or without a path!). Subdir tells us if it is OK to exclude the whole directory where the single file we are looking for is located
		// file must not be a directory - if it is, it will be treated jsut as any other file, and searches for just 1 specific filename in it
		protected string GetFile(string file, bool subdirs)
		{
			string old_remote_dir = "";
			// Set before the try block so the catch block can always return to this local
			// directory.
			string return_to_directory = Directory.GetCurrentDirectory() + @"\";
			
			try
			{
				// Below we just output/log the command
				if (subdirs == false)
				{
					ShowMessage("Downloading file: \"" + file + "\" (from the base directory matching).", MessageStyle.Normal, null);
				}
				else
				{
					ShowMessage("Downloading file: \"" + file + "\" (search the whole tree - including all subdirectories).", MessageStyle.Normal, null);
				}

				// Whitespace-only input is rejected before the connection is checked, with error
				// code 1; a missing connection gives code 2.
				if (file.Trim().Length == 0)
				{
					PelleTecCommandException er = new PelleTecCommandException();
                     er.error_message = "File not specified. Please use the statement 'cd /subpath-on-server/'";
                     er.error_code = 1;
					throw er;
				}

				if (!conversation.IsConnected())
				{
					PelleTecCommandException er = new PelleTecCommandException();
                    er.error_message = FTP_NOT_CONNECTED;
                    er.error_code = 2;
					throw er;
				}
				
				if (!isConnected)
				{
					ShowMessage("Local files will be saved to the current working directory.", MessageStyle.Normal, null);
					ShowMessage("Local working directory: " + Directory.GetCurrentDirectory() + ".", MessageStyle.Normal, null);
				}

				string folder;
                string filename;
				SeparatePath(file, out folder, out filename);

				// The remote folder is saved only when it is going to change, either through the
				// folder part or through recursion into subfolders. An empty value tells the catch
				// block there is nothing to restore.
				if (subdirs || folder.Length > 0)
				{
					old_remote_dir = conversation.GetCurrentFolder();
				}
				return_to_directory = Directory.GetCurrentDirectory() + @"\";

				if (folder.Length > 0)
				{
					// Folder supplied in 'file': go to that folder -
					// the subdir tells us if we want to search the complete tree or not, but we use this
					// only for downloads, since uploads in tree without source is not possible
					conversation.ChangeFolder(folder);
				}

				// This test must run before the wildcard is filled in below, because once filename
				// is "*" this case can no longer be told apart. Example: if SeparatePath gives
				// folder "/data/" and filename "", the whole tree under /data/ is fetched with
				// "*".
				if (filename.Trim().Length == 0)
				{
					if (folder.Trim().Length > 0)
					{
						// No filename given: set to * and set subdirectories usage to true
						subdirs = true;
					}
				}

				if (filename.Trim().Length == 0)
				{
					// Filename consists of spaces: set to * (wildcard)
					filename = "*";
				}

				// Note: Always downloads to current directory !
				if (DownloadRecursive(filename, subdirs, 0) == 0)
				{
					// The warning appears only when filename holds a wildcard; a plain
					// name that yields zero gives no message here.
					if (DoesFilenameContainWildcards(filename))
					{
						if (filename.Equals("*") || filename.Equals("*.*"))
						{
							ShowMessage("No actual matching files found to download.", MessageStyle.Warn, null);
						}
						else
						{
							ShowMessage("No actual matching file found to download: " + filename, MessageStyle.Warn, null);
						}
					}
				}

				if (subdirs || folder.Length > 0)
				{
					conversation.ChangeFolder(old_remote_dir);
				}

                Directory.SetCurrentDirectory(return_to_directory);

				// "1" is returned on every successful path, including when nothing matched.
				return "1";					// LastReturnValue
			}
			catch(Exception e)
			{
                // Errors while restoring are swallowed so that ExceptionHandler still reports the
                // original exception.
                try
                {
                    Directory.SetCurrentDirectory(return_to_directory);
                    if (old_remote_dir.Length > 0)
                    {
                        conversation.ChangeFolder(old_remote_dir);
                    }
                }
                catch
                {
                }

				return ExceptionHandler(e, "get", true);
            }
		}

        // sub-method used while downloading
        // subdirs_download = also download (and apply the exclusions) in all sub-directories of the current remote folder
        // return_value = number of files counted so far; the new count is returned
        private int DownloadRecursive(string filename, bool subdirs_download, int return_value)
        {
            string remote_dir;
            List<string> listOfFilesFound;

            try
            {
                // Read once per level. This prefix is joined directly with names for the exclusion
                // check and the messages.
                remote_dir = conversation.GetCurrentFolder();

                // A plain name without subdirs skips the listing and the IsPlainLocalName check.
                // The count rises only when the file is fetched, while in the loop below excluded
                // files are counted too.
                if (subdirs_download == false && DoesFilenameContainWildcards(filename) == false)
                {
                    // Just one file, no wildcard and no sub-directories
                    if (exclusionFilter.DoesFileMatchDownloadExclusionList(remote_dir, filename))
                    {
                        // File should be excluded
                        ShowMessageFileOrFolderAction("SKIPPING", "-Exclude", remote_dir + filename, true, 0);
                    }
                    else
                    {
                        ShowMessageFileOrFolderAction("Found", "", remote_dir + filename, true, 1);
                        DateTime? file_date = null;
                        // A failed date lookup is ignored, and GetFiles then receives a null date.
                        try
                        {
                            file_date = conversation.GetFileDate(filename);
                        }
                        catch
                        {
                        }
                        conversation.GetFiles(filename, null, file_date);
                        ++return_value;
                    }
                    return return_value;
                }

                if (DoesFilenameContainWildcards(filename))
                {
                    //scanning for wildcard matches in this directory?
                    listOfFilesFound = conversation.GetFileList(filename);
                }
                else
                {
                    //not a wildcard stuff
                    listOfFilesFound = new List<string>();
                    listOfFilesFound.Add(filename);
                }

                foreach (string one_possible_filename_to_download in listOfFilesFound)
                {
                    // Names come from the server, so each one is checked before anything is
                    // written locally. A rejected entry is neither counted nor downloaded.
                    if (!IsPlainLocalName(one_possible_filename_to_download))
                    {
                        ShowMessage("Skipping remote file with invalid local name: " + one_possible_filename_to_download, MessageStyle.Warn, null);
                        continue;
                    }

                    // Counted before the exclusion test, so an excluded match still makes the
                    // total non-zero and suppresses the "no matching" warning in GetFile.
                    ++return_value;

                    if (exclusionFilter.DoesFileMatchDownloadExclusionList(remote_dir, one_possible_filename_to_download) == false)
                    {
                        ShowMessageFileOrFolderAction("Found", "", remote_dir + one_possible_filename_to_download, true, 1);
                        DateTime? file_date = null;
                        try
                        {
                            file_date = conversation.GetFileDate(one_possible_filename_to_download);
                        }
                        catch
                        {
                        }
                        conversation.GetFiles(one_possible_filename_to_download, null, file_date);
                    }
                    else
                    {
                        // File should be excluded
                        ShowMessageFileOrFolderAction("SKIPPING", "-Exclude", remote_dir + one_possible_filename_to_download, true, 0);
                    }
                }

                // Download also from all subdirectories, if use use wildcard for sub-directories and the subdirs-flag is checked yes
                if (subdirs_download)											
                {
                    // Get complete list of directories to process
					List<string> list_of_directories_in_current_dir = conversation.GetFolderList("");

                    foreach (string current_folder in list_of_directories_in_current_dir)
                    {
                        if (!IsPlainLocalName(current_folder))
                        {
                            ShowMessage("Skipping remote folder with invalid local name: " + current_folder, MessageStyle.Warn, null);
                            continue;
                        }

                        string naked_foldername = new DirectoryInfo(current_folder).Name;						// Make a "naked" foldername (without preceeding path and stuff like "."
                        if (exclusionFilter.DoesDirectoryMatchDownloadExclusionList(remote_dir, current_folder) == false)
                        {
                            ShowMessageFileOrFolderAction("Found", "", remote_dir + naked_foldername + "" + FOLDER_SPLIT_CHAR, true, 1);
                            // Local and remote folders are entered together and both left with
                            // ".." afterwards, so they stay in step for the next folder in the
                            // list. If the recursive call throws, neither is stepped back here;
                            // GetFile's catch block restores both.
                            if (!Directory.Exists(current_folder))
                            {
                                // The local counterpart is created before it is entered.
                                Directory.CreateDirectory(current_folder);
                            }
                            Directory.SetCurrentDirectory(current_folder);
                            conversation.ChangeFolder(current_folder);
                            return_value = DownloadRecursive(filename, subdirs_download, return_value);
                            Directory.SetCurrentDirectory("..");
                            conversation.ChangeFolder("..");
                        }
                        else
                        {
                            //directory excluded
                            ShowMessageFileOrFolderAction("SKIPPING", "-Exclude", remote_dir + current_folder + "" + FOLDER_SPLIT_CHAR, true, 0);
                        }
                    }
                }

                return return_value;
            }
            catch
            {
                throw;
            }
        }

        // A name received from the server must be a single entry inside the current local directory
        private static bool IsPlainLocalName(string name)
        {
            // Rejects empty names, "." and "..", rooted paths and any name holding a character
            // from GetInvalidFileNameChars, which on Windows includes both slash characters. An
            // accepted name therefore cannot leave the current local directory.
            return !string.IsNullOrEmpty(name)
                && name != "." && name != ".."
                && !Path.IsPathRooted(name)
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        // File is the name of the file (with or subdir)
        protected string PutFile(string file, bool subdirs)
        {
            string return_to_dir = Directory.GetCurrentDirectory() + @"\";
            string old_remote_dir = "";

            try
            {
                if (subdirs == false)
                {
                    // No subdirs
                    ShowMessage("Uploading file: \"" + file + "\" (just from base directory).", MessageStyle.Normal, null);
                }
                else
                {
                    // WITH subdirs
                    ShowMessage("Uploading file: \"" + file + "\" (including all subdirectories).", MessageStyle.Normal, null);
                }

                // Whitespace-only input is rejected before the connection is checked. Put uses
                // error codes 30 and 31, get uses 1 and 2.
                if (file.Trim().Length == 0)
                {
                    PelleTecCommandException er = new PelleTecCommandException();
                    er.error_message = "File not specified. Please use the statement 'Put mask-of-files-to-upload'";
                    er.error_code = 30;
                    throw er;
                }

                if (!conversation.IsConnected())
                {
                    PelleTecCommandException er = new PelleTecCommandException();
                    er.error_message = FTP_NOT_CONNECTED;
                    er.error_code = 31;
                    throw er;
                }
                
                string folder;
                string filename;
                SeparatePath(file, out folder, out filename);

                // This must run before filename becomes "*", or an empty name with a folder would
                // never switch on subdirectories.
                if (filename.Trim().Length == 0)
                {
                    if (folder.Trim().Length > 0)
                    {
                        // No filename given: set to * and set subdirectories usage to true
                        subdirs = true;
                    }
                }

                if (filename.Trim().Length == 0)
                {
                    // Filename consists of spaces: set to * (wildcard)
                    filename = "*";
                }

                // Saved because the recursion with subdirs changes the remote folder. An empty
                // value tells the catch block there is nothing to restore.
                if (subdirs || folder.Length > 0)
                {
                    // Save remote directory
                    old_remote_dir = conversation.GetCurrentFolder();
                }

                // Only the local directory moves and the remote folder stays put, so files land in
                // the current remote folder.
                if (folder.Length > 0)
                {
                    // Folder supplied in 'file': No need to change the remote working dir (this would be a protocol level thing) - we can just move local working dir
                    Directory.SetCurrentDirectory(folder);
                }

                int put_return_value = 0;
                put_return_value = UploadRecursive(filename, subdirs, put_return_value);

                if (put_return_value == 0)
                {
                    if (DoesFilenameContainWildcards(filename))
                    {
                        if (filename.Equals("*") || filename.Equals("*.*"))
                        {
                            ShowMessage("No actual matching files found to upload.", MessageStyle.Warn, null);
                        }
                        else
                        {
                            ShowMessage("No actual matching file found to upload: " + filename, MessageStyle.Warn, null);
                        }
                    }
                }

                if (subdirs || folder.Length > 0)
                {
                    conversation.ChangeFolder(old_remote_dir);
                }
                Directory.SetCurrentDirectory(return_to_dir);

                // Return value - OK
                return "1";
            }
            catch (Exception e)
            {
                try
                {
                    Directory.SetCurrentDirectory(return_to_dir);
                    if (old_remote_dir.Length > 0)
                    {
                        conversation.ChangeFolder(old_remote_dir);
                    }
                }
                catch
                {
                }
                return ExceptionHandler(e, "put", true);
            }
        }

        // sub-method used while uploading
        // subdirs == also upload (and apply the exclusions) from all sub-directories of the current local directory
        // put_return_value == number of files counted so far; the new count is returned
        private int UploadRecursive(string filename, bool subdirs, int put_return_value)
        {
            List<string> listOfFilesFound;

            try
            {
                if (DoesFilenameContainWildcards(filename))
                {
                    //scanning for wildcard matches in this directory?
                    string[] wildcard_files = Directory.GetFiles(Directory.GetCurrentDirectory(), filename, SearchOption.TopDirectoryOnly);
                    listOfFilesFound = new List<string>();
                    foreach (string aloneFilename in wildcard_files)
                    {
                        FileInfo file = new FileInfo(aloneFilename);
                        // Only the bare name is kept, because PutFiles and the exclusion check
                        // work relative to the current local directory.
                        listOfFilesFound.Add(file.Name);
                    }
                }
                else
                {
                    //not a wildcard stuff
                    listOfFilesFound = new List<string>();
                    listOfFilesFound.Add(filename);
                }

                // The current directory ends with a backslash only at a drive root, so one is
                // added where it is missing. Example: "C:\work" becomes "C:\work\", which gives
                // "C:\work\a.txt".
                string local_dir = Directory.GetCurrentDirectory();
                if (local_dir.Last() != '\\')
                {
                    local_dir = local_dir + @"\";
                }
                foreach (string one_possible_filename_to_upload in listOfFilesFound)
                {
                    // Counted before the exclusion test, so excluded files also keep PutFile from
                    // warning that nothing matched.
                    ++put_return_value;

                    if (exclusionFilter.DoesFileMatchUploadExclusionList(local_dir, one_possible_filename_to_upload) == false)
                    {
                        ShowMessageFileOrFolderAction("Found", "", local_dir + one_possible_filename_to_upload, true, 1);
                        // The local last-write time is passed on so the uploaded file keeps its
                        // date.
                        DateTime timestamp = File.GetLastWriteTime(local_dir + one_possible_filename_to_upload);
                        conversation.PutFiles(one_possible_filename_to_upload, null, timestamp);
                    }
                    else
                    {
                        // File should be excluded
                        ShowMessageFileOrFolderAction("SKIPPING", "-Exclude", local_dir + one_possible_filename_to_upload, true, 0);
                    }
                }

                if (subdirs)									// Upload also from all subdirectories, if use use wildcard for sub-directories and the subdirs-flag is checked yes
                {
                    // GetDirectories returns full paths; the bare name is what the exclusion
                    // check, the remote folder and the directory change use.
                    List<string> list_of_directories_in_current_dir = Directory.GetDirectories(Directory.GetCurrentDirectory()).ToList();

                    foreach (string current_folder in list_of_directories_in_current_dir)
                    {
                        string naked_foldername = new DirectoryInfo(current_folder).Name; 					// Make a "naked" foldername (without preceeding path and stuff like "."
                        if (exclusionFilter.DoesDirectoryMatchUploadExclusionList(local_dir, naked_foldername) == false)
                        {
                            ShowMessageFileOrFolderAction("Found", "", local_dir + naked_foldername + @"\", true, 1);
                            // The remote folder is created first so that ChangeFolder below has a
                            // target.
                            if (conversation.FolderExists(naked_foldername) == false)
                            {
                                conversation.MakeNewFolder(naked_foldername);
                            }
                            // Local and remote are entered and left together, as in download, so
                            // they stay in step. After an exception, PutFile's catch block
                            // restores both.
                            Directory.SetCurrentDirectory(naked_foldername);
                            conversation.ChangeFolder(naked_foldername);
                            put_return_value = UploadRecursive(filename, subdirs, put_return_value);
                            Directory.SetCurrentDirectory("..");
                            conversation.ChangeFolder("..");
                        }
                        else
                        {
                            // Sub-Directory should be excluded
                            ShowMessageFileOrFolderAction("SKIPPING", "-Exclude", local_dir + naked_foldername, true, 0);
                        }
                    }
                }

                return put_return_value;
            }
            catch
            {
                throw;
            }
        }

		#endregion
	}
}
