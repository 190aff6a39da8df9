/*
 * Implements the script commands that stop the log file, switch debug tracing, and open, close and
 * configure the file-transfer connection. Each command reports progress through ShowMessage and
 * returns either the success code from the string table or whatever ExceptionHandler returns for a
 * caught exception. The connection commands share the session field. SetProtocol and OpenHost may
 * replace it with a new store object, carrying over m_rebex_logger and m_LogCallBack, and carrying
 * over m_defaultPort too when isPortSetByScript is true. SetPort writes the port into the current
 * session and sets that flag; because the port is copied on every switch, SetPort works before or
 * after SetProtocol. Debug attaches or detaches the conversation callback on whatever session is
 * current.
 */
using System;
using System.Text.RegularExpressions;
using App;

namespace PelleTec.Logic
{
    /// <summary>
    /// Provide interfaces and utilities of scripting.
    /// </summary>
    public abstract partial class Script
    {
        /// <summary>
        /// stop writing log information to file
        /// </summary>
        protected string StopLog()
        {
            // The error thrown for a missing log writer is caught by this method's own catch, so
            // callers receive ExceptionHandler's string rather than an exception. The header
            // message is shown before the check, so it appears even when no log file is open.
            try
            {
                ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_STOPLOG_MSG_003"), MessageStyle.Command_Header, null);
                if (logWriter == null)
                {
                    throw new PelleTecCommandException()
                    {
                        error_message = Global.Values.STRINGTABLE_STRING.GetValue("D_UNINITIALIZED_LOGFILE"),
                        error_code = 18008
                    };
                }
                // Reached only when logWriter is set, so CloseLogFile never runs without an open
                // writer.
                CloseLogFile();
                ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_STOPLOG_MSG_004"), MessageStyle.Normal, null);
                return Global.Values.STRINGTABLE_STRING.GetValue("D_COMMON_SUCCESS_CODE");
            }
            catch (Exception e)
            {
                return ExceptionHandler(e, Global.Values.STRINGTABLE_STRING.GetValue("D_STOPLOG_NAME"), false);
            }
        }

        /// <summary>
        /// enable or disable debugging
        /// </summary>
        protected string Debug(bool enable)
        {
            // There is no try/catch here, so anything thrown by ShowMessage or by the session
            // assignment propagates to the caller instead of going through ExceptionHandler.
            if (enable)
            {
                ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_DEBUG_MSG_005"), MessageStyle.Command_Header, null);
                // The warning appears only when leaving Normal detail; a second Debug(true) in a
                // row shows no warning, because the first call already set Debug.
                if (outputDetail == OutputDetailType.Normal)
                {
                    ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_WARNING_DEFAULTLOGTYPE"), MessageStyle.Normal, null);
                }
                outputDetail = OutputDetailType.Debug;
                ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_DEBUG_MSG_006"), MessageStyle.Normal, null);
                // SetProtocol and OpenHost copy m_LogCallBack onto any replacement session, so
                // tracing set here survives protocol changes until Debug(false) clears it.
                session.m_LogCallBack = ReportServerConversationCallBack;
            }
            else
            {
                ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_DEBUG_MSG_007"), MessageStyle.Command_Header, null);
                outputDetail = OutputDetailType.Normal;
                ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_DEBUG_MSG_008"), MessageStyle.Normal, null);
                session.m_LogCallBack = null;
            }
            return Global.Values.STRINGTABLE_STRING.GetValue("D_COMMON_SUCCESS_CODE");
        }

