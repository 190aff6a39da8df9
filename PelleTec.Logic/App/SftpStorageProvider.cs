using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO;

namespace App
{
	/// <summary>
	/// Derives from FtpConnection and implements secure file transfer (SFTP) using Rebex Sftp.
	/// </summary>
	class SftpStorageProvider : FtpConnection
	{
        private Rebex.Net.SshPrivateKey privateKey;
        private Rebex.Net.Sftp sftp;

		protected string remoteRoot = string.Empty;
		private string host = string.Empty;
		private string userName = string.Empty;
		private string password = string.Empty;
		private string privateKeyPath = string.Empty;
        private string currentDirectory = string.Empty;

        /// <summary>
        /// The progress throttle starts from construction time.
        /// </summary>
        private DateTime lastProgressTime = DateTime.Now;
		private TimeSpan progressInterval = new TimeSpan(0, 0, 0, 0, 500);
		
		/// <summary>
		/// Initializes new instance of class SftpStorageProvider.
		/// </summary>
		public SftpStorageProvider()
		{
            // The library key is assigned before the Sftp object is created.
            Rebex.Licensing.Key = EncodedStringTable.ReadString(46098);
            sftp = new Rebex.Net.Sftp();
            sftp.Settings.UseLargeBuffers = true;
            // 45 seconds until SetTimeout is called.
            sftp.Timeout = 45000;
            // Remote file names are sent and read as UTF-8.
            sftp.Encoding = Encoding.UTF8;            
            sftp.ProblemDetected += OnProblemDetected;
            sftp.Traversing += OnTraversing;
            sftp.TransferProgressChanged += OnTransferProgressChanged;
            sftp.ResponseRead += OnResponseRead;
            sftp.CommandSent += OnCommandSent;
		}

        private void OnCommandSent(object sender, Rebex.Net.SftpCommandSentEventArgs e)
		{
			// Protocol traffic is logged only when a listener is attached. Commands and responses
			// carry different prefixes.
			if (m_LogCallBack != null)
			{
                m_LogCallBack(EncodedStringTable.ReadString(45110) + e.Command);
			}
		}

        private void OnResponseRead(object sender, Rebex.Net.SftpResponseReadEventArgs e)
		{
			if (m_LogCallBack != null)
			{
                m_LogCallBack(EncodedStringTable.ReadString(45135) + e.Response);
			}
		}
		#region overrides

		/// <summary>
		/// Connects using SSH protocol.
		/// </summary>
		/// <param name="host">The host to connect to.</param>
		/// <param name="userName">The login name.</param>
		/// <param name="password">The password.</param>
        /// <param name="privateKeyPath">SSH private key path</param>
        public override bool Connect(string host, string userName, string password, string privateKeyPath)
        {
            try
            {
				this.host = host;
				this.userName = userName;
				this.password = password;
				this.privateKeyPath = privateKeyPath;

                // Drops any live session first, so calling Connect again reconnects with the new
                // credentials.
                if (sftp.IsConnected)
                {
                    sftp.Disconnect();
                }
                sftp.Connect(host, m_defaultPort);
                if (userName == null)
                {
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(46246) };
                }

                // Only null selects a login branch, so an empty string counts as a supplied
                // password or key path. When both are supplied, both are presented at login.
                if (password != null && privateKeyPath == null)
                {
                    sftp.Login(userName, password);
                }
                else if (password == null && privateKeyPath != null)
                {
                    // No passphrase is passed when the key file is loaded.
                    Rebex.Net.SshPrivateKey key = new Rebex.Net.SshPrivateKey(privateKeyPath, null);
                    privateKey = key;
                    sftp.Login(userName, key);
                }
                else if (password != null && privateKeyPath != null)
                {
                    Rebex.Net.SshPrivateKey key = new Rebex.Net.SshPrivateKey(privateKeyPath, null);
                    privateKey = key;
                    sftp.Login(userName, password, key);
                }
                else if (password == null && privateKeyPath == null)
                {
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(46323) };
                }
			}
			catch (Exception ex)
			{
                // Every failure, including the FileStoreExceptions thrown above, leaves through
                // TranslateException, so callers never see a raw library exception.
                throw TranslateException(ex);
			}

