/*
 * Wraps one Rebex FTP session behind the FtpConnection base contract, so callers can connect, move
 * files, manage directories and read remote metadata through one object. The constructor
 * configures the shared Ftp instance and hooks its events. Connect opens and logs in that session,
 * and each file or directory operation first checks that it is still connected. Failures in most
 * operations are turned into FileStoreException by ToFileStoreException, with numeric codes
 * grouped by source. Transfer progress reaches the inherited progress callback through a throttled
 * event handler, and sent commands and server replies reach the inherited log callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rebex;
using Rebex.Net;
using System.IO;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.ComponentModel.Design;

namespace App
{
    /// <summary>
    /// FTP-backed implementation of the FtpConnection members; the log callback, progress callback
    /// and default port it uses are inherited, not declared here.
    /// </summary>
    class FtpFileStore : FtpConnection
    {
        /// <summary>
        /// The single session shared by every method; settings changed on it (timeout, passive,
        /// speed, transfer mode and type) carry over to all later calls on this instance.
        /// </summary>
        private Rebex.Net.Ftp ftp;
        protected string baseDirectory = "";

        /// <summary>
        /// Chosen by callers of SetTransferType: Default selects ASCII transfers and Binary selects
        /// binary ones.
        /// </summary>
        public enum TransferKind
        {
            Default,
            Binary
        }

        private string hostName = "";
        private string anonymousUser = "";
        private string anonymousPassword = "";
        /// <summary>
        /// Written by GetCurrentDirectory and ChangeDirectory so the last known remote path is kept
        /// on the instance.
        /// </summary>
        private string currentDirectory = "";
        private bool passiveMode = true;

        /// <summary>
        /// Each instance gets its own session with a 45 s timeout, passive data connections and
        /// large buffers; its handlers are attached once here, so none of them are ever attached
        /// twice.
        /// </summary>
        public FtpFileStore()
        {
            // Sets the library's license key from the string table before any Ftp object is
            // created.
            Rebex.Licensing.Key = EncodedStringTable.ReadString(46098);
            ftp = new Rebex.Net.Ftp();
            ftp.Settings.UseLargeBuffers = true;
            ftp.Timeout = 45000;
            ftp.Passive = true;
            ftp.ProblemDetected += OnProblemDetected;
            ftp.Traversing += OnTraversing;
            ftp.TransferProgressChanged += OnTransferProgressChanged;
            ftp.ResponseRead += OnResponseRead;
            ftp.CommandSent += OnCommandSent;
        }

        /// <summary>
        /// Every command the session sends is passed to the log callback, behind a prefix from the
        /// string table; with no callback set, nothing is logged.
        /// </summary>
        private void OnCommandSent(object sender, Rebex.Net.FtpCommandSentEventArgs e)
        {
            if (m_LogCallBack != null) { m_LogCallBack(EncodedStringTable.ReadString(45110) + e.Command); }
        }

        /// <summary>
        /// Mirrors OnCommandSent for server replies, so the log shows commands and responses
        /// interleaved in the order they happened.
        /// </summary>
        private void OnResponseRead(object sender, Rebex.Net.FtpResponseReadEventArgs e)
        {
            if (m_LogCallBack != null) { m_LogCallBack(EncodedStringTable.ReadString(45135) + e.Response); }
        }

        /// <summary>
        /// Always returns true on success; every failure, including the credential check below,
        /// leaves by an exception. ConnectionMode must be set before this call, because it picks
        /// the SSL mode used for the default port.
        /// </summary>
        public override bool Connect(string host, string username, string password, string hostkey = null)
        {
            try
            {
                hostName = host;
                // An open session is closed first, so calling Connect again reconnects rather than
                // failing on the library's already-connected state.
                if (ftp.IsConnected == true)
                { ftp.Disconnect(); }
                switch (ConnectionMode)
                {
                    case SecureMode.Implicit:
                        ftp.Connect(host, m_defaultPort, Rebex.Net.SslMode.Implicit); break;
                    case SecureMode.Explicit:
                        {
                            ftp.Connect(host, m_defaultPort, Rebex.Net.SslMode.Explicit);
                            break;
                        }
                    case SecureMode.None:
                        {
                            ftp.Connect(host, m_defaultPort, Rebex.Net.SslMode.Explicit);
                            break;
                        }
                }
                // Credentials are all or nothing: both given means a normal login, both null means
                // the anonymous login pair from the string table, and exactly one null is rejected
                // with code 18001.
                if (username != null && password != null)
                {
                    ftp.Login(username, password);
                }
                else if (username == null && password == null)
                {
                    anonymousUser = EncodedStringTable.ReadString(45160);
                    anonymousPassword = EncodedStringTable.ReadString(45179);
                    ftp.Login(anonymousUser, anonymousPassword);
                }
                else
                {
                    // This exception is caught just below; ToFileStoreException hands the same
                    // instance back unchanged, so code 18001 reaches the caller.
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45224) };
                }
            }
            catch (Exception e)
            {
                throw ToFileStoreException(e);
            }

            return true;
        }

        public override void Disconnect()
        {
            try
            {
                // Disconnecting a session that is not connected is treated as an error (18001),
                // not as a no-op.
                if (ftp.IsConnected == false)
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45360) };
                ftp.Disconnect();
            }
            catch (Exception ex)
            {
                throw ToFileStoreException(ex);
            }
        }

        /// <summary>
        /// Sends a command taken from the string table and waits for a reply, so a dead link is
        /// found by trying it, not just by reading the flag. Any exception, including a timeout, is
        /// reported as false instead of being thrown.
        /// </summary>
        public override Boolean IsConnectionAlive()
        {
            try
            {
                if (ftp.IsConnected)
                {
                    ftp.SendCommand(EncodedStringTable.ReadString(45483));
                    ftp.ReadResponse();
                    return ftp.IsConnected;
                }
                return false;
            }
            catch
            {
                return false;
            }

        }

        public override void SetTimeout(Int32 seconds)
        {
            // Converts seconds to the milliseconds the library expects; for example 30 becomes
            // 30000. Zero also gives 0, the same value the negative branch sets.
            if (seconds < 0)   /* never timeout */
                ftp.Timeout = 0;
            else
                ftp.Timeout = seconds * 1000;
        }

        /// <summary>
        /// remoteFile must be a bare, non-empty name without '/', so it always refers to the
        /// current remote directory. A null localFile saves the download under that same name,
        /// relative to the process's working directory.
        /// </summary>
        public override void DownloadFile(string remoteFile, string localFile = null, DateTime? modifiedTime = null)
        {
            try
            {
                if (ftp.IsConnected == false)
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
                if (remoteFile.Length == 0)
                    throw new FileStoreException() { ErrorCode = 18002, ErrorMessage = EncodedStringTable.ReadString(45549) };
                if (remoteFile.IndexOf('/') != -1)
                    throw new FileStoreException() { ErrorCode = 18003, ErrorMessage = EncodedStringTable.ReadString(45549) };

                if (localFile == null)
                {
                    ftp.GetFile(remoteFile, remoteFile);
                }
                else
                {
                    ftp.GetFile(remoteFile, localFile);
                }
                // From here on, localFile names the file that was actually written, so the
                // timestamps below go to the right file.
                if (localFile == null) { localFile = remoteFile; }
                try
                {
                    // The local copy gets both its last-write and creation times set to the given
                    // value. A failure here is ignored, so a finished download is never reported
                    // as failed only because its timestamps could not be set.
                    if (modifiedTime != null && modifiedTime.HasValue)
                    {
                        File.SetLastWriteTime(localFile, modifiedTime.Value);
                        File.SetCreationTime(localFile, modifiedTime.Value);
                    }
                }
                catch
                {
                    /* ignore date set failure */
                }
            }
            catch (Exception ex)
            {
                // On failure the progress callback receives (-1, -1, 0), and the finally block
                // then also sends (-1, -1, -1). A failed call therefore reports twice, while a
                // successful one reports only the final signal.
                if (report_file_transfer_progress_callback != null) { report_file_transfer_progress_callback(-1, -1, 0); }
                throw ToFileStoreException(ex);
            }
            finally
            {
                if (report_file_transfer_progress_callback != null) { report_file_transfer_progress_callback(-1, -1, -1); }
            }
        }

        /// <summary>
        /// The remote name falls back to localFile when it is null or only whitespace;
        /// UploadFile("a.txt", "  ") stores a.txt as a.txt. Both names must be bare names with
        /// neither '/' nor '\\', so the local file is looked up in the process's working directory.
        /// </summary>
        public override void UploadFile(string localFile, string remoteFile = null, DateTime? modifiedTime = null)
        {
            try
            {
                String fileToUpload = (remoteFile != null && remoteFile.Trim().Length > 0 ? remoteFile : localFile);
                if (ftp.IsConnected == false)
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
                if (fileToUpload.Trim().Length == 0 || localFile.Trim().Length == 0)
                    throw new FileStoreException() { ErrorCode = 18002, ErrorMessage = EncodedStringTable.ReadString(45624) };
                if (fileToUpload.IndexOf('/') != -1 || localFile.IndexOf('/') != -1)
                    throw new FileStoreException() { ErrorCode = 18003, ErrorMessage = EncodedStringTable.ReadString(45695) };
                if (fileToUpload.IndexOf('\\') != -1 || localFile.IndexOf('\\') != -1)
                    throw new FileStoreException() { ErrorCode = 18003, ErrorMessage = EncodedStringTable.ReadString(45829) };
                // The local file is checked before any transfer starts; if it is missing, the
                // error is 18005 and its message includes the local path.
                if (File.Exists(localFile) == false) { throw new FileStoreException() { ErrorCode = 18005, ErrorMessage = EncodedStringTable.ReadString(45963) + localFile + EncodedStringTable.ReadString(45994) }; }


                ftp.PutFile(localFile, fileToUpload);

                try
                {
                    // Setting the remote timestamp depends on the server allowing it. Failures are
                    // ignored, so the upload still counts as successful.
                    if (modifiedTime != null && modifiedTime.HasValue)
                    {
                        if (modifiedTime.HasValue)
                        {
                            ftp.SetFileDateTime(fileToUpload, modifiedTime.Value);
                        }
                    }
                }
                catch
                {
                    /* do nothing */
                }
            }
            catch (Exception ex)
            {
                if (report_file_transfer_progress_callback != null) { report_file_transfer_progress_callback(-1, -1, 0); }
                throw ToFileStoreException(ex);
            }
            finally
            {
                if (report_file_transfer_progress_callback != null) { report_file_transfer_progress_callback(-1, -1, -1); }
            }
        }


        /// <summary>
        /// One limit covers both directions; the library's own checks on the value surface through
        /// ToFileStoreException.
        /// </summary>
        public override void SetSpeedLimit(int bytesPerSecond)
        {
            try
            {
                ftp.MaxUploadSpeed = bytesPerSecond;
                ftp.MaxDownloadSpeed = bytesPerSecond;
            }
            catch (Exception ex)
            {
                throw ToFileStoreException(ex);
            }
        }

        /// <summary>
        /// Only the current remote directory is listed, and only entries that are files count,
        /// compared with string.Equals, which is ordinal and case-sensitive. A directory with the
        /// requested name gives false.
        /// </summary>
        public override bool FileExists(string remoteFile)
        {
            try
            {
                if (ftp.IsConnected == false)
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
                if (remoteFile.Length == 0)
                    throw new FileStoreException() { ErrorCode = 18002, ErrorMessage = EncodedStringTable.ReadString(46027) };

                if (remoteFile.IndexOf('/') != -1)
                    throw new FileStoreException() { ErrorCode = 18003, ErrorMessage = EncodedStringTable.ReadString(46027) };
                if (remoteFile.IndexOf('\\') != -1)
                    throw new FileStoreException() { ErrorCode = 18003, ErrorMessage = EncodedStringTable.ReadString(45624) };

                foreach (var file in ftp.GetList())
                {
                    if (file.IsFile == true)
                    {
                        if (file.Name.Equals(remoteFile) == true)
                        { return true; }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                // Sends the same failure and end signals to the progress callback as the transfer
                // methods do, even though no file is transferred here.
                if (report_file_transfer_progress_callback != null) { report_file_transfer_progress_callback(-1, -1, 0); }
                throw ToFileStoreException(ex);
            }
            finally
            {
                if (report_file_transfer_progress_callback != null) { report_file_transfer_progress_callback(-1, -1, -1); }
            }
        }

        public override void DeleteFile(string fileName)
        {
            try
            {
                if (ftp.IsConnected == false)
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
                ftp.DeleteFile(fileName);
            }
            catch (Exception ex)
            {
                throw ToFileStoreException(ex);
            }
        }

        /// <summary>
        /// Returns the size the server reports for fileName. The initial 0 is never returned on
        /// failure, because the catch always throws.
        /// </summary>
        public override long GetFileSize(string fileName)
        {
            long result = 0;
            try
            {
                if (ftp.IsConnected == false)
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
                result = ftp.GetFileLength(fileName);
            }
            catch (Exception ex)
            {
                throw ToFileStoreException(ex);
            }
            return result;
        }

        public override void RenameFile(string oldName, string newName)
        {
            try
            {
                if (ftp.IsConnected == false)
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
                ftp.Rename(oldName, newName);
            }
            catch (Exception ex)
            {
                throw ToFileStoreException(ex);
            }
        }

        public override DateTime GetFileModifiedTime(string fileName)
        {
            try
            {
                if (ftp.IsConnected == false)
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
                // The timestamp comes straight from the library, with no conversion in this
                // method.
                return ftp.GetFileDateTime(fileName);
            }
            catch (Exception ex)
            {
                throw ToFileStoreException(ex);
            }
        }

        public override void SetFileModifiedTime(string fileName, DateTime modifiedTime)
        {
            try
            {
                if (ftp.IsConnected == false)
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
                ftp.SetFileDateTime(fileName, modifiedTime);
            }
            catch (Exception ex)
            {
                throw ToFileStoreException(ex);
            }
        }


        /// <summary>
        /// A null or empty pattern returns every file in the current remote directory. Otherwise
        /// each name is filtered with ExclusionList.WildcardMatch, and directories are always left
        /// out.
        /// </summary>
        public override List<string> ListFiles(string pattern = "")
        {
            try
            {
                if (ftp.IsConnected == false)
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
                List<string> result = new List<string>();

                foreach (var file in ftp.GetList())
                {
                    if (file.IsFile == true)
                    {
                        if (pattern == null || pattern.Length <= 0 || PelleTec.Logic.Script.ExclusionList.WildcardMatch(file.Name, pattern, false) == true)
                        {
                            result.Add(file.Name);
                        }
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                throw ToFileStoreException(ex);
            }
        }


        public override string GetCurrentDirectory()
        {
            try
            {
                if (ftp.IsConnected == false)
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
                // Empty text from the server would make Last() throw; that exception is converted
                // like any other.
                string directory = ftp.GetCurrentDirectory();
                // A path that does not end in '/' gets a suffix from the string table. The
                // normalized value is cached and returned.
                if (directory.Last() != '/') { directory = directory + EncodedStringTable.ReadString(12559); }

                currentDirectory = directory;
                return directory;
            }
            catch (Exception ex)
            {
                throw ToFileStoreException(ex);
            }
        }


        public override void ChangeDirectory(string directory)
        {
            try
            {
                if (ftp.IsConnected == false)
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
                ftp.ChangeDirectory(directory);
                // The cache holds the path exactly as the server returns it, without the suffix
                // that GetCurrentDirectory adds.
                currentDirectory = ftp.GetCurrentDirectory();
            }
            catch (Exception ex)
            {
                throw ToFileStoreException(ex);
            }
        }

        public override void CreateDirectory(string directory)
        {
            try
            {
                if (ftp.IsConnected == false)
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
                ftp.CreateDirectory(directory);
            }
            catch (Exception ex)
            {
                throw ToFileStoreException(ex);
            }
        }

        public override void RemoveDirectory(string directory)
        {
            try
            {
                if (ftp.IsConnected == false)
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
                ftp.RemoveDirectory(directory);
            }
            catch (Exception ex)
            {
                throw ToFileStoreException(ex);
            }
        }


        /// <summary>
        /// Unlike FileExists, this asks the library directly instead of scanning a listing, so
        /// directory may be a path and not only a bare name.
        /// </summary>
        public override bool DirectoryExists(string directory)
        {
            try
            {
                if (ftp.IsConnected == false)
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
                return ftp.DirectoryExists(directory);
            }
            catch (Exception ex)
            {
                throw ToFileStoreException(ex);
            }
        }


        /// <summary>
        /// Mirrors ListFiles for directories: a null or empty pattern keeps every directory, and
        /// non-matching names are skipped with continue.
        /// </summary>
        public override List<string> ListDirectories(string pattern = "")
        {
            try
            {
                if (ftp.IsConnected == false)
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
                List<string> result = new List<string>();

                foreach (var dir in ftp.GetList())
                {
                    if (dir.IsDirectory == true)
                    {
                        if (pattern != null && pattern.Length > 0)
                        {
                            if (PelleTec.Logic.Script.ExclusionList.WildcardMatch(dir.Name, pattern, false) == false)
                            { continue; }
                        }
                        result.Add(dir.Name);
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                throw ToFileStoreException(ex);
            }
        }


        /// <summary>
        /// Returns only the numeric reply code as text, for example "200". A failure reply is
        /// returned as its code rather than thrown, so callers must inspect it.
        /// </summary>
        public string SendRawCommand(string command)
        {
            try
            {
                if (ftp.IsConnected == false)
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };

                ftp.SendCommand(command);
                return ftp.ReadResponse().Code.ToString();
            }
            catch (Exception ex)
            {
                throw ToFileStoreException(ex);
            }
        }

        /// <summary>
        /// CHMOD's call on this store: SITE CHMOD with the mode's digits (644).
        /// </summary>
        public void SetFileMode(long mode, string fileName)
        {
            try
            {
                if (ftp.IsConnected == false)
                    throw new FileStoreException() { ErrorCode = 18001, ErrorMessage = EncodedStringTable.ReadString(45492) };
                // The mode is written as a decimal long, so the caller must pass the digits
                // already in the form the server expects.
                ftp.SendCommand("SITE CHMOD " + mode + " " + fileName);
                FtpResponse response = ftp.ReadResponse();
                // Any reply outside the 2xx class fails. For example, 550 gives 550 / 100 = 5, so
                // the error code is 17000 + 550 = 17550 and the message is the server's reply
                // description.
                if (response.Code / 100 != 2)
                    throw new FileStoreException() { ErrorCode = 17000 + response.Code, ErrorMessage = response.Description };
            }
            catch (Exception ex)
            {
                throw ToFileStoreException(ex);
            }
        }

        /// <summary>
        /// Updates the live session at once and keeps the choice in passiveMode; the constructor's
        /// default is passive.
        /// </summary>
        public void SetPassiveMode(bool passive)
        {
            ftp.Passive = passive;
            passiveMode = passive;
        }


        /// <summary>
        /// The checks compare exact runtime types with GetType, so subclasses of the listed types
        /// fall through to the last case. Resulting ranges: 17000 plus the FTP reply code, 16000
        /// plus the session status, or the Win32 code (0 when none is found). FileStoreException
        /// instances are returned unchanged, so codes such as 18001 survive.
        /// </summary>
        private FileStoreException ToFileStoreException(System.Exception ex)
        {
            if (ex.GetType() == typeof(FileStoreException)) { return ex as FileStoreException; }

            if (ex.GetType() == typeof(Rebex.Net.FtpException) && (ex as Rebex.Net.FtpException).ProtocolCode != null)
            {
                FtpException ftpEx = ex as FtpException;
                FileStoreException protocolError = new FileStoreException();
                if (ftpEx.ProtocolCode == null) { protocolError.ErrorCode = GetWin32ErrorCode(ftpEx); }
                else
                {
                    // A reply code of "550" becomes 17550. If parsing fails, TryParse leaves 0, so
                    // the code becomes 17000.
                    Int32.TryParse(ftpEx.ProtocolCode, out protocolError.ErrorCode);
                    protocolError.ErrorCode = protocolError.ErrorCode + 17000;
                }
                protocolError.ErrorMessage = ftpEx.ProtocolMessage;
                return protocolError;
            }


            if (ex.GetType() == typeof(Rebex.Net.FtpException) && (ex as Rebex.Net.FtpException).ProtocolCode == null && (ex as Rebex.Net.NetworkSessionException).Status != Rebex.Net.NetworkSessionExceptionStatus.Success)
            {
                NetworkSessionException cex = ex as NetworkSessionException;
                // Network failures without an FTP reply map to 16000 plus the numeric status
                // value, keeping them apart from the protocol range.
                return new FileStoreException() { ErrorCode = 16000 + (int)cex.Status, ErrorMessage = cex.Message };
            }

            if (ex.GetType() == typeof(Rebex.Net.FtpException) && (ex as Rebex.Net.FtpException).ProtocolCode == null && (ex as Rebex.Net.NetworkSessionException).Status == Rebex.Net.NetworkSessionExceptionStatus.Success)
            {
                NetworkSessionException cex = ex as NetworkSessionException;
                return new FileStoreException() { ErrorCode = GetWin32ErrorCode(ex), ErrorMessage = cex.Message };
            }

            if (ex.GetType() == typeof(Rebex.Net.NetworkSessionException) && (ex as Rebex.Net.NetworkSessionException).Status == Rebex.Net.NetworkSessionExceptionStatus.Success)
            {
                NetworkSessionException cex = ex as NetworkSessionException;
                return new FileStoreException() { ErrorCode = GetWin32ErrorCode(ex), ErrorMessage = cex.Message };
            }



            // Anything else keeps its own message, and its code comes from GetWin32ErrorCode.
            return new FileStoreException() { ErrorMessage = ex.Message, ErrorCode = GetWin32ErrorCode(ex) };
        }

        public enum SecureMode
        {
            None,
            Implicit,
            Explicit
        }

        /// <summary>
        /// Read only when Connect runs, so changing it afterwards has no effect until the next
        /// Connect; its default is Implicit.
        /// </summary>
        public SecureMode ConnectionMode = SecureMode.Implicit;

        /// <summary>
        /// Looks at the exception itself, then only one level of InnerException, and returns that
        /// Win32Exception's ErrorCode. Anything deeper, or no Win32Exception at all, gives 0.
        /// </summary>
        private Int32 GetWin32ErrorCode(System.Exception ex)
        {
            Int32 errorCode = 0;
            Win32Exception win32Exception = ex as Win32Exception;
            if (win32Exception == null) { win32Exception = ex.InnerException as Win32Exception; }
            if (win32Exception != null) { errorCode = win32Exception.ErrorCode; }
            return errorCode;
        }

        /// <summary>
        /// Together with progressInterval this throttles progress reports to roughly one every 500
        /// ms.
        /// </summary>
        private DateTime lastProgressUpdate = DateTime.Now;
        private TimeSpan progressInterval = new TimeSpan(0, 0, 0, 0, 500);

        /// <summary>
        /// An event with transferred equal to total and zero speed is dropped. The others are
        /// reported when more than 500 ms have passed since the last report, or when it is the
        /// first (0 bytes) or last (transferred equals total) event. With reports at t=0, events at
        /// 100 ms and 300 ms are skipped and one at 600 ms is sent.
        /// </summary>
        private void OnTransferProgressChanged(object sender, Rebex.Net.FtpTransferProgressChangedEventArgs e)
        {
            if (e.BytesTransferred == e.BytesTotal && e.BytesPerSecond == 0)
            { return; }
            if ((DateTime.Now - lastProgressUpdate > progressInterval || e.BytesTransferred == 0 || e.BytesTransferred == e.BytesTotal))
            {
                lastProgressUpdate = DateTime.Now;
                if (report_file_transfer_progress_callback != null) { report_file_transfer_progress_callback(e.BytesTransferred, e.BytesTotal, e.BytesPerSecond); }
            }
        }

        private void OnTraversing(object sender, Rebex.Net.FtpTraversingEventArgs e)
        {

        }

        private void OnProblemDetected(object sender, Rebex.Net.FtpProblemDetectedEventArgs e)
        {

        }

        /// <summary>
        /// True switches the session to zlib-compressed transfer mode and false to plain stream
        /// mode; this only helps if the server supports compression.
        /// </summary>
        public void SetTransferMode(bool compressed)
        {
            if (compressed == true) { ftp.TransferMode = FtpTransferMode.Zlib; } else { ftp.TransferMode = FtpTransferMode.Stream; }
        }

        /// <summary>
        /// Default maps to ASCII and Binary to binary. Any other value leaves the current transfer
        /// type unchanged.
        /// </summary>
        public void SetTransferType(FtpFileStore.TransferKind transferKind)
        {
            if (transferKind == FtpFileStore.TransferKind.Default) { ftp.TransferType = FtpTransferType.Ascii; }
            if (transferKind == FtpFileStore.TransferKind.Binary) { ftp.TransferType = FtpTransferType.Binary; }
        }
    }
}