        /// <summary>
        /// Open connection with hostname
        /// </summary>
        protected string OpenHost(string hostname, string user = null, string password = null)
        {
            
            try
            {
                // Only three argument combinations are accepted: no credentials, a user only, or a
                // user and a password. A password without a user, as in OpenHost("h", null, "p"),
                // falls to the else branch and raises error 18019 before the connection is
                // touched.
                if (user == null && password == null)
                {
                    ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_OPENHOST_MSG_002") + hostname + Global.Values.STRINGTABLE_STRING.GetValue("D_OPENHOST_MSG_005"), MessageStyle.Command_Header, null);
                }
                else if (user != null && password == null)
                {
                    ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_OPENHOST_MSG_002") + hostname + Global.Values.STRINGTABLE_STRING.GetValue("D_OPENHOST_MSG_001") + user + Global.Values.STRINGTABLE_STRING.GetValue("D_OPENHOST_MSG_005"), MessageStyle.Command_Header, null);
                }
                else if (user != null && password != null)
                {
                    ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_OPENHOST_MSG_002") + hostname + Global.Values.STRINGTABLE_STRING.GetValue("D_OPENHOST_MSG_001") + user + Global.Values.STRINGTABLE_STRING.GetValue("D_OPENHOST_MSG_004"), MessageStyle.Command_Header, null);
                }
                else
                { 
                    throw new PelleTecCommandException()
                   {
                       error_message = Global.Values.STRINGTABLE_STRING.GetValue("D_UNMATCHED_PARAMETRS"),
                       error_code = 18019 
                   };
                }
                
                // An open connection is disconnected first, before the blocks below may point
                // session at a new object.
                if (session.IsConnectionAlive())
                {
                    ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_WARNING_MSG_002"), MessageStyle.Normal, null);
                    session.Disconnect();
                }

                Regex re_ftp = new Regex(Global.Values.STRINGTABLE_REG.GetValue("D_URL1_FTP_REGEX"), RegexOptions.IgnoreCase);
                // curl is the address that is actually passed to Connect: hostname with every
                // match of the D_URL1_FTP_REGEX pattern removed. The scheme tests below still run
                // against the unchanged hostname.
                string curl = re_ftp.Replace(hostname, "");
                Regex re_ftps_explicit = new Regex(Global.Values.STRINGTABLE_REG.GetValue("D_URL2_FTPS_EXPLICIT_REGEX"), RegexOptions.IgnoreCase);

                // The exact type test keeps an existing FtpFileStore as it is, with its current
                // ConnectionMode. Only sessions of other types are replaced by a new store in
                // Explicit mode.
                if (re_ftps_explicit.IsMatch(hostname) && session.GetType() != typeof(FtpFileStore))
                {
                    FtpFileStore newclient = new FtpFileStore();
                    newclient.ConnectionMode = FtpFileStore.SecureMode.Explicit;
                    newclient.m_rebex_logger = session.m_rebex_logger;
                    newclient.m_LogCallBack = session.m_LogCallBack;
                    // The port is read before the assignment below, because afterwards session
                    // refers to the new object.
                    int oldport = session.m_defaultPort;
                    ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_WARNING_MSG_003"), MessageStyle.Normal, null);
                    session = newclient;
                    // The port is kept only after SetPort has set isPortSetByScript. Otherwise the
                    // default is used. For example, after SetPort("2121") an ftps address still
                    // connects to 2121, not 21.
                    if (!isPortSetByScript)
                    { 
                        ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_WARNING_MSG_005"), MessageStyle.Normal, null);
                        session.m_defaultPort = 21;
                    }
                    else
                    {
                        session.m_defaultPort = oldport;
                    }
                }

                Regex re_ftps_implicit = new Regex(Global.Values.STRINGTABLE_REG.GetValue("D_URL3_FTPS_IMPLICIT_REGEX"), RegexOptions.IgnoreCase);
                // Order matters here. If hostname also matched the explicit pattern, the block
                // above has already made session an FtpFileStore, so this type test fails and the
                // mode stays Explicit.
                if (re_ftps_implicit.IsMatch(hostname))
                {
                    if (session.GetType() != typeof(FtpFileStore))
                    {
                        FtpFileStore newclient = new FtpFileStore();
                        newclient.ConnectionMode = FtpFileStore.SecureMode.Implicit;
                        newclient.m_rebex_logger = session.m_rebex_logger;
                        newclient.m_LogCallBack = session.m_LogCallBack;
                        int oldport = session.m_defaultPort;
                        ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_WARNING_MSG_004"), MessageStyle.Normal, null);
                        session = newclient;
                        if (!isPortSetByScript)
                        {
                            ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_WARNING_MSG_006"), MessageStyle.Normal, null);
                            session.m_defaultPort = 990;
                        }
                        else
                        {
                            session.m_defaultPort = oldport;
                        }
                    }
                }

                Regex re_sftp = new Regex(Global.Values.STRINGTABLE_REG.GetValue("D_URL4_SFTP_REGEX"), RegexOptions.IgnoreCase);
                // A match replaces any session that is not an SftpStorageProvider, including one
                // just created by the FTPS blocks above. The default port becomes 22 unless
                // isPortSetByScript is set.
                if (re_sftp.IsMatch(hostname))
                {
                    if (session.GetType() != typeof(SftpStorageProvider))
                    {
                        SftpStorageProvider newclient = new SftpStorageProvider();
                        newclient.m_rebex_logger = session.m_rebex_logger;
                        newclient.m_LogCallBack = session.m_LogCallBack;
                        int oldport = session.m_defaultPort;
                        ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_WARNING_MSG_007"), MessageStyle.Normal, null);
                        session = newclient;
                        if (!isPortSetByScript)
                        {
                            ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_WARNING_MSG_008"), MessageStyle.Normal, null);
                            session.m_defaultPort = 22;
                        }
                        else
                        {
                            session.m_defaultPort = oldport;
                        }
                    }
                }
                

                // This fallback applies only when session is null at this point. No port is
                // assigned here, so the new object keeps its own default.
                if (session == null)
                {
                    session = new FtpFileStore2();
                }
               
                if (session is FtpFileStore2)
                {
                    ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_NOTE_PORT_ASSOCIATE"), MessageStyle.Normal, null);
                    
                }

                // The anonymous-login status text is added only for the two FTP store types, and
                // only when neither user nor password is given. Every other session type gets the
                // plain address line.
                if (session is FtpFileStore2 || session is FtpFileStore)
                {
                    if (user == null && password == null)
                    {
                        ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_COMMON_PRIFIXTEXT_1") + curl + Global.Values.STRINGTABLE_STRING.GetValue("D_OPENHOST_STATUSBAR_ANONYMOUSLY"), MessageStyle.Normal, null);

                    }
                    else
                    {
                        ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_COMMON_PRIFIXTEXT_1") + curl, MessageStyle.Normal, null);
                    }
                }
                else
                {
                    ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_COMMON_PRIFIXTEXT_1") + curl, MessageStyle.Normal, null);
                }

                // keyFilePath is passed to Connect for every session type, but only SFTP sessions
                // announce it.
                if (session is SftpStorageProvider && keyFilePath != null)
                {
                    ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_OPENHOST_MSG_006")+keyFilePath, MessageStyle.Normal, null);
                }

                // The progress callback is attached immediately before connecting, so it is
                // present on whichever session object this call ended up with, including ones
                // created above.
                session.report_file_transfer_progress_callback = new FtpConnection.TransferProgressCallback(ReportFileProgressCallback);
                session.Connect(curl, user, password, keyFilePath);
                
                ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_OPENHOST_MSG_007"), MessageStyle.Normal, null);
            }
            catch (Exception e)
            {
                // Argument errors, disconnect failures and Connect failures all end here, and the
                // method returns ExceptionHandler's result instead of the success code.
                return ExceptionHandler(e, Global.Values.STRINGTABLE_STRING.GetValue("D_OPENFILE_NAME"), false);
            }

            return Global.Values.STRINGTABLE_STRING.GetValue("D_COMMON_SUCCESS_CODE");
        }

