// Not built: the other version of these members is the one built.
using App.Ftp;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        /// <summary>
        /// This validates the text as a port number and stores it on the current conversation
        /// object. The object is matched by exact runtime type against FtpClientAdapter, SftpClient
        /// and ExplicitTlsProtocol, so any other type, even a subclass of one of these, ends at the
        /// unsupported-protocol error. Success sets portConfigured, which makes SetProtocol keep
        /// this port.
        /// </summary>
        protected string SetPort(string param) {
            try {
                ShowMessage(Resources.Resources.s_port_given_param + param + Resources.Resources.s_port_example);
                int param_int;
                // Text that int.TryParse rejects, such as "21a", a blank or a value beyond int
                // range, fails with general_error.
                if (!int.TryParse(param, out param_int)) {
                    throw new PelleTecCommandException() { error_message = Resources.Resources.PelleTecCommandException_invalid_port, error_code = Constants.general_error };
                }
                // Both bounds are inclusive. A number outside min_port..max_port fails with
                // min_port_max_port_error, a different code from the one for non-numeric text.
                if (param_int > Constants.max_port || param_int < Constants.min_port) {
                    throw new PelleTecCommandException() { error_message = Resources.Resources.PelleTecCommandException_invalid_port, error_code = Constants.min_port_max_port_error };
                }

                // This message appears before the type check, so it is shown even when the port
                // cannot be stored.
                ShowMessage(Resources.Resources.s_port_set + param);

                if (conversation.GetType() == typeof(FtpClientAdapter)) {
                    (conversation as FtpClientAdapter).port = param_int;
                } else if (conversation.GetType() == typeof(SftpClient)) {
                    (conversation as SftpClient).port = param_int;
                } else if (conversation.GetType() == typeof(ExplicitTlsProtocol)) {
                    (conversation as ExplicitTlsProtocol).port = param_int;
                } else {
                    throw new PelleTecCommandException() { error_message = Resources.Resources.s_port_invalid_protocol, error_code = Constants.general_error };
                }

                // portConfigured is set only after a port has been stored, so a failed SetPort
                // leaves the flag as it was.
                portConfigured = true;
                return ReturnValue.ReturnValueEmpty;

            } catch (Exception e) {
                return ExceptionHandler(e, Resources.Resources.ExceptionHandler_setting_port_failed, Constants.printError);
            }
        }

        /// <summary>
        /// This replaces the conversation object with a new one for the chosen protocol, carrying
        /// over the credentials and log callback. The port is carried over too once SetPort has
        /// succeeded; otherwise each branch uses that protocol's default port constant. For
        /// example, SetPort with 2121 followed by SetProtocol SFTP leaves the new SftpClient on
        /// 2121.
        /// </summary>
        protected string SetProtocol(ProtocolType protocol) {
            try {
                // These three values are read before the old object is replaced, because the new
                // object starts without them. A null conversation throws here and the call returns
                // through ExceptionHandler.
                ConversationHost.Credentials s_credentials = (conversation.credentials);
                ConversationHost.ConversationCallback s_callback = (conversation.m_LogCallBack);
                int s_old_port = (conversation.port);
                // A protocol value with no case leaves the conversation unchanged and still
                // returns ReturnValueEmpty.
                switch (protocol) {
                    case ProtocolType.FTP: {
                            ShowMessage(Resources.Resources.s_ftp_proto_chosen, MessageStyle.Regular);
                            ShowMessage(Resources.Resources.s_ftp_encryption_none, (MessageStyle)(int)Constants.MessageStyle.GREEN);
                            // The FTP branch creates a plain FtpClientAdapter with no encryption
                            // mode to set.
                            conversation = new FtpClientAdapter();
                            conversation.credentials = s_credentials;
                            conversation.m_LogCallBack = s_callback;
                            // The default port is used only when no SetPort has succeeded in this
                            // Script.
                            if (!portConfigured) {
                                ShowMessage(Resources.Resources.s_using_default_port_number, MessageStyle.Regular);
                                (conversation as FtpClientAdapter).port = Constants.ftp_default_port;
                            } else {
                                (conversation as FtpClientAdapter).port = s_old_port;
                            }
                        }
                        break;
                    case ProtocolType.FTPS: {
                            ShowMessage(Resources.Resources.s_ftps_proto_chosen, MessageStyle.Regular);
                            ShowMessage(Resources.Resources.s_ftps_encryption_type, (MessageStyle)(int)Constants.MessageStyle.GREEN);
                            // FTPS and FTPS_EXPLICIT both set SecurityMode.Explicit. They differ
                            // only in the default port constant they fall back to.
                            conversation = new ExplicitTlsProtocol();
                            (conversation as ExplicitTlsProtocol).encryption_type = ExplicitTlsProtocol.SecurityMode.Explicit;

                            conversation.credentials = s_credentials;
                            conversation.m_LogCallBack = s_callback;
                            if (!portConfigured) {
                                ShowMessage(Resources.Resources.s_using_default_port_number, MessageStyle.Regular);
                                (conversation as ExplicitTlsProtocol).port = Constants.ftps_implicit_implicit_encrypt_data_port;
                            } else {
                                (conversation as ExplicitTlsProtocol).port = s_old_port;
                            }
                        }
                        break;
                    case ProtocolType.FTPS_IMPLICIT: {
                            ShowMessage(Resources.Resources.s_ftps_proto_chosen, MessageStyle.Regular);
                            ShowMessage(Resources.Resources.s_ftps_encryption_type_implicit, (MessageStyle)(int)Constants.MessageStyle.GREEN);
                            // FTPS_IMPLICIT uses the same ExplicitTlsProtocol class, switched to
                            // SecurityMode.Implicit with ftps_implicit_port as its default.
                            conversation = new ExplicitTlsProtocol();
                            (conversation as ExplicitTlsProtocol).encryption_type = ExplicitTlsProtocol.SecurityMode.Implicit;
                            conversation.credentials = s_credentials;
                            conversation.m_LogCallBack = s_callback;
                            if (!portConfigured) {
                                ShowMessage(Resources.Resources.s_using_default_port_number, MessageStyle.Regular);
                                (conversation as ExplicitTlsProtocol).port = Constants.ftps_implicit_port;
                            } else {
                                (conversation as ExplicitTlsProtocol).port = s_old_port;
                            }
                        }
                        break;
                    case ProtocolType.FTPS_EXPLICIT: {
                            ShowMessage(Resources.Resources.s_ftps_proto_chosen, MessageStyle.Regular);
                            ShowMessage(Resources.Resources.s_ftps_encryption_type_explicit, (MessageStyle)(int)Constants.MessageStyle.GREEN);
                            conversation = new ExplicitTlsProtocol();
                            (conversation as ExplicitTlsProtocol).encryption_type = ExplicitTlsProtocol.SecurityMode.Explicit;
                            conversation.credentials = s_credentials;
                            conversation.m_LogCallBack = s_callback;
                            if (!portConfigured) {
                                ShowMessage(Resources.Resources.s_using_default_port_number, MessageStyle.Regular);
                                (conversation as ExplicitTlsProtocol).port = Constants.ftps_explicit_port;
                            } else {
                                (conversation as ExplicitTlsProtocol).port = s_old_port;
                            }
                        }
                        break;
                    case ProtocolType.FTPS_EXPLICIT_ENCRYPT_DATA: {
                            ShowMessage(Resources.Resources.s_ftps_proto_chosen, MessageStyle.Regular);
                            ShowMessage(Resources.Resources.s_ftps_encryption_type_explicit_encrypt_data, (MessageStyle)(int)Constants.MessageStyle.GREEN);
                            // This branch sets SecurityMode.ExplicitEncryptDataConnection and has
                            // its own default port constant.
                            conversation = new ExplicitTlsProtocol();
                            (conversation as ExplicitTlsProtocol).encryption_type = ExplicitTlsProtocol.SecurityMode.ExplicitEncryptDataConnection;
                            conversation.credentials = s_credentials;
                            conversation.m_LogCallBack = s_callback;
                            if (!portConfigured) {
                                ShowMessage(Resources.Resources.s_using_default_port_number, MessageStyle.Regular);
                                (conversation as ExplicitTlsProtocol).port = Constants.ftps_explicit_encrypt_data_port;
                            } else {
                                (conversation as ExplicitTlsProtocol).port = s_old_port;
                            }
                        }
                        break;
                    case ProtocolType.SFTP: {
                            ShowMessage(Resources.Resources.s_sftp_proto_chosen, MessageStyle.Regular);
                            ShowMessage(Resources.Resources.s_sftp_encryption_type, (MessageStyle)(int)Constants.MessageStyle.GREEN);
                            // SFTP uses SftpClient, falling back to sftp_default_port when no port
                            // was configured.
                            conversation = new SftpClient();
                            conversation.credentials = s_credentials;
                            conversation.m_LogCallBack = s_callback;
                            if (!portConfigured) {
                                ShowMessage(Resources.Resources.s_using_default_port_number, MessageStyle.Regular);
                                (conversation as SftpClient).port = Constants.sftp_default_port;
                            } else {
                                (conversation as SftpClient).port = s_old_port;
                            }
                        }
                        break;
                }


                // Every handled protocol ends here with the empty return value. Errors from any
                // branch return through ExceptionHandler instead.
                return ReturnValue.ReturnValueEmpty;
            } catch (Exception e) {
                return ExceptionHandler(e, Resources.Resources.ExceptionHandler_set_protocol, Constants.printError);
            }
        }
    }
}
