/*
 * Adapts a single Rebex FTP client to the ConversationHost interface, turning each remote file and
 * directory operation into one or a few client calls. The constructor configures that client and
 * subscribes handlers that forward sent commands and received responses to the base class's log
 * callback, and that throttle transfer progress before reporting it. Connect must succeed first,
 * because most other operations check IsConnected and throw an FtpServiceException when it is
 * false. Operations that wrap their work in try/catch pass every failure through
 * ToServiceException, so their callers see an FtpServiceException carrying a numeric code and a
 * message.
 */
namespace App.Ftp {
    using System.Linq;
    /// <summary>
    /// Holds one Rebex.Net.Ftp instance for its whole lifetime; Connect reuses it, disconnecting
    /// any earlier session, rather than creating a new client.
    /// </summary>
    internal class FtpClientAdapter : ConversationHost {
        protected string initialDirectory;
        /// <summary>
        /// These three hold the last arguments passed to Connect, written before the connection
        /// attempt, so they keep the new values even when connecting fails; when user and password
        /// are both null, loginUser and loginPassword are replaced by the fallback credentials.
        /// </summary>
        private string connectedHost;
        private string loginUser;
        private string loginPassword;
        /// <summary>
        /// Cached remote working directory: GetCurrentDirectory stores it with a trailing character
        /// appended when missing, while ChangeDirectory stores the server's answer as returned.
        /// </summary>
        private string currentDirectory;
        /// <summary>
        /// Set from its own table entry, separately from ftp.Passive in the constructor;
        /// SetPassiveMode updates both together.
        /// </summary>
        private bool passiveMode;
        private Rebex.Net.Ftp ftp;
        /// <summary>
        /// Time of the last progress report and the minimum gap between mid-transfer reports, both
        /// used by OnTransferProgressChanged.
        /// </summary>
        private System.DateTime lastProgressTime;
        private System.TimeSpan progressInterval;
        /// <summary>
        /// Sets defaults and builds the client; the library license key is assigned before the Ftp
        /// object is created, and the event handlers are attached once here, so they stay wired
        /// across later Connect and Disconnect calls on the same client.
        /// </summary>
        public FtpClientAdapter() {
            initialDirectory = "";
            connectedHost = "";
            loginUser = "";
            loginPassword = "";
            currentDirectory = "";
            passiveMode = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18983) != 0;
            // Starting the clock at construction means an early mid-transfer event is only
            // reported once the interval has passed since the adapter was created, unless it is
            // the first or last chunk.
            lastProgressTime = System.DateTime.Now;
            // The five-integer TimeSpan constructor takes days, hours, minutes, seconds and
            // milliseconds in that order.
            progressInterval = new System.TimeSpan(IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18987), IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18991), IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18995), IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18999), IntTable.c900cc8a99c7770ef0ed0900dea2866f2(19003));
            Rebex.Licensing.Key = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37844);
            ftp = new Rebex.Net.Ftp();
            ftp.Settings.UseLargeBuffers = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(19007) != 0;
            // Initial library timeout; SetTimeout replaces this value later.
            ftp.Timeout = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(19011);
            ftp.Passive = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(19015) != 0;
            // The ProblemDetected and Traversing handlers take no action, while the two logging
            // handlers below only forward text.
            ftp.ProblemDetected += new System.EventHandler<Rebex.Net.FtpProblemDetectedEventArgs>(OnProblemDetected);
            ftp.Traversing += new System.EventHandler<Rebex.Net.FtpTraversingEventArgs>(OnTraversing);
            ftp.TransferProgressChanged += new System.EventHandler<Rebex.Net.FtpTransferProgressChangedEventArgs>(OnTransferProgressChanged);
            ftp.ResponseRead += new System.EventHandler<Rebex.Net.FtpResponseReadEventArgs>(OnResponseRead);
            ftp.CommandSent += new System.EventHandler<Rebex.Net.FtpCommandSentEventArgs>(OnCommandSent);
        }
        private void OnCommandSent(object sender, Rebex.Net.FtpCommandSentEventArgs e) {
            // The delegate is copied to a local before the null test, so a concurrent reset of
            // m_LogCallBack between the test and the call cannot cause a null invocation.
            ConversationHost.ConversationCallback callback = m_LogCallBack;
            if (callback == null) {
                return;
            }
            string command = e.Command;
            // Any PASS command, matched case-insensitively, is logged with the password replaced
            // by asterisks, so "pass secret" becomes "PASS ********"; all other commands are
            // logged verbatim after the prefix.
            if (command != null && command.StartsWith("PASS ", System.StringComparison.OrdinalIgnoreCase)) {
                command = "PASS ********";
            }
            callback(StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(36856) + command);
        }
        private void OnResponseRead(object sender, Rebex.Net.FtpResponseReadEventArgs e) {
            ConversationHost.ConversationCallback callback = m_LogCallBack;
            if (callback == null) {
                return;
            }
            // Server responses are logged in full after their own prefix; unlike commands, nothing
            // is masked.
            callback(StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(36881) + e.Response);
        }
        /// <summary>
        /// Opens a session to host on the base class's port and logs in. Credentials must be
        /// supplied together or left null together: two nulls use a fixed fallback pair, and
        /// exactly one null throws.
        /// </summary>
        public override bool Connect(string host, string user, string password, string account = null) {
            try {
                connectedHost = host;
                loginUser = user;
                loginPassword = password;
                // An open session is closed first, so reconnecting to another host or as another
                // user starts from a fresh control connection.
                if (ftp.IsConnected) {
                    ftp.Disconnect();
                }
                ftp.Connect(host, port, (Rebex.Net.SslMode)IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18651));
                if (user != null && password != null) {
                    ftp.Login(user, password);
                } else {
                    if (user == null && password == null) {
                        loginUser = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(36906);
                        loginPassword = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(36925);
                        ftp.Login(loginUser, loginPassword);
                    } else {
                        // Reached when exactly one of user and password is null, for example a
                        // user name with no password; the throw lands in the catch below, which
                        // closes the connection already opened before rethrowing.
                        throw new FtpServiceException { error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18655), error_message = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(36970) };
                    }
                }
            } catch (System.Exception ex) {
                // Cleanup must not hide the original error, so any failure while disconnecting is
                // swallowed and the first exception is the one converted and thrown.
                try {
                    if (ftp.IsConnected) {
                        ftp.Disconnect();
                    }
                } catch {
                }
                throw ToServiceException(ex);
            }
            // Reached only when connect and login both returned without throwing; any failure
            // leaves the method by exception instead.
            return IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18659) != 0;
        }
        /// <summary>
        /// Calling this with no session open is an error rather than a no-op, and it throws
        /// FtpServiceException.
        /// </summary>
        public override void Disconnect() {
            try {
                if (!ftp.IsConnected) {
                    throw new FtpServiceException { error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18663), error_message = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37106) };
                }
                ftp.Disconnect();
            } catch (System.Exception ex) {
                throw ToServiceException(ex);
            }
        }
        public override bool IsConnectionAlive() {
            try {
                if (ftp.IsConnected) {
                    // Probes the session by sending a fixed command and reading one reply. The
                    // reply's content is ignored: the result is IsConnected after the round trip,
                    // or the fixed fallback value when anything throws.
                    ftp.SendCommand(StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37229));
                    ftp.ReadResponse();
                    return ftp.IsConnected;
                }
                return IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18667) != 0;
            } catch {
                return IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18671) != 0;
            }
        }
        /// <summary>
        /// Scales the caller's value into the library's timeout by multiplication, and values below
        /// a threshold are replaced by one fixed timeout instead. For a threshold T and factor F,
        /// an input of T gives T*F, while T-1 gives the fixed value.
        /// </summary>
        public override void SetTimeout(int timeout) {
            if (timeout < IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18675)) {
                ftp.Timeout = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18679);
                return;
            }
            ftp.Timeout = timeout * IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18683);
        }
        private bool IsReady() {
            return IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18687) != 0;
        }
        /// <summary>
        /// Downloads remoteName from the current remote directory to localPath, or, when localPath
        /// is null, to a local file of the same name relative to the process working directory. It
        /// then optionally stamps that local file's write and creation times with fileTime.
        /// </summary>
        public override void DownloadFile(string remoteName, string localPath = null, System.DateTime? fileTime = null) {
            try {
                if (!ftp.IsConnected) {
                    throw new FtpServiceException { error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18691), error_message = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37238) };
                }
                // A null remoteName throws NullReferenceException here, which the catch turns into
                // a general FtpServiceException; an empty name gets its own code.
                if (remoteName.Length == 0) {
                    throw new FtpServiceException { error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18695), error_message = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37295) };
                }
                // A second name check tests the position of one table-given character and reuses
                // the empty-name message with a different code.
                if (remoteName.IndexOf((char)IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18699)) != IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18703)) {
                    throw new FtpServiceException { error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18707), error_message = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37295) };
                }
                if (localPath == null) {
                    ftp.GetFile(remoteName, remoteName);
                } else {
                    ftp.GetFile(remoteName, localPath);
                }
                try {
                    if (fileTime != null) {
                        if (fileTime != null) {
                            // The expression localPath ?? remoteName picks the same path GetFile
                            // wrote to. A failure to set either time is swallowed, so a timestamp
                            // problem never fails an otherwise complete download.
                            System.IO.File.SetLastWriteTime(localPath ?? remoteName, fileTime.Value);
                            System.IO.File.SetCreationTime(localPath ?? remoteName, fileTime.Value);
                        }
                    }
                } catch {
                }
            } catch (System.Exception ex) {
                // On failure the progress callback fires here and then again in finally, so
                // listeners see two calls for a failed download, with arguments drawn from
                // different table entries.
                if (report_file_transfer_progress_callback != null) {
                    report_file_transfer_progress_callback(IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18711), IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18715), IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18719));
                }
                throw ToServiceException(ex);
            } finally {
                // The progress callback is called in finally, after success or failure, when one is
                // assigned, as in the catch block.
                if (report_file_transfer_progress_callback != null) {
                    report_file_transfer_progress_callback(IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18723), IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18727), IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18731));
                }
            }
        }
        /// <summary>
        /// Sends localPath to the server under remoteName, or under localPath itself when
        /// remoteName is null or whitespace, then optionally sets the remote file's timestamp.
        /// Validation runs before any transfer in this order: connection, blank names, two
        /// character checks on both names, and local file existence.
        /// </summary>
        public override void UploadFile(string localPath, string remoteName = null, System.DateTime? fileTime = null) {
            try {
                // Computed inside try, so a null localPath with no remoteName surfaces from the
                // Trim calls below as a converted FtpServiceException, once the connection check
                // has passed.
                string targetName = ((remoteName == null) || (remoteName.Trim().Length == 0)) ? localPath : remoteName;
                if (!ftp.IsConnected) {
                    throw new FtpServiceException { error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18735), error_message = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37238) };
                }
                if (targetName.Trim().Length == 0 || localPath.Trim().Length == 0) {
                    throw new FtpServiceException { error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18739), error_message = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37370) };
                }
                // Each of the two checks tests one table-given character in both the target name
                // and the local path, each with its own code and message; the local path is held
                // to the same character rules as the remote name.
                if (targetName.IndexOf((char)IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18743)) != IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18747) || localPath.IndexOf((char)IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18751)) != IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18755)) {
                    throw new FtpServiceException { error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18759), error_message = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37441) };
                }
                if (targetName.IndexOf((char)IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18763)) != IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18767) || localPath.IndexOf((char)IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18771)) != IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18775)) {
                    throw new FtpServiceException { error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18779), error_message = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37575) };
                }
                // The message is built from two table strings with the missing path between them.
                if (!System.IO.File.Exists(localPath)) {
                    throw new FtpServiceException { error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18783), error_message = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37709) + localPath + StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37740) };
                }
                ftp.PutFile(localPath, targetName);
                try {
                    if (fileTime != null) {
                        if (fileTime != null) {
                            // Unlike DownloadFile, the timestamp is applied to the uploaded remote
                            // file through the server; errors are swallowed, so the upload still
                            // counts as done.
                            ftp.SetFileDateTime(targetName, fileTime.Value);
                        }
                    }
                } catch {
                }
            } catch (System.Exception ex) {
                // As in DownloadFile, a failed upload triggers the callback once here and once in
                // finally.
                if (report_file_transfer_progress_callback != null) {
                    report_file_transfer_progress_callback(IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18787), IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18791), IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18795));
                }
                throw ToServiceException(ex);
            } finally {
                if (report_file_transfer_progress_callback != null) {
                    report_file_transfer_progress_callback(IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18799), IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18803), IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18807));
                }
            }
        }
        /// <summary>
        /// Turns a wildcard pattern into a regular expression: Regex.Escape makes every character
        /// literal, two escaped tokens are then swapped for regex fragments, and table strings are
        /// added before and after, with options also taken from the table. A new Regex is built on
        /// each call, which is once per listed item in ListFiles and ListDirectories.
        /// </summary>
        private bool MatchesWildcard(string name, string pattern) {
            var re = new global::System.Text.RegularExpressions.Regex(StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(1767) + System.Text.RegularExpressions.Regex.Escape(pattern).Replace(StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(1770), StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(1775)).Replace(StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(1780), StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(1)) + StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(1785), (System.Text.RegularExpressions.RegexOptions)IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18811));
            return re.IsMatch(name);
        }
        /// <summary>
        /// One value caps both upload and download speed; any exception from the setters is
        /// converted like the others.
        /// </summary>
        public override void SetSpeedLimit(int bytesPerSecond) {
            try {
                ftp.MaxUploadSpeed = bytesPerSecond;
                ftp.MaxDownloadSpeed = bytesPerSecond;
            } catch (System.Exception ex) {
                throw ToServiceException(ex);
            }
        }
        /// <summary>
        /// Checks by listing the current remote directory and comparing names, not by querying a
        /// path, so only entries of the current directory are compared.
        /// </summary>
        public override bool FileExists(string remoteName) {
            try {
                if (!ftp.IsConnected) {
                    throw new FtpServiceException { error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18815), error_message = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37238) };
                }
                if (remoteName.Length == 0) {
                    throw new FtpServiceException { error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18819), error_message = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37773) };
                }
                if (remoteName.IndexOf((char)IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18823)) != IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18827)) {
                    throw new FtpServiceException { error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18831), error_message = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37773) };
                }
                if (remoteName.IndexOf((char)IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18835)) != IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18839)) {
                    throw new FtpServiceException { error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18843), error_message = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37370) };
                }
                // Only files count, and string.Equals compares ordinally and case-sensitively, so
                // "a.txt" does not match an item named "A.TXT". The first match returns at once.
                foreach (Rebex.Net.FtpItem item in ftp.GetList()) {
                    if (item.IsFile) {
                        if (item.Name.Equals(remoteName)) {
                            return IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18847) != 0;
                        }
                    }
                }
                return IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18851) != 0;
            } catch (System.Exception ex) {
                // This query also reports through the progress callback, both in catch and in
                // finally, although no transfer takes place.
                if (report_file_transfer_progress_callback != null) {
                    report_file_transfer_progress_callback(IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18855), IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18859), IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18863));
                }
                throw ToServiceException(ex);
            } finally {
                if (report_file_transfer_progress_callback != null) {
                    report_file_transfer_progress_callback(IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18867), IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18871), IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18875));
                }
            }
        }
        /// <summary>
        /// Passes fileName to the library unchanged, with no name checks beyond the connection
        /// test.
        /// </summary>
        public override void DeleteFile(string fileName) {
            try {
                if (!ftp.IsConnected) {
                    throw new FtpServiceException { error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18879), error_message = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37238) };
                }
                ftp.DeleteFile(fileName);
            } catch (System.Exception ex) {
                throw ToServiceException(ex);
            }
        }
        /// <summary>
        /// The initial value only seeds the local: a successful call overwrites it, and a failure
        /// throws.
        /// </summary>
        public override long GetFileSize(string fileName) {
            long size = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18883);
            try {
                if (!ftp.IsConnected) {
                    throw new FtpServiceException { error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18887), error_message = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37238) };
                }
                size = ftp.GetFileLength(fileName);
            } catch (System.Exception ex) {
                throw ToServiceException(ex);
            }
            return size;
        }
        public override void RenameFile(string oldName, string newName) {
            try {
                if (!ftp.IsConnected) {
                    throw new FtpServiceException { error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18891), error_message = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37238) };
                }
                // Both names go to the library as given, and any exception it raises is converted.
                ftp.Rename(oldName, newName);
            } catch (System.Exception ex) {
                throw ToServiceException(ex);
            }
        }
        public override System.DateTime GetFileDateTime(string fileName) {
            try {
                if (!ftp.IsConnected) {
                    throw new FtpServiceException { error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18895), error_message = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37238) };
                }
                // Returns the DateTime the library reports for the remote file; failures are
                // converted, with no fallback value.
                return ftp.GetFileDateTime(fileName);
            } catch (System.Exception ex) {
                throw ToServiceException(ex);
            }
        }
        /// <summary>
        /// This is the same call UploadFile makes after a transfer, but here a failure is converted
        /// and thrown rather than swallowed.
        /// </summary>
        public override void SetFileDateTime(string fileName, System.DateTime dateTime) {
            try {
                if (!ftp.IsConnected) {
                    throw new FtpServiceException { error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18899), error_message = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37238) };
                }
                ftp.SetFileDateTime(fileName, dateTime);
            } catch (System.Exception ex) {
                throw ToServiceException(ex);
            }
        }
        /// <summary>
        /// Lists file names in the current remote directory. A null pattern, or one no longer than
        /// a table-given length, returns every file; otherwise names are filtered through
        /// MatchesWildcard.
        /// </summary>
        public override System.Collections.Generic.List<string> ListFiles(string pattern = "") {
            try {
                if (!ftp.IsConnected) {
                    throw new FtpServiceException { error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18903), error_message = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37238) };
                }
                var result = new System.Collections.Generic.List<string>();
                // GetList without arguments lists whatever directory the server is in, so results
                // follow the last ChangeDirectory.
                foreach (Rebex.Net.FtpItem item in ftp.GetList()) {
                    if (item.IsFile) {
                        if ((pattern == null) || (pattern.Length <= IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18907) || MatchesWildcard(item.Name, pattern))) {
                            result.Add(item.Name);
                        }
                    }
                }
                return result;
            } catch (System.Exception ex) {
                throw ToServiceException(ex);
            }
        }
        /// <summary>
        /// Makes the server's path end with one specific character, compared by its table code and
        /// appended from a table string, and caches the result. An empty reply makes Last() throw
        /// InvalidOperationException, which becomes a general error.
        /// </summary>
        public override string GetCurrentDirectory() {
            try {
                if (!ftp.IsConnected) {
                    throw new FtpServiceException { error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18911), error_message = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37238) };
                }
                string directory = ftp.GetCurrentDirectory();
                if (directory.Last() != IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18915)) {
                    directory = directory + StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(2875);
                }
                currentDirectory = directory;
                return directory;
            } catch (System.Exception ex) {
                throw ToServiceException(ex);
            }
        }
        public override void ChangeDirectory(string directory) {
            try {
                if (!ftp.IsConnected) {
                    throw new FtpServiceException { error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18919), error_message = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37238) };
                }
                // After the change, the current directory is read back from the server rather than
                // taken from the argument, so a relative argument such as ".." is cached as
                // whatever path the server reports. No trailing character is added here, unlike
                // GetCurrentDirectory.
                ftp.ChangeDirectory(directory);
                currentDirectory = ftp.GetCurrentDirectory();
            } catch (System.Exception ex) {
                throw ToServiceException(ex);
            }
        }
        public override void CreateDirectory(string directory) {
            try {
                if (!ftp.IsConnected) {
                    throw new FtpServiceException { error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18923), error_message = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37238) };
                }
                ftp.CreateDirectory(directory);
            } catch (System.Exception ex) {
                throw ToServiceException(ex);
            }
        }
        public override void RemoveDirectory(string directory) {
            try {
                if (!ftp.IsConnected) {
                    throw new FtpServiceException { error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18927), error_message = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37238) };
                }
                ftp.RemoveDirectory(directory);
            } catch (System.Exception ex) {
                throw ToServiceException(ex);
            }
        }
        public override bool DirectoryExists(string directory) {
            try {
                if (!ftp.IsConnected) {
                    throw new FtpServiceException { error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18931), error_message = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37238) };
                }
                // The check is delegated to the library's DirectoryExists, unlike FileExists,
                // which scans the listing itself.
                return ftp.DirectoryExists(directory);
            } catch (System.Exception ex) {
                throw ToServiceException(ex);
            }
        }
        /// <summary>
        /// Mirrors ListFiles but keeps only directory entries, with the same pattern rule.
        /// </summary>
        public override System.Collections.Generic.List<string> ListDirectories(string pattern = "") {
            try {
                if (!ftp.IsConnected) {
                    throw new FtpServiceException { error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18935), error_message = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37238) };
                }
                var result = new System.Collections.Generic.List<string>();
                foreach (Rebex.Net.FtpItem item in ftp.GetList()) {
                    if (item.IsDirectory) {
                        if ((pattern == null) || (pattern.Length <= IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18939) || MatchesWildcard(item.Name, pattern))) {
                            result.Add(item.Name);
                        }
                    }
                }
                return result;
            } catch (System.Exception ex) {
                throw ToServiceException(ex);
            }
        }
        /// <summary>
        /// Sends a command verbatim and returns only the numeric reply code as a decimal string, so
        /// a reply with code 250 yields "250"; the reply text is discarded.
        /// </summary>
        public string SendRawCommand(string command) {
            try {
                if (!ftp.IsConnected) {
                    throw new FtpServiceException { error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18943), error_message = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37238) };
                }
                ftp.SendCommand(command);
                int code = ftp.ReadResponse().Code;
                return code.ToString();
            } catch (System.Exception ex) {
                throw ToServiceException(ex);
            }
        }
        public void SetFileMode(long mode, string fileName) {
            try {
                if (!ftp.IsConnected) {
                    throw new FtpServiceException { error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18947), error_message = StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(37238) };
                }
            } catch (System.Exception ex) {
                throw ToServiceException(ex);
            }
        }
        public void SetPassiveMode(bool enabled) {
            ftp.Passive = enabled;
            passiveMode = enabled;
        }
        /// <summary>
        /// Maps any exception to FtpServiceException by testing exact runtime types in order, so a
        /// subclass of FtpException or NetworkSessionException falls through to the general branch.
        /// An FtpServiceException is returned as is. An FtpException with a server reply code gets
        /// that code plus a table offset. One without a reply code gets a table offset plus its
        /// session Status when that Status isn't Success, and the Win32 code otherwise.
        /// </summary>
        private FtpServiceException ToServiceException(System.Exception exception) {
            if (exception.GetType() == typeof(FtpServiceException)) {
                return exception as FtpServiceException;
            }
            if ((exception.GetType() == typeof(Rebex.Net.FtpException)) && ((exception as Rebex.Net.FtpException).ProtocolCode != null)) {
                Rebex.Net.FtpException ftpException = exception as Rebex.Net.FtpException;
                FtpServiceException protocolError = new FtpServiceException();
                // TryParse sets error_code to 0 when the protocol code isn't numeric, so such a
                // reply gets the offset alone; a reply code "550" gives 550 plus the offset.
                int.TryParse(ftpException.ProtocolCode, out protocolError.error_code);
                protocolError.error_code = protocolError.error_code + IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18951);
                protocolError.error_message = ftpException.ProtocolMessage;
                return protocolError;
            }
            // The FtpException is read as a NetworkSessionException to reach Status, and the
            // enum's integer value is added to a table offset.
            if ((exception.GetType() == typeof(Rebex.Net.FtpException)) && ((exception as Rebex.Net.FtpException).ProtocolCode == null) && (exception as Rebex.Net.NetworkSessionException).Status != Rebex.Net.NetworkSessionExceptionStatus.Success) {
                Rebex.Net.NetworkSessionException sessionException = exception as Rebex.Net.NetworkSessionException;
                FtpServiceException statusError = new FtpServiceException();
                statusError.error_code = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18955) + (int)sessionException.Status;
                statusError.error_message = sessionException.Message;
                // The inner exception's message is appended after a table separator so the cause
                // reaches the caller; only one level of nesting is included.
                statusError.error_message = statusError.error_message + ((sessionException.InnerException != null) ? (StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(14057) + sessionException.InnerException.Message) : "");
                return statusError;
            }
            if ((exception.GetType() == typeof(Rebex.Net.FtpException)) && ((exception as Rebex.Net.FtpException).ProtocolCode == null) && (exception as Rebex.Net.NetworkSessionException).Status == Rebex.Net.NetworkSessionExceptionStatus.Success) {
                Rebex.Net.NetworkSessionException sessionException = exception as Rebex.Net.NetworkSessionException;
                FtpServiceException ftpError = new FtpServiceException();
                ftpError.error_code = GetWin32ErrorCode(exception);
                ftpError.error_message = sessionException.Message;
                ftpError.error_message = ftpError.error_message + ((sessionException.InnerException != null) ? (StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(14057) + sessionException.InnerException.Message) : "");
                return ftpError;
            }
            // A plain NetworkSessionException whose Status is anything other than Success has no
            // branch of its own and falls to the general one.
            if ((exception.GetType() == typeof(Rebex.Net.NetworkSessionException)) && (exception as Rebex.Net.NetworkSessionException).Status == Rebex.Net.NetworkSessionExceptionStatus.Success) {
                Rebex.Net.NetworkSessionException sessionException = exception as Rebex.Net.NetworkSessionException;
                FtpServiceException sessionError = new FtpServiceException();
                sessionError.error_code = GetWin32ErrorCode(exception);
                sessionError.error_message = sessionException.Message;
                sessionError.error_message = sessionError.error_message + ((sessionException.InnerException != null) ? (StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(14057) + sessionException.InnerException.Message) : "");
                return sessionError;
            }
            // Everything else keeps its message and gains the Win32 code when one is found, or the
            // default code otherwise.
            FtpServiceException generalError = new FtpServiceException();
            generalError.error_message = exception.Message;
            generalError.error_code = GetWin32ErrorCode(exception);
            generalError.error_message = generalError.error_message + ((exception.InnerException != null) ? (StringTable.c5d8b0900b9179e6e47ab2bf8aafaf118(14057) + exception.InnerException.Message) : "");
            return generalError;
        }
        /// <summary>
        /// Looks for a Win32Exception only in the exception itself or its immediate inner
        /// exception; deeper nesting isn't searched and yields the table default. The value taken
        /// is ErrorCode, which Win32Exception inherits from ExternalException, rather than
        /// NativeErrorCode.
        /// </summary>
        private int GetWin32ErrorCode(System.Exception exception) {
            int errorCode = IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18959);
            System.ComponentModel.Win32Exception win32Exception = exception as System.ComponentModel.Win32Exception;
            if (win32Exception == null) {
                win32Exception = (exception.InnerException as System.ComponentModel.Win32Exception);
            }
            if (win32Exception != null) {
                errorCode = win32Exception.ErrorCode;
            }
            return errorCode;
        }
        /// <summary>
        /// Throttles progress events: an event that is reported when the interval has elapsed since
        /// the last report, at zero bytes, or at completion. With a one-second interval, events 0.3
        /// s and 0.7 s after a report are dropped, and one at 1.2 s is reported and restarts the
        /// clock.
        /// </summary>
        private void OnTransferProgressChanged(object sender, Rebex.Net.FtpTransferProgressChangedEventArgs e) {
            // This drops, for instance, the event for a zero-length file, where transferred and
            // total are both 0 and the speed is 0, so that file is never reported as started.
            if ((e.BytesTransferred == e.BytesTotal) && e.BytesPerSecond == 0) {
                return;
            }
            // The first and final chunks bypass the interval, so listeners see start and end apart
            // from the zero-speed case above.
            if ((System.DateTime.Now - lastProgressTime > progressInterval || e.BytesTransferred == 0 || e.BytesTransferred == e.BytesTotal)) {
                // The clock is reset even when no callback is assigned, so a callback attached
                // mid-transfer waits a full interval for its next mid-transfer report.
                lastProgressTime = System.DateTime.Now;
                if (report_file_transfer_progress_callback != null) {
                    report_file_transfer_progress_callback(e.BytesTransferred, e.BytesTotal, e.BytesPerSecond);
                }
            }
        }
        /// <summary>
        /// Subscribed in the constructor but takes no action, so traversal events are ignored.
        /// </summary>
        private void OnTraversing(object sender, Rebex.Net.FtpTraversingEventArgs e) {
        }
        /// <summary>
        /// Likewise empty: problems the library detects are neither logged nor reported here.
        /// </summary>
        private void OnProblemDetected(object sender, Rebex.Net.FtpProblemDetectedEventArgs e) {
        }
        /// <summary>
        /// Chooses between two library transfer modes, both given as table values cast to
        /// FtpTransferMode.
        /// </summary>
        public void SetTransferMode(bool compressed) {
            if (compressed) {
                ftp.TransferMode = (Rebex.Net.FtpTransferMode)IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18963);
            } else {
                ftp.TransferMode = (Rebex.Net.FtpTransferMode)IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18967);
            }
        }
        /// <summary>
        /// Binary maps to one FtpTransferType. Any other kind sets a type only when its integer
        /// equals a table value, and otherwise leaves the current type untouched.
        /// </summary>
        public void SetTransferType(FtpClientAdapter.FtpTransferKind kind) {
            if (kind == FtpClientAdapter.FtpTransferKind.Binary) {
                ftp.TransferType = (Rebex.Net.FtpTransferType)IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18975);
            } else {
                if ((int)kind == IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18971)) {
                    ftp.TransferType = (Rebex.Net.FtpTransferType)IntTable.c900cc8a99c7770ef0ed0900dea2866f2(18979);
                }
            }
        }
        /// <summary>
        /// The members take the default values 0 for Binary and 1 for Ascii, which SetTransferType
        /// compares as integers.
        /// </summary>
        public enum FtpTransferKind {
            Binary, 
            Ascii, 
        }
    }
}
