/*
 * Opens and closes the script's remote connection held in the shared `conversation` field.
 * OpenHost echoes the command with the password masked and drops any live connection. It then
 * picks a client class from the hostname's scheme prefix, strips that prefix and connects with the
 * given credentials and `keyFilePath`. CloseHost only disconnects the current client. Both methods
 * send any exception to ExceptionHandler and return its string, or an empty string on success.
 */
using App.Ftp;
using PelleTec.Logic;
using System;
using System.Text.RegularExpressions;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        /// <summary>
        /// A null `user` and null `password` give an anonymous open for the FTP-style clients. The
        /// scheme prefix in `hostname` decides which client class is used.
        /// </summary>
        protected string OpenHost(string hostname, string user = null, string password = null)
        {
            try
            {
                // The four null combinations are checked in turn. The only one left for the else
                // branch is a password supplied without a user.
                if (user == null && password == null)
                {
                    ShowMessage("OpenHost '" + hostname + "'.", MessageStyle.COMMAND_TEXT, null);
                }
                else if (user != null && password == null)
                {
                    ShowMessage("OpenHost '" + hostname + "', user '" + user + "'.", MessageStyle.COMMAND_TEXT, null);
                }
                else if (user != null && password != null)
                {
                    ShowMessage("OpenHost '" + hostname + "', user '" + user + "', password '***'.", MessageStyle.COMMAND_TEXT, null);
                }
                else
                {
                    // Rejecting a password without a user happens before any connection is
                    // touched, so the current session stays open.
                    throw new PelleTecCommandException()
                    {
                        error_message = "OpenHost() ERROR - bad scenario of argument types supplied.",
                        error_code = (int)PelleTecErrorCode.OUT_OF_RANGE
                    };
                }

                // A live session is closed first so `Connect` below always starts from a
                // disconnected client, even if the client object is then replaced.
                if (conversation.IsConnectionAlive())
                {
                    ShowMessage("OpenHost() - already connected, closing previous connection.", MessageStyle.COMMAND_TEXT, null);
                    conversation.Disconnect();
                }

                string paramsHostname = new Regex("(^\\w+://)", RegexOptions.Multiline).Replace(hostname, "");
                if (new Regex("^ftp\\w*://.*", RegexOptions.Multiline).IsMatch(hostname))
                {
                    // The exact type is compared, so the client is only rebuilt when it differs. A
                    // matching client keeps its own timeout and settings.
                    if (conversation.GetType() != typeof(FtpClientAdapter))
                    {
                        FtpClientAdapter newClient = new FtpClientAdapter();
                        newClient.Owner = conversation.Owner;
                        newClient.Settings = conversation.Settings;
                        int ctimeout = conversation.Timeout;
                        ShowMessage("- FtpEasyInterface attached to 'conversation'.", MessageStyle.COMMAND_TEXT, null);
                        conversation = newClient;
                        // Without a configured port the new client gets a fixed 8000 timeout.
                        // Otherwise the timeout read from the old client carries over, alongside
                        // its Owner and Settings.
                        if (!portConfigured)
                        {
                            ShowMessage("- Setting timeout = 8000 because of setting hostname 'ftp*://'.", MessageStyle.COMMAND_TEXT, null);
                            (conversation as FtpClientAdapter).Timeout = 8000;
                        } else {
                            (conversation as FtpClientAdapter).Timeout = ctimeout;
                        }
                    }
                }

                // Selects ExplicitTlsProtocol in its Rebex security mode for `sftp`-prefixed
                // hosts, copying state the same way as the FTP branch.
                if (new Regex("^sftp\\w*://.*", RegexOptions.Multiline).IsMatch(hostname))
                {
                    if (conversation.GetType() != typeof(ExplicitTlsProtocol))
                    {
                        ExplicitTlsProtocol newClient = new ExplicitTlsProtocol();
                        newClient.Security = ExplicitTlsProtocol.SecurityMode.Rebex;
                        newClient.Owner = conversation.Owner;
                        newClient.Settings = conversation.Settings;
                        int ctimeout = conversation.Timeout;
                        ShowMessage("- SFtpEasyInterface attached to 'conversation', library 'REBEX'.", MessageStyle.COMMAND_TEXT, null);
                        conversation = newClient;
                        if (!portConfigured)
                        {
                            ShowMessage("- Setting timeout = 8000 because of setting hostname 'sftp*://'.", MessageStyle.COMMAND_TEXT, null);
                            (conversation as ExplicitTlsProtocol).Timeout = 8000;
                        } else {
                            (conversation as ExplicitTlsProtocol).Timeout = ctimeout;
                        }
                    }
                }

                // An `shp`-prefixed host switches to SftpClient, the only client for which the
                // host key path is reported below.
                if (new Regex("^shp\\w*://.*", RegexOptions.Multiline).IsMatch(hostname))
                {
                    if (conversation.GetType() != typeof(SftpClient))
                    {
                        SftpClient newClient = new SftpClient();
                        newClient.Owner = conversation.Owner;
                        newClient.Settings = conversation.Settings;
                        int ctimeout = conversation.Timeout;
                        ShowMessage("- ProcessHostraceif attached to 'conversation'.", MessageStyle.COMMAND_TEXT, null);
                        conversation = newClient;
                        if (!portConfigured)
                        {
                            ShowMessage("- Setting timeout = 8000 because of setting hostname 'shp*://'.", MessageStyle.COMMAND_TEXT, null);
                            (conversation as SftpClient).Timeout = 8000;
                        } else {
                            (conversation as SftpClient).Timeout = ctimeout;
                        }
                    }
                }

                // With no client at all, the FtpClientAdapter is the fallback.
                if (conversation == null)
                {
                    conversation = new FtpClientAdapter();
                }

                if (conversation is FtpClientAdapter)
                {
                    ShowMessage("WARNING - No prefix indicator on server hostname. Using default FtpEasyInterface...", MessageStyle.COMMAND_TEXT, null);
                }

                // The anonymous note is shown only for the FTP and explicit-TLS clients when
                // neither credential was given.
                if ((conversation is FtpClientAdapter || conversation is ExplicitTlsProtocol) && user == null && password == null)
                {
                    ShowMessage("OpenHost() using (" + paramsHostname + ") as hostname, anonymously...", MessageStyle.COMMAND_TEXT, null);
                }
                else
                {
                    ShowMessage("OpenHost() using (" + paramsHostname, MessageStyle.COMMAND_TEXT, null);
                }

                // `keyFilePath` is passed to `Connect` for every client type, but it is only
                // echoed here for SftpClient.
                if (conversation is SftpClient && keyFilePath != null)
                {
                    ShowMessage("- Info (host key) = '" + keyFilePath, MessageStyle.COMMAND_TEXT, null);
                }

                // open host. 
                conversation.Connect(paramsHostname, user, password, keyFilePath);
                ShowMessage("OpenHost() ... OK", MessageStyle.COMMAND_TEXT, null);
            }
            catch (Exception ex)
            {
                // The `true` flag and the method name go to ExceptionHandler, whose returned
                // string becomes the result instead of the empty success value.
                return ExceptionHandler(ex, "OpenHost", true);
            }

            // An empty string signals success to the caller.
            return "";
        }

        /// <summary>
        /// Disconnects whatever client `conversation` currently holds, whichever class OpenHost
        /// attached.
        /// </summary>
        protected string CloseHost()
        {
            try
            {
                ShowMessage("CloseHost() via FtpEasyInterface class...", MessageStyle.COMMAND_TEXT, null);

                // Unlike OpenHost, this does not check `IsConnectionAlive` first. Any exception
                // thrown here goes to ExceptionHandler.
                conversation.Disconnect();
                ShowMessage("CloseHost() ... OK", MessageStyle.COMMAND_TEXT, null);
            }
            catch (Exception ex)
            {
                return ExceptionHandler(ex, "CloseHost", true);
            }

            return "";
        }
    }
}