			// Failures always throw, so the only return value is true.
			return true;
		}

		/// <summary>
		/// Terminate SSH session
		/// </summary>
		public override void Disconnect()
		{
			try
			{
                // Closing an already closed session raises code 18001, so Disconnect cannot be called
                // twice.
                if (!sftp.IsConnected)
				{
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45360) };
				}
                sftp.Disconnect();
            }
			catch (Exception ex)
			{
                throw TranslateException(ex);
			}
		}

        public override bool IsConnectionAlive()
        {
            try
            {
                // Any exception while asking for the state is reported as not connected.
                return sftp.IsConnected;
            }
            catch
            {
                return false;
            }
        }

		/// <summary>
		/// Sets command timeout
		/// </summary>
		/// <param name="seconds">Timeout in seconds</param>
		public override void SetTimeout(int seconds)
		{
			if (seconds < 0)
			{
                sftp.Timeout = 0;
				return;
			}
            // Seconds become milliseconds, for example 30 becomes 30000. Negative input maps to 0.
            // The product is an int, so it holds only up to 2,147,483 seconds.
            sftp.Timeout = seconds * 1000;
		}

		private bool IsAvailable()
		{
			return true;
		}
		
		/// <summary>
		/// Retrieves file from remote host(server)
		/// </summary>
		/// <param name="remoteFile">File on a remote host(server)</param>
		/// <param name="localFile">The name of file been retrieved</param>
        /// <param name="fileTime">Local file datetime to be set</param>
        public override void DownloadFile(string remoteFile, string localFile = null, DateTime? fileTime = null)
		{
			try
			{
                if (!sftp.IsConnected)
				{
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
				}
				if (remoteFile.Length == 0)
				{
                    throw new FileStoreException() { ErrorCode = 18002, ErrorMessage = EncodedStringTable.ReadString(45549) };
				}
				// Only a bare name in the remote current directory is accepted. Any '/' is
				// rejected with code 18003.
				if (remoteFile.IndexOf('/') != -1)
				{
					throw new FileStoreException() { ErrorCode = 18003, ErrorMessage = EncodedStringTable.ReadString(45549) };
				}

                // Without a local name, the file is copied into the process working directory, and
                // an existing local file is overwritten only if it is older. With a local name,
                // the file is written to that path.
                if(localFile == null)
                    sftp.Download(remoteFile, Directory.GetCurrentDirectory(), Rebex.IO.TraversalMode.NonRecursive, Rebex.IO.TransferMethod.Copy, Rebex.IO.ActionOnExistingFiles.OverwriteOlder);
                else
                    sftp.GetFile(remoteFile, localFile);
                
                // Timestamp errors are swallowed, so the download still counts as done when the
                // local times cannot be set.
                try
                {
                    if (fileTime.HasValue)
                    {
                        if(fileTime.HasValue)
                        {
                            // With no local name, the download lands under the remote name in the
                            // process working directory. The relative remote name then resolves to
                            // that same file.
                            string targetFile = localFile ?? remoteFile;
                            System.IO.File.SetLastWriteTime(targetFile, fileTime.Value);
                            System.IO.File.SetCreationTime(targetFile, fileTime.Value);                        
                        }                        
                    }
                }
                catch
                {

                }
			}
			catch (Exception ex)
			{
				if (report_file_transfer_progress_callback != null)
				{
                    // A failure reports (-1, -1, 0) and then the finally block reports (-1, -1,
                    // -1). A handler therefore sees two sentinel calls after an error and one
                    // after success.
                    report_file_transfer_progress_callback(-1L, -1L, 0L);
				}
                throw TranslateException(ex);
			}
			finally
			{
				// Runs on success and on failure, marking the end of the transfer with -1 in every
				// field.
				if (report_file_transfer_progress_callback != null)
				{
					report_file_transfer_progress_callback(-1L, -1L, -1L);
				}
			}
		}
