/*
 * Sends plain-text email with an optional file attachment through one MailBee SMTP client that is
 * created lazily and held by the script. The client is stored in a single field, so every call
 * reuses the same instance. Callers must call SetEmailServer first, then optionally
 * SetEmailServerPort, then SendEmail. A later SetEmailServer replaces the server object, so any
 * port set earlier is lost. Each public method reports failures through ExceptionHandler in silent
 * mode and returns its string instead of throwing; on success it returns _OK.
 */
using System;
using Rebex.Security.Certificates;
using Rebex.Net;


using Rebex.Ftp;
using Rebex.Sftp;

using System.IO;


using System.Text.RegularExpressions;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {


        /// <summary>
        /// Stays null until EnsureSmtpClient runs and then lives as long as the script object.
        /// </summary>
        private MailBee.SmtpMail.Smtp smtpClient;
        private string NormalizeEmailList(string email_addresses_semi_colon_seperated)
        {
            // A null argument throws here, because Trim is called directly on it.
            string fcr_emailList = email_addresses_semi_colon_seperated.Trim();
            int quote_flag;
            // Only a trimmed value longer than six characters that starts with '|' can avoid the
            // prefix added below, and then only when its second character is not ','.
            if (fcr_emailList.Length > 6 && fcr_emailList[0] == '|')
            {
                quote_flag = fcr_emailList[1] == ',' ? 1 : 0;
            }
            else { quote_flag = 2; }



            fcr_emailList = Regex.Replace(fcr_emailList, @"\s+", ";");

            // An empty string gets no ';' here, but it still reaches the prefix step with
            // quote_flag 2 and comes back as "|".
            if (fcr_emailList.Length > 0 && fcr_emailList[fcr_emailList.Length - 1] != ';') { fcr_emailList = fcr_emailList + ";"; }



            if (quote_flag != 0)
            {
                fcr_emailList = @"|" + fcr_emailList;
            }

            return fcr_emailList;
        }

        private void EnsureSmtpClient()
        {
            // The global license key is set only once, just before the first client is
            // constructed.
            if (this.smtpClient != null) { return; }
            MailBee.Global.LicenseKey = @"YOUR-MAILBEE-LICENSE-KEY";
            this.smtpClient = new MailBee.SmtpMail.Smtp();
        }

        /// <summary>
        /// Replaces any configured server with exactly one server built from these arguments.
        /// Credentials are attached only when both the user name and the password are non-empty, so
        /// a missing password silently gives an unauthenticated server.
        /// </summary>
        protected string SetEmailServer(string server_address, string user_name, string password, SmtpSecurityProtocol security_protocol = SmtpSecurityProtocol.NOT_SET)
        {
            try
            {

                // This switch only logs; the settings themselves are applied in the second switch
                // after the server object exists.
                switch (security_protocol)
                {
                    case SmtpSecurityProtocol.NOT_SET:
                        ShowMessage("SetEmailServer @ /" + server_address + "/, /" + user_name + "/, SmtpSecurityProtocol = NOT_SET, do not use any SSL/TLS connection.");
                        break;
                    case SmtpSecurityProtocol.AUTO:
                        ShowMessage("SetEmailServer @ /" + server_address + "/, /" + user_name + "/, SmtpSecurityProtocol = AUTO, use highest supported SSL/TLS protocol but explicit if needed.");
                        break;
                    case SmtpSecurityProtocol.SSL2:
                        ShowMessage("SetEmailServer @ /" + server_address + "/, /" + user_name + "/, SmtpSecurityProtocol = SSL2, use SSL/TLS protocol explicit1. NEVER USE THIS PROTOCOL.");
                        break;
                    case SmtpSecurityProtocol.SSL3:
                        ShowMessage("SetEmailServer @ /" + server_address + "/, /" + user_name + "/, SmtpSecurityProtocol = SSL3, use SSL/TLS protocol explicit2. NEVER USE THIS PROTOCOL.");
                        break;
                    case SmtpSecurityProtocol.TLS:
                        ShowMessage("SetEmailServer @ /" + server_address + "/, /" + user_name + "/, SmtpSecurityProtocol = TLS, use SSL/TLS protocol 3 and beyond.");
                        break;
                }


                EnsureSmtpClient();

                // Clearing the list keeps index 0 the only server, which SetEmailServerPort relies
                // on.
                smtpClient.SmtpServers.Clear();
                MailBee.SmtpMail.SmtpServer srvr;
                // A null user_name or password throws here and ends up in ExceptionHandler.
                if (user_name.Length == 0 || password.Length == 0)
                {
                    srvr = new MailBee.SmtpMail.SmtpServer(server_address);
                }
                else
                {
                    srvr = new MailBee.SmtpMail.SmtpServer(server_address, user_name, password);
                }

                // NOT_SET connects plainly where the server offers no STARTTLS.
                srvr.SslMode = security_protocol == SmtpSecurityProtocol.NOT_SET
                    ? MailBee.Security.SslStartupMode.UseStartTlsIfSupported
                    : MailBee.Security.SslStartupMode.UseStartTls;
                // Every mode except NOT_SET demands STARTTLS (see the SslMode choice above), so
                // the connection fails if the server does not offer it.
                switch (security_protocol)
                {
                    case SmtpSecurityProtocol.NOT_SET:
                        srvr.SslProtocol = MailBee.Security.SecurityProtocol.None;
                        ShowMessage("Using SMTP server: " + server_address + ", plain connect or default protocol (NOT_SET/AUTO).");
                        break;
                    case SmtpSecurityProtocol.AUTO:
                        srvr.SslProtocol = MailBee.Security.SecurityProtocol.Default;
                        ShowMessage("Using SMTP server: " + server_address + ", plain connect or default protocol (NOT_SET/AUTO).");
                        break;
                    case SmtpSecurityProtocol.SSL2:
                        srvr.SslProtocol = MailBee.Security.SecurityProtocol.Ssl2;
                        ShowMessage("Using SMTP server: " + server_address + ", SmtpSecurityProtocol.SSL2, 1st SSL Layer. NEVER USE THIS PROTOCOL.");
                        break;
                    case SmtpSecurityProtocol.SSL3:
                        srvr.SslProtocol = MailBee.Security.SecurityProtocol.Ssl3;
                        ShowMessage("Using SMTP server: " + server_address + ", SmtpSecurityProtocol.SSL3, 2nd SSL Layer. NEVER USE THIS PROTOCOL.");
                        break;
                    case SmtpSecurityProtocol.TLS:
                        srvr.SslProtocol = MailBee.Security.SecurityProtocol.Tls;
                        ShowMessage("Using SMTP server: " + server_address + ", SmtpSecurityProtocol.TLS 1.0, 3rd SSL Layer, TLS1.");
                        break;

                }

                smtpClient.SmtpServers.Add(srvr);



                return _OK;
            }
            catch (System.Exception e)
            {
                return ExceptionHandler(e, "SetEmailServer", __SILENT__);
            }
        }

        /// <summary>
        /// Empty cc, bcc or attachment strings are allowed; an empty attachment string means no
        /// file is attached.
        /// </summary>
        protected string SendEmail(string from, string to, string cc, string bcc, string subject, string body, string attachment)
        {
            try
            {
                ShowMessage("About to SEND EMAIL /" + from + "/, /" + to + "/, /" + cc + "/, /" + bcc + "/, /" + subject + "/, /" + body + "/");

                EnsureSmtpClient();

                // Without this check, Send would run against an empty server list; the error tells
                // the caller to call SetEmailServer first.
                if (smtpClient.SmtpServers.Count == 0)
                {

                    throw new PelleTecCommandException { error_message = "You must SetEmailServer first!", error_code = FTPCommandExceptionCode.EH_MUST_SET_EMAIL_SERVER };
                }
                // Each address field takes the whole string and lets the library parse it, so
                // lists must already be in a form MailBee accepts.
                smtpClient.From.AsString = from;
                smtpClient.To.AsString = to;
                smtpClient.Cc.AsString = cc;
                smtpClient.Bcc.AsString = bcc;

                smtpClient.Subject = subject;
                smtpClient.BodyPlainText = body;

                // A non-empty path to a missing file aborts the send before any connection is
                // made.
                if (attachment.Length > 0)
                {
                    if (File.Exists(attachment))
                    {
                        ShowMessage(@"SendEmail() found attachment file: " + attachment);
                        smtpClient.AddAttachment(attachment);
                    }
                    else
                    {
                        throw new PelleTecCommandException { error_message = @"SendEmail() unable to locate attachment file: " + attachment + " (file does not exist)", error_code = FTPCommandExceptionCode.EH_FILE_NOT_ACCESSIBLE };
                    }
                }

                // Reaching the next line only means Send returned without an exception, which is
                // why the log message says "seems".
                smtpClient.Send();
                ShowMessage(@"..email seems to have been sent to: " + to);

                return _OK;
            }
            catch (System.Exception e)
            {
                return ExceptionHandler(e, "SendEmail()", __SILENT__);
            }
        }

        protected string SetEmailServerPort(string port_str)
        {
            try
            {
                ShowMessage("SetEmailServerPort() /" + port_str + "/");
                EnsureSmtpClient();

                if (smtpClient.SmtpServers.Count == 0)
                {

                    throw new PelleTecCommandException { error_message = "You must SetEmailServer first!", error_code = FTPCommandExceptionCode.EH_MUST_SET_EMAIL_SERVER };
                }

                // The port is checked only after conversion: 0, negative values and values above
                // 65535 are rejected, so 25, 465 and 587 pass.
                var n = MyToInt(port_str);
                if (n > 65535 || n <= 0)
                {
                    throw new PelleTecCommandException { error_message = "SetEmailServerPort argument must be an int in range of [1...65535]", error_code = FTPCommandExceptionCode.EH_BAD_PARAMETER };
                }

                // Changes only the server object that exists now; a later SetEmailServer builds a
                // new object that does not keep this port.
                smtpClient.SmtpServers[0].Port = n;
                return _OK;

            }
            catch (System.Exception e)
            {
                return ExceptionHandler(e, "SetEmailServerPort()", __SILENT__);
            }
        }
    }
}