        /// <summary>
        /// Close current connection
        /// </summary>
        protected string CloseHost()
        {
            try
            {
                ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_CLOSEHOST_MSG_001"), MessageStyle.Command_Header, null);
                // Failures from Disconnect are caught below and turned into ExceptionHandler's
                // return value.
                session.Disconnect();
                ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_CLOSEHOST_MSG_002"), MessageStyle.Normal, null);
            }
            catch (Exception e)
            {
                return ExceptionHandler(e, Global.Values.STRINGTABLE_STRING.GetValue("D_CLOSEHOST_NAME"), false);
            }

            return Global.Values.STRINGTABLE_STRING.GetValue("D_COMMON_SUCCESS_CODE");
           
        }

        /// <summary>
        /// Set transmission protocol
        /// </summary>
        protected string SetProtocol(ProtocolType protocol)
        {
            try
            {
            // The logger, the callback and the port are captured before the switch, because each
            // case replaces session. Every case then copies these values onto the new object.
            FtpConnection.TransferProgressCallback oldLogger = session.m_rebex_logger;
            FtpConnection.ConversationCallback oldcallback = session.m_LogCallBack;
            int oldport = session.m_defaultPort;
            // The switch has no default case, so a protocol value without a case leaves session
            // unchanged and still returns the success code.
            switch (protocol)
            {
                // Creates an FtpFileStore2 session; its port is 21 unless a script port is already
                // set.
                case ProtocolType.FTP:
                   ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_SETPROTOCOL_MSG_003"), MessageStyle.Command_Header, null);
                    ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_SETPROTOCOL_MSG_006"), MessageStyle.Normal, null);
                    session = new FtpFileStore2();
                    session.m_rebex_logger = oldLogger;
                    session.m_LogCallBack = oldcallback;

                    if (!isPortSetByScript)
                    {
                        ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_WARNING_MSG_005"), MessageStyle.Normal, null);
                        session.m_defaultPort = 21;
                    }
                    else
                    {
                        session.m_defaultPort = oldport;
                    }

                    break;

                // FTPS and FTPS_IMPLICIT build identical sessions: an FtpFileStore in Implicit
                // mode with a default port of 990. They differ only in the messages they show.
                case ProtocolType.FTPS:
                    ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_SETPROTOCOL_MSG_005"), MessageStyle.Command_Header, null);
                    ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_SETPROTOCOL_MSG_007"), MessageStyle.Normal, null);
                    session = new FtpFileStore();
                    ((FtpFileStore)session).ConnectionMode = FtpFileStore.SecureMode.Implicit;
                    session.m_rebex_logger = oldLogger;
                    session.m_LogCallBack = oldcallback;
                    if (!isPortSetByScript)
                    {
                        ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_WARNING_MSG_006"), MessageStyle.Normal, null);
                        session.m_defaultPort = 990;
                    }
                    else
                    {
                        session.m_defaultPort = oldport;
                    }

                    break;

                case ProtocolType.FTPS_IMPLICIT:
                    ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_SETPROTOCOL_MSG_010"), MessageStyle.Command_Header, null);
                    ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_SETPROTOCOL_MSG_008"), MessageStyle.Normal, null);
                    session = new FtpFileStore();
                    ((FtpFileStore)session).ConnectionMode = FtpFileStore.SecureMode.Implicit;
                    session.m_rebex_logger = oldLogger;
                    session.m_LogCallBack = oldcallback;
                    if (!isPortSetByScript)
                    {
                        ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_WARNING_MSG_006"), MessageStyle.Normal, null);
                        session.m_defaultPort = 990;
                    }
                    else
                    {
                        session.m_defaultPort = oldport;
                    }

                    break;

                // This case creates an FtpFileStore with SecureMode.None;
                // FTPS_EXPLICIT_ENCRYPT_DATA below is the case that sets Explicit. Both use a
                // default port of 21.
                case ProtocolType.FTPS_EXPLICIT:
                    ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_SETPROTOCOL_MSG_009"), MessageStyle.Command_Header, null);
                    ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_SETPROTOCOL_MSG_007"), MessageStyle.Normal, null);
                    session = new FtpFileStore();
                    ((FtpFileStore)session).ConnectionMode = FtpFileStore.SecureMode.None;
                    session.m_rebex_logger = oldLogger;
                    session.m_LogCallBack = oldcallback;

                    if (!isPortSetByScript)
                    {
                        ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_WARNING_MSG_005"), MessageStyle.Normal, null);
                        session.m_defaultPort = 21;
                    }
                    else
                    {
                        session.m_defaultPort = oldport;
                    }
                    break;

                case ProtocolType.FTPS_EXPLICIT_ENCRYPT_DATA:
                    ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_SETPROTOCOL_MSG_013"), MessageStyle.Command_Header, null);
                    ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_SETPROTOCOL_MSG_011"), MessageStyle.Normal, null);
                    session = new FtpFileStore();
                    ((FtpFileStore)session).ConnectionMode = FtpFileStore.SecureMode.Explicit;
                    session.m_rebex_logger = oldLogger;
                    session.m_LogCallBack = oldcallback;
                    if (!isPortSetByScript)
                    {
                        ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_WARNING_MSG_005"), MessageStyle.Normal, null);
                        session.m_defaultPort = 21;
                    }
                    else
                    {
                        session.m_defaultPort = oldport;
                    }

                    break;
                // SFTP uses a default port of 22, or the carried-over port when isPortSetByScript
                // is true.
                case ProtocolType.SFTP:
                    ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_SETPROTOCOL_MSG_004"), MessageStyle.Command_Header, null);
                    ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_SETPROTOCOL_MSG_012"), MessageStyle.Normal, null);
                    session = new SftpStorageProvider();
                    session.m_rebex_logger = oldLogger;
                    session.m_LogCallBack = oldcallback;
                    if (!isPortSetByScript)
                    {
                        ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_WARNING_MSG_008"), MessageStyle.Normal, null);
                        session.m_defaultPort = 22;
                    }
                    else
                    {
                        session.m_defaultPort = oldport;
                    }

                    break;
            }
            }
            catch (Exception e)
            {
                return ExceptionHandler(e, Global.Values.STRINGTABLE_STRING.GetValue("D_SETPROT_NAME"), false);
            }
            return Global.Values.STRINGTABLE_STRING.GetValue("D_COMMON_SUCCESS_CODE");

        }

