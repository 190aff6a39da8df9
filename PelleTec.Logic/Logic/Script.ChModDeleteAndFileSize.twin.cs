/*
 * Runs the CHMOD, DELETEFILE and GETFILESIZE script commands against the server connection held in
 * `conversation`; GETFILESIZE can also read a local file. Each server command logs itself, checks
 * that the connection is alive and splits the path with SeparatePath. It then saves the current
 * server directory, changes into the file's directory, acts there and changes back. ChMod checks
 * the mode text and hands the name to ChModAux, which walks subdirectories by moving the server's
 * current directory down and back up. On failure the catch blocks try to return to the saved
 * directory and turn the exception into a string through ExceptionHandler, while success returns
 * an empty string, or the size for GETFILESIZE.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace PelleTec.Logic
{
	/// <summary>
	/// Abstract class that implements the functionality of 
	/// script commands
	/// </summary>
    public abstract partial class Script 
    {
        #region Methods
        /// <summary>
        /// Change mode
        /// </summary>
        /// <param name="mode">Mode</param>
        /// <param name="file">File</param>
        /// <param name="subdirs">Subdirs</param>
        /// <returns>Empty string if ok, otherwise error string</returns>
        protected string ChMod(string mode, string file, bool subdirs)
        {
			// Stays empty until the current directory is read, so the catch block only tries to
			// restore a directory that was actually saved.
			string old_path = "";
            
            try
            {
                if (subdirs)
                {
					ShowMessage("CHMOD mode='" + mode + "' file='" + file + "' subdirs='True'", Script.MessageStyle.no_nextline_with_num, null);
                }
                else
                {
					ShowMessage("CHMOD mode='" + mode + "' file='" + file + "' subdirs='False'", Script.MessageStyle.no_nextline_with_num, null);
                }
                if (!conversation.IsConnectionAlive())
                {
                    throw new PelleTecCommandException() { error_message = "Not connected", error_code = -1 };
                }
                // Every character must be an octal digit 0-7: "758" fails here, while "75" passes
                // and is caught by the length check below, as is an empty mode.
                foreach (char c in mode.ToCharArray())
                {
                    if (c != '0' && c != '1' && c != '2' && c != '3' && c != '4' && c != '5' && c != '6' && c != '7')
                    {
                        throw new PelleTecCommandException() { error_message = mode + " is invalid entry for the MODE parameter", error_code = -1 };
                    }
                }
                if (mode.Length != 3)
                {
                    throw new PelleTecCommandException() { error_message = mode + " is invalid entry for the MODE parameter", error_code = -1 };
                }
                int new_mode = 0;
                try
                {
                    // The three digits are read as a decimal number, so "644" becomes the integer
                    // 644, and that value goes to SetFileMode unchanged.
                    new_mode = Convert.ToInt32(mode);
                }
                catch { }
                // A trailing slash means the directory itself: its mode is set by full path, with
                // no directory change and no recursion, so subdirs has no effect here. An empty
                // file string makes this index throw, which the catch turns into an error string.
                if (file[file.Length - 1] == '/') //chmod dir itself
                {
					ShowMessageFileOrFolderAction("CHMOD", "", file, true, 0);
                    // The exact runtime type is compared, so a subclass of one of these adapters
                    // falls through to the "No connection type defined" error.
                    if (conversation.GetType() == typeof(App.Ftp.FtpClientAdapter))
                    {
                        (conversation as App.Ftp.FtpClientAdapter).SetFileMode(new_mode, file);
                    }
                    else if (conversation.GetType() == typeof(App.Ftp.SftpClient))
                    {
                        (conversation as App.Ftp.SftpClient).SetFileMode(new_mode, file);
                    }
                    else if (conversation.GetType() == typeof(App.Ftp.ExplicitTlsProtocol))
                    {
                        (conversation as App.Ftp.ExplicitTlsProtocol).SetFileMode(new_mode, file);
                    }
                    else
                    {
                        throw new PelleTecCommandException() { error_message = "No connection type defined", error_code = -1 };
                    }
                    return "";
                }
                
                //get current directory
				old_path = conversation.GetCurrentDirectory();

                string file_path;
                string file_name;
                // When the path has no directory part, file_path is empty and the command works in
                // the current server directory.
                SeparatePath(file, out file_path, out file_name);
                if (file_path.Length > 0) 
                {
                    conversation.ChangeDirectory(file_path);    
                }
                
                // A wildcard that matches nothing only produces a message, so the command still
                // returns success.
                if (!ChModAux(new_mode, file_name, subdirs))
                {
                    if (DoesFilenameContainWildcards(file_name))
                    {
						ShowMessage("No files to change mode: " + file_name + " (server)", Script.MessageStyle.nextline, null);
                    }
                    else
                    {
						throw new PelleTecCommandException() { error_message = mode + " " + file_name + ": No such file or directory (server)", error_code = -1 };
                    }
                }

                // The directory is restored only if it was changed above.
                if (file_path.Length > 0) 
                {
					ShowMessage("Returning to the original directory: " + old_path, Script.MessageStyle.nextline, null);
                    conversation.ChangeDirectory(old_path);
                }

                return "";                
            }
            catch (Exception exc)
            {
                
                // Best-effort restore; a failure here is swallowed so that the original exception
                // is the one reported.
                try
                {
					if (old_path.Length > 0)
                    {
						conversation.ChangeDirectory(old_path);
                    }
                }
                catch { }
                return ExceptionHandler(exc, "Sending of modes of the file(s) failed.");
            }
        }

        /// <summary>
        /// Change mode - the main part of the algorithm
        /// </summary>
        /// <param name="mode">Mode</param>
        /// <param name="wildcard_exp_or_filename">Wildcard expression or filename of the file</param>
        /// <param name="subdirs">Subdirs</param>
        /// <returns>True if matching item found otherwise false</returns>
        protected bool ChModAux(long mode, string wildcard_exp_or_filename, bool subdirs)
        {
            // Set when any item at this level or below has its mode changed.
            bool found = false;
            try
            {
                // A name holding a wildcard is handled as a wildcard expression. Otherwise it is a
                // single name and nothing is recursed.
                if (DoesFilenameContainWildcards(wildcard_exp_or_filename))   //wildcard expression
                {
                    string wildcard_expression = wildcard_exp_or_filename;

                    //Step 1 - change mode of the items that match
					string old_path = conversation.GetCurrentDirectory();
					// ListFiles is given the wildcard expression and is run in the current server
					// directory, which the recursion below moves from level to level.
					foreach (string item in conversation.ListFiles(wildcard_expression))
					{
                        string file_path = conversation.GetCurrentDirectory();
                        // Items on the exclusion list are skipped and do not count as found.
                        if (!exclusionFilter.DoesFileMatchDownloadExclusionList(file_path, item))
                        {
                            ShowMessage("File:" + file_path + "/" + item + "...", Script.MessageStyle.no_nextline, null);
                            if (conversation.GetType() == typeof(App.Ftp.FtpClientAdapter))
                            {
                                (conversation as App.Ftp.FtpClientAdapter).SetFileMode(mode, item);
                            }
                            else if (conversation.GetType() == typeof(App.Ftp.SftpClient))
                            {
                                (conversation as App.Ftp.SftpClient).SetFileMode(mode, item);
                            }
                            else if (conversation.GetType() == typeof(App.Ftp.ExplicitTlsProtocol))
                            {
                                (conversation as App.Ftp.ExplicitTlsProtocol).SetFileMode(mode, item);
                            }
                            else
                            {
                                throw new PelleTecCommandException() { error_message = "No connection type defined", error_code = -1 };
                            }
                            found = true;
                        }
					}

                    //Step 2
                    if (subdirs)
                    {
                        // Each subdirectory is entered, processed with the same expression and
                        // left with "..", so the current directory is the same after each pass. If
                        // a nested call throws, the ".." step is skipped, and ChMod's catch then
                        // restores the saved directory. The |= keeps found true once any level
                        // matched.
                        foreach (string subdir in conversation.ListDirectories(""))
                        {
                            conversation.ChangeDirectory(subdir);
                            found |= ChModAux(mode, wildcard_exp_or_filename, subdirs);
                            conversation.ChangeDirectory("..");
                        }
                    }
                }
                else    //concrete file
                {
                    // A name without wildcards is passed straight to SetFileMode without listing,
                    // and the method returns true for it.
                    if (conversation.GetType() == typeof(App.Ftp.FtpClientAdapter))
                    {
                        (conversation as App.Ftp.FtpClientAdapter).SetFileMode(mode, wildcard_exp_or_filename);
                    }
                    else if (conversation.GetType() == typeof(App.Ftp.SftpClient))
                    {
                        (conversation as App.Ftp.SftpClient).SetFileMode(mode, wildcard_exp_or_filename);
                    }
                    else if (conversation.GetType() == typeof(App.Ftp.ExplicitTlsProtocol))
                    {
                        (conversation as App.Ftp.ExplicitTlsProtocol).SetFileMode(mode, wildcard_exp_or_filename);
                    }
                    else
                    {
                        throw new PelleTecCommandException() { error_message = "No connection type defined", error_code = -1 };
                    }
                    return true;
                }
                return found;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Delete a file
        /// </summary>
        /// <param name="file">File</param>
        /// <returns>Empty string if ok, otherwise error string</returns>
        protected string DeleteFile(string file)
        {
			// Stays empty until the working directory is read, so the catch only restores a
			// directory that was saved.
			string old_path = "";

			try
            { 
					ShowMessage("DELETEFILE \"" + file + "\"", Script.MessageStyle.no_nextline_with_num, null);

					if (!conversation.IsConnectionAlive())
					{
						throw new PelleTecCommandException() { error_message = "Not connected", error_code = -1 };
					}

					//Get current work directory
					old_path = conversation.GetCurrentDirectory();
					
					//Change directory to the directory of the file
					string file_path;
					string file_name;
					SeparatePath(file, out file_path, out file_name);
					if (file_path.Length > 0) 
					{
						conversation.ChangeDirectory(file_path);
					}

					//Get current work directory
					string dir_path = conversation.GetCurrentDirectory();

					if (!DoesFilenameContainWildcards(file_name))
					{
						// An excluded single name is only reported and is left on the server.
						if (exclusionFilter.DoesFileMatchDownloadExclusionList(dir_path, file_name))
						{
							ShowMessage(dir_path + "/" + file_name + " is ignored", Script.MessageStyle.no_nextline_with_num, null);
						}
						else
						{
						conversation.DeleteFile(file_name);
                        ShowMessageFileOrFolderAction("DELETEFILE", "", dir_path + file_name, true, 0);
                        }
					}
					else //file_name is a wildcard expression
					{
						// Each match is checked against the exclusion list: excluded files are
						// reported as ignored, and the rest are logged and then deleted one by
						// one.
						List<string> matchingFiles = conversation.ListFiles(file_name);
						foreach (string matchFile in matchingFiles)
						{
							// Wildcard matches are checked with the resolved dir_path, as a single
							// name is.
							if (exclusionFilter.DoesFileMatchDownloadExclusionList(dir_path, matchFile))
							{
                            ShowMessageFileOrFolderAction("DELETEFILE", " is ignored", dir_path + matchFile, true, 0);
                            }
                             else   
								{
                                ShowMessageFileOrFolderAction("DELETEFILE", "", dir_path + matchFile, true, 0);
                                conversation.DeleteFile(matchFile);
							}
						}

						// No matches is reported as a message, not as an error, so the command
						// still returns an empty string.
						if (matchingFiles.Count == 0)
						{
							ShowMessage("No such file(s) to delete: " + file_name, Script.MessageStyle.no_nextline_with_num, null);
						}

					}

					//end
					conversation.ChangeDirectory(old_path);
					// The saved directory was restored just above, whether or not the file path
					// held a directory part.
					return "";
            }
			catch (Exception exc)
            {
                
                // Best-effort restore; its own failure is ignored so that ExceptionHandler reports
                // the original error.
                try
                {
					if (old_path.Length > 0)
                    {
						conversation.ChangeDirectory(old_path);
                    }
                }
                catch { }
                return ExceptionHandler(exc, "Deleting of the file(s) failed.");
            }
			}

        /// <summary>
        /// Get the file size
        /// </summary>
        /// <param name="location">Location</param>
        /// <param name="path">Path to the file</param>
        /// <returns>File size if successfull, otherwise error string</returns>
        protected string GetFileSize(Location location, string path)
        {
            //Output - Start
            if (location == Location.local)
            {
                // The log line is labelled local or server so the two kinds of lookup can be told
                // apart in the output.
                ShowMessage("GETFILESIZE local=\"" + path + "\"", Script.MessageStyle.no_nextline_with_num, null);
            }
            else
            {
            ShowMessage("GETFILESIZE server=\"" + path + "\"", Script.MessageStyle.no_nextline_with_num, null);
            }

            //Algorithm
            if (location == Location.local)
            {
                try
                {
					// A missing local file raises a command exception, which the catch below turns
					// into an error string instead of a size.
					if (!System.IO.File.Exists(path))
                    {
						throw new PelleTecCommandException() { error_message = path + " (local): No such file", error_code = -1 };
                    }
                    System.IO.FileInfo file_info = new System.IO.FileInfo(path);
                    ShowMessage("The file has " + file_info.Length + " Bytes", Script.MessageStyle.no_nextline_with_num, null);
                    // The size comes from FileInfo.Length in bytes and is returned as decimal
                    // text, for example a 1024-byte file gives "1024".
                    return file_info.Length.ToString();
                }
                catch (Exception exc)
                {
					return ExceptionHandler(exc, "Getting the size of the file failed.");
                }
            }
            else
            {
				// Set only when the directory is changed, so the catch restores nothing when the
				// path had no directory part.
				string old_path = "";

                try
                {
					if (!conversation.IsConnectionAlive())
					{
						throw new PelleTecCommandException() { error_message = "Not connected", error_code = -1 };
					}					
			
					string full_path;
					string file_name;
					// A path like "dir/a.txt" yields a directory to change into, while a bare name
					// keeps the current directory and skips the save and restore.
					SeparatePath(path, out full_path, out file_name);
					
					//Get current work directory and change directory if necessary
					if (full_path.Length > 0) 
					{
						old_path = conversation.GetCurrentDirectory();
						conversation.ChangeDirectory(full_path);
					}

					//get file size
					long file_size = conversation.GetFileSize(file_name);

					//Get back to the old directory
					if (full_path.Length > 0) 
					{
						// Restores the directory before the result is logged; if the size lookup
						// threw, the catch block does this instead.
						conversation.ChangeDirectory(old_path);
					}

					//end
                
					ShowMessage("The file has " + file_size + " Bytes", Script.MessageStyle.no_nextline_with_num, null);
                    // On success the remote size is returned as text, for example 2048 bytes gives
                    // "2048".
                    return file_size.ToString();
                }
                catch (Exception exc)
                {
                    
                    try
                    {
						if (old_path.Length > 0)
                        {
							conversation.ChangeDirectory(old_path);
                        }
                    }
                    catch { }
                    return ExceptionHandler(exc, "Getting the size of the file failed.");
                }
            }
        }
        #endregion
    }
}