#endregion overrides

		/// <summary>
		/// Writes file to remote host(server)
		/// </summary>
		/// <param name="localFile">File to be written to a remote host(server)</param>
		/// <param name="remoteFile">The name of file written on a remote host(server)</param>
		/// <param name="fileTime">Remote file datetime to be set</param>
		/// <returns>Void.</returns>
        public override void UploadFile(string localFile, string remoteFile = null, DateTime? fileTime = null)
		{
			try
			{
				// A null or whitespace remote name falls back to the local name, so the file keeps
				// its name on the server.
				var targetFile = (remoteFile == null || remoteFile.Trim().Length == 0 ? localFile : remoteFile);
                if (!sftp.IsConnected)
				{
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
				}

				if(targetFile.Trim().Length == 0 || localFile.Trim().Length == 0)
				{
					throw new FileStoreException() { ErrorCode = 18002, ErrorMessage = EncodedStringTable.ReadString(45624) };
				}

				// Both names must be bare names. The upload reads from the local working folder
				// and writes into the remote current directory, with no path part on either side.
				if(targetFile.IndexOf('/') != -1 || localFile.IndexOf('/') != -1)
				{
					throw new FileStoreException() { ErrorCode = 18003, ErrorMessage = EncodedStringTable.ReadString(45695) };
				}

				if(targetFile.IndexOf('\\') != -1 || localFile.IndexOf('\\') != -1)
				{
					throw new FileStoreException() { ErrorCode = 18003, ErrorMessage = EncodedStringTable.ReadString(45829) };
				}

				if(!System.IO.File.Exists(localFile))
				{
					// Code 18005 means the local source file does not exist.
					throw new FileStoreException() { ErrorCode = 18005, ErrorMessage = EncodedStringTable.ReadString(45963) + localFile + EncodedStringTable.ReadString(45994) };
				}

                sftp.PutFile(localFile, targetFile);

                // A failed remote timestamp is ignored. The file stays uploaded with the server's
                // own time.
                try
                {
                    if (fileTime.HasValue)
                    {
                        if(fileTime.HasValue)
                        {
                            sftp.SetFileDateTime(targetFile, fileTime.Value);                                                    
                        }                        
                    }
                }
                catch
                {

                }
			}
			catch (Exception ex)
			{
				if (report_file_transfer_progress_callback != null)
				{
                    report_file_transfer_progress_callback(-1L, -1L, 0L);
				}
                throw TranslateException(ex);
			}
			finally
			{
				if (report_file_transfer_progress_callback != null)
				{
					report_file_transfer_progress_callback(-1L, -1L, -1L);
				}
			}
		}


		/// <summary>
		/// Sets the maximum speed of simultaneous upload and download in Bps. Set to 0 for unlimited transfer rate.
		/// </summary>
		/// <param name="bytesPerSecond">Transfer rate limit in Bps</param>
		/// <returns>Void.</returns>
		public override void SetSpeedLimit(int bytesPerSecond)
		{
			try
			{
				// One limit covers both directions. Uploads and downloads are each capped at the
				// same rate, and 0 means unlimited.
				sftp.MaxUploadSpeed = bytesPerSecond;
				sftp.MaxDownloadSpeed = bytesPerSecond;
			}
			catch (Exception ex)
			{
                throw TranslateException(ex);
			}
		}

		/// <summary>
		/// Determines whether a specified file exists and is accessible to the user.
		/// </summary>
		/// <param name="fileName">File required to verify whether it exists and is accessible.</param>
		/// <returns>Returns true if the caller has the required permissions and path contains the name of an existing file; otherwise, false.</returns>
		public override bool FileExists(string fileName)
		{
			try
			{
                if (!sftp.IsConnected)
				{
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
				}
				// Error codes used here: 18001 not connected, 18002 empty name, 18003 path
				// separator in the name.
				if (fileName.Length == 0)
				{
					throw new FileStoreException() { ErrorCode = 18002, ErrorMessage = EncodedStringTable.ReadString(46027) };
				}
				if (fileName.IndexOf('/') != -1)
				{
					throw new FileStoreException() { ErrorCode = 18003, ErrorMessage = EncodedStringTable.ReadString(46027) };
				}
				if (fileName.IndexOf('\\') != -1)
				{
					throw new FileStoreException() { ErrorCode = 18003, ErrorMessage = EncodedStringTable.ReadString(45624) };
				}

                // Scans the current remote directory and compares names case-sensitively. A
                // directory with the given name gives false, and a failed listing throws instead
                // of returning false.
                foreach(var item in sftp.GetList())
                {
                    if(item.IsFile)
                        if(item.Name.Equals(fileName))
                            return true;
                }
                return false;
            }
			catch (Exception ex)
			{
				if (report_file_transfer_progress_callback != null)
				{
                    report_file_transfer_progress_callback(-1L, -1L, 0L);
				}
                throw TranslateException(ex);
			}
			finally
			{
				if (report_file_transfer_progress_callback != null)
				{
					report_file_transfer_progress_callback(-1L, -1L, -1L);
				}
			}
		}

		/// <summary>
		/// Deletes the specified file.
		/// </summary>
		/// <param name="fileName">The name of the file to be deleted.</param>
		/// <returns>Void.</returns>
		public override void DeleteFile(string fileName)
		{
			try
			{
                if (!sftp.IsConnected)
				{
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
				}
                sftp.DeleteFile(fileName);
			}
			catch (Exception ex)
			{
                throw TranslateException(ex);
			}
		}

		/// <summary>
		/// Get remote file size
		/// </summary>
		/// <param name="fileName">File from which file size is read</param>
		/// <returns>File size in bytes</returns>
		public override long GetFileSize(string fileName)
		{
			long size = 0L;
			try
			{
                if (!sftp.IsConnected)
				{
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
				}

                size = sftp.GetFileLength(fileName);
			}
			catch (Exception ex)
			{
                throw TranslateException(ex);
			}

			return size;
		}

		/// <summary>
		/// Rename/move file or directory on the remote host (server).
		/// </summary>
		/// <param name="oldName">Old name and path of the file or directory</param>
		/// <param name="newName">New name and path of the file or directory</param>
		/// <returns>Void.</returns>
		public override void RenameFile(string oldName, string newName)
		{
			try
			{
                if (!sftp.IsConnected)
				{
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
				}
                sftp.Rename(oldName, newName);
			}
			catch (Exception ex)
			{
                throw TranslateException(ex);
			}
		}

		/// <summary>
		/// Returns the date and time the specified file was last written to on the remote host (server).
		/// </summary>
		/// <param name="fileName">The name of the file for which to get the last write date and time information.</param>
		/// <returns>A System.DateTime structure set to the date and time that the specified file was last written to.</returns>
		public override DateTime GetFileModifiedTime(string fileName)
		{
			try
			{
                if (!sftp.IsConnected)
				{
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
				}
                return sftp.GetFileDateTime(fileName);
			}
			catch (Exception ex)
			{
                throw TranslateException(ex);
			}
		}

		/// <summary>
		/// Sets the date and time the specified file was last written to on the remote host (server).
		/// </summary>
		/// <param name="fileName">The name of the file for which to set the last write date and time information.</param>
		/// <param name="modifiedTime">The time the specified file was last written to on the remote host (server).</param>
		/// <returns>Void.</returns>
		public override void SetFileModifiedTime(string fileName, DateTime modifiedTime)
		{
			try
			{
                if (!sftp.IsConnected)
				{
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
				}
                sftp.SetFileDateTime(fileName, modifiedTime);
			}
			catch (Exception ex)
			{
                throw TranslateException(ex);
			}
		}

		/// <summary>
		/// Returns a list of files that are located in the current directory. This is similar to DIR command.
		/// </summary>
		/// <param name="mask">Only files matching the pattern will be returned as a result. Accepts wildcards characters: '*' (matches all) and '?' (matches one character in the filename)</param>
		/// <returns>List&lt;string&gt; of file names in the current working directory.</returns>
		public override List<string> ListFiles(string mask = "")
		{
			try
			{
                if (!sftp.IsConnected)
				{
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
				}
                List<string> names = new List<string>();

                foreach (var item in sftp.GetList())
                {
                    // Only regular files are listed. A null or empty mask returns every file, in
                    // the order the server lists them.
                    if (item.IsFile)
                        if (mask == null || mask.Length <= 0 || PelleTec.Logic.Script.ExclusionList.WildcardMatch(item.Name, mask, false))
                            names.Add(item.Name);
                }
				
				return names;
			}
			catch (Exception ex)
			{
                throw TranslateException(ex);
			}
		}

		/// <summary>
		/// Gets the current working directory on the remote host (server).
		/// </summary>
		/// <returns>Returns the path of current working directory as string.</returns>
		public override string GetCurrentDirectory()
		{
			try
			{
                if (!sftp.IsConnected)
				{
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
				}

                string directory = sftp.GetCurrentDirectory();
                
                // directory names end with '/'
                if (directory.Last() != '/')
                {
                    directory += EncodedStringTable.ReadString(12559);
                }

				// The cached value always ends with '/'.
				currentDirectory = directory;
				
				return directory;
			}
			catch (Exception ex)
			{
                throw TranslateException(ex);
			}
		}

		/// <summary>
		/// Changes the working directory on the remote host (server).
		/// </summary>
		/// <param name="directory">Requested working directory</param>
		/// <returns>Void.</returns>
		public override void ChangeDirectory(string directory)
		{
			try
			{
                if (!sftp.IsConnected)
				{
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
				}

                sftp.ChangeDirectory(directory);
                // Unlike GetCurrentDirectory, this caches the path exactly as the server returns
                // it, without an appended '/'.
                currentDirectory = sftp.GetCurrentDirectory();				
			}
			catch (Exception ex)
			{
                throw TranslateException(ex);
			}
		}

		/// <summary>
		/// Create directory on a remote host(server)
		/// </summary>
		/// <param name="directory">Directory to be created on a remote host(server)</param>
		public override void CreateDirectory(string directory)
		{
			try
			{
                if (!sftp.IsConnected)
				{
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
				}
                sftp.CreateDirectory(directory);
			}
			catch (Exception ex)
			{
                throw TranslateException(ex);
			}
		}
		
		/// <summary>
		/// Delete directory on a remote host(server)
		/// </summary>
		/// <param name="directory">Directory to be deleted on a remote host(server)</param>
		/// <returns>Void.</returns>
		public override void RemoveDirectory(string directory)
		{
			try
			{
                if (!sftp.IsConnected)
				{
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
				}
                sftp.RemoveDirectory(directory);
			}
			catch (Exception ex)
			{
                throw TranslateException(ex);
			}
		}
		
		/// <summary>
		/// Determines whether the specified directory exists.
		/// </summary>
		/// <param name="directory">Directory to be verified if exists on a remote host(server)</param>
		/// <returns>True if directory exists, otherwise false</returns>
		public override bool DirectoryExists(string directory)
		{
			try
			{
                if (!sftp.IsConnected)
				{
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
				}

                return sftp.DirectoryExists(directory);
			}
			catch (Exception ex)
			{
                throw TranslateException(ex);
			}
		}

		/// <summary>
		/// Returns a list of directories that are in the current directory on a remote host(server).
		/// </summary>
		/// <param name="mask">Only directories with the name matching the mask shall be returned.</param>
		/// <returns>List&lt;string&gt; of directories in the current working directory</returns>
		public override List<string> ListDirectories(string mask = "")
		{
			try
			{
                if (!sftp.IsConnected)
				{
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
				}
                List<string> names = new List<string>();

                foreach (var item in sftp.GetList())
                {
                    // Only directories are listed. A null or empty mask returns all of them.
                    if (item.IsDirectory)
                        if (mask == null || mask.Length <= 0 || PelleTec.Logic.Script.ExclusionList.WildcardMatch(item.Name, mask, false))
                            names.Add(item.Name);
                }
				
				return names;
			}
			catch (Exception ex)
			{
                throw TranslateException(ex);
			}
		}
		
		/// <summary>
        /// Not supported over SFTP; always fails.
        /// </summary>
        /// <param name="path">Requested path</param>
        public void RejectUnsupportedPath(string path)
        {
            // Thrown inside try so the error is translated like the others. The other unsupported
            // setters below throw FileStoreException directly.
            try
            {
                throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(46402) };
            }
            catch (Exception ex)
            {
                throw TranslateException(ex);
            }
        }

		/// <summary>
		/// CHMOD's call on this store: sets the file's permissions.
		/// </summary>
		/// <param name="mode">The mode, its digits as chmod writes them (644)</param>
		/// <param name="fileName">Name of the file or folder</param>
		public void SetFileMode(long mode, string fileName)
		{
			try
			{
                // The connection is checked first.
                if (!sftp.IsConnected)
				{
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
				}
                sftp.SetFileMode(fileName, (short)mode);
			}
			catch (Exception ex)
			{
                throw TranslateException(ex);
			}
		}

		/// <summary>
		/// Not supported over SFTP; always fails.
		/// </summary>
        public void SetUnsupportedReadOnly(bool value)
        {
            throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(46489) };
        }

		private int GetWin32ErrorCode(Exception e)
		{
			int errorCode = 0;
			// Looks at the exception itself and one inner level only. It returns 0 when neither is
			// a Win32Exception.
			System.ComponentModel.Win32Exception win32Exception = e as System.ComponentModel.Win32Exception;
            if (win32Exception == null)
                win32Exception = e.InnerException as System.ComponentModel.Win32Exception;
			if (win32Exception != null)
                errorCode = win32Exception.ErrorCode;
            return errorCode;
		}

        private void OnTransferProgressChanged(object sender, Rebex.Net.SftpTransferProgressChangedEventArgs e)
		{
            // A completion event that reports zero bytes per second is dropped entirely, so the
            // handler sees the final total only from an event that also carries a speed.
            if (e.BytesTransferred == e.BytesTotal && e.BytesPerSecond == 0)
            {
                return;
            }
            
			// Forwards at most one update per 500 ms, but the first (0 bytes) and the last (all
			// bytes) always pass. For example, events at 0, 100, 300 and 600 ms forward at 0 and
			// 600 only. The test is strictly greater, so an event exactly 500 ms later is held
			// back.
			if(DateTime.Now - lastProgressTime > progressInterval || e.BytesTransferred == 0 || e.BytesTransferred == e.BytesTotal)
			{
				// The clock restarts only when an update is forwarded, so suppressed events do not
				// push the next one further out.
				lastProgressTime = DateTime.Now;
				if (report_file_transfer_progress_callback != null)
				{
					report_file_transfer_progress_callback(e.BytesTransferred, e.BytesTotal, e.BytesPerSecond);
				}
			}
		}

        private void OnTraversing(object sender, Rebex.Net.SftpTraversingEventArgs e)
        {
            
        }

        private void OnProblemDetected(object sender, Rebex.Net.SftpProblemDetectedEventArgs e)
        {
            
        }

        /// <summary>
        /// Not supported over SFTP; always fails.
        /// </summary>
        /// <param name="value">bool</param>
        public void SetUnsupportedFlag(bool value)
        {
            throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(46637) };
        }

		/// <summary>
		/// Not supported over SFTP; always fails.
		/// </summary>
		public void SetUnsupportedMode(StorageProviderMode mode)
		{
            throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(46698) };
        }

		/// <summary>
		/// Parameter type of SetUnsupportedMode, which rejects every value.
		/// </summary>
		public enum StorageProviderMode
		{
			Primary = 0,
			Secondary = 1,
		}
	}
}