        /// <summary>
        /// Set the port of connection
        /// </summary>
        protected string SetPort(string param)
        {
            try
            {

                // The header echoes param before validation, so an invalid value is still
                // displayed.
                ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_SETPORT_MSG_003") + param + Global.Values.STRINGTABLE_STRING.GetValue("D_ENCRYPT_DOLLAR"), MessageStyle.Command_Header, null);

                int port;
                // TryParse rejects null, empty, non-numeric and out-of-Int32-range text. For
                // example, "abc" and "99999999999" both lead to error 18001.
                if (!Int32.TryParse(param, out port))
                {
                    throw new PelleTecCommandException()
                    {
                        error_message = Global.Values.STRINGTABLE_STRING.GetValue("D_SETPORT_ERRMSG_002"),
                        error_code = 18001
                    };
                }

                // Valid ports are 1 to 65535 inclusive. "0" and "65536" fail with the same code
                // and message as a parse failure, so callers cannot tell the two cases apart.
                if (port > 65535 || port < 1)
                {
                    throw new PelleTecCommandException()
                    {
                        error_message = Global.Values.STRINGTABLE_STRING.GetValue("D_SETPORT_ERRMSG_002"),
                        error_code = 18001
                    };

                }

                ShowMessage(Global.Values.STRINGTABLE_STRING.GetValue("D_SETPORT_MSG_005") + param, MessageStyle.Normal, null);

                // Only these three exact session types take a port. Any other type ends in an
                // error, and isPortSetByScript is not set.
                if (session.GetType() == typeof(FtpFileStore2))
                {
                    ((FtpFileStore2)session).m_defaultPort = port;
                }
                else if (session.GetType() == typeof(SftpStorageProvider))
                {
                    ((SftpStorageProvider)session).m_defaultPort = port;
                }
                else if (session.GetType() == typeof(FtpFileStore))
                {
                   ((FtpFileStore)session).m_defaultPort = port;
                }
                else
                {
                    throw new PelleTecCommandException()
                     {
                         error_message = Global.Values.STRINGTABLE_STRING.GetValue("D_UNEXPECTED_EXCEPTION"),
                         error_code = 18001
                     };
                }
               
                
                // The flag is set only after the port has been stored. None of these methods
                // resets it, so afterwards SetProtocol and OpenHost keep the current port instead
                // of the protocol default. For example, SetPort("2121") followed by
                // SetProtocol(SFTP) keeps port 2121, not 22.
                isPortSetByScript = true;
                return Global.Values.STRINGTABLE_STRING.GetValue("D_COMMON_SUCCESS_CODE");
            }
            catch (Exception e)
            {
                return ExceptionHandler(e, Global.Values.STRINGTABLE_STRING.GetValue("D_SETPORT_NAME"), false);
            }
        }

    }
}
