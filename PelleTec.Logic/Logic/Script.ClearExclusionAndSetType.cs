/*
 * Script commands that empty the shared exclusion list and set the transfer type of the current
 * session. Each command first shows a header message, then acts, and on success returns the string
 * read from entry 10640 of EncodedStringTable. SetType accepts only the two FTP store classes
 * together with ASCII or BINARY. Any other case throws a PelleTecCommandException, which
 * ExceptionHandler turns into the returned string.
 */
using App;
using System.Linq;
using System;
using System.IO;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {

        


        /// <summary>
        /// Empties both the upload and the download sides of exclusionList, the list held by this
        /// Script instance.
        /// </summary>
        protected string ClearExclusion()
        {
            ShowMessage(EncodedStringTable.ReadString(17515), MessageStyle.Command_Header);
            exclusionList.ClearUpload();
            exclusionList.ClearDownload();
            return EncodedStringTable.ReadString(10640);
        }

        protected string SetType(FTPTransferType param)
        {
            try
            {
                // The header is shown before any check, so it still appears when the command is
                // then rejected.
                switch (param)
                {
                    case FTPTransferType.ASCII:
                        ShowMessage(EncodedStringTable.ReadString(17548), MessageStyle.Command_Header);
                        break;
                    case FTPTransferType.BINARY:
                        ShowMessage(EncodedStringTable.ReadString(17577), MessageStyle.Command_Header);
                        break;
                    case FTPTransferType.EBCDIC:
                        ShowMessage(EncodedStringTable.ReadString(17608), MessageStyle.Command_Header);
                        break;
                }

                // Sessions are compared by exact type, so a subclass of a listed store is not
                // matched and ends in the final else with code 18003. The SFTP check runs first,
                // so SFTP with EBCDIC reports 18001, not 18002.
                if (session.GetType() == typeof(SftpStorageProvider))
                {
                    throw new PelleTecCommandException() { error_message = EncodedStringTable.ReadString(17639), error_code = 18001 };
                }

                if (param == FTPTransferType.EBCDIC)
                {
                    throw new PelleTecCommandException() { error_message = EncodedStringTable.ReadString(17835), error_code = 18002 };
                }

                if (session.GetType() == typeof(FtpFileStore2))
                {
                    if (param == FTPTransferType.BINARY)
                    {
                        ShowMessage(EncodedStringTable.ReadString(17930), MessageStyle.Normal);
                        ((FtpFileStore2)session).SetTransferType(FtpFileStore2.TransferKind.Binary);
                    }
                    if (param == FTPTransferType.ASCII)
                    {
                        ShowMessage(EncodedStringTable.ReadString(18003), MessageStyle.Normal);
                        ((FtpFileStore2)session).SetTransferType(FtpFileStore2.TransferKind.Ascii);
                    }
                }
                else if (session.GetType() == typeof(FtpFileStore))
                {
                    if (param == FTPTransferType.BINARY)
                    {
                        ShowMessage(EncodedStringTable.ReadString(17930), MessageStyle.Normal);
                        ((FtpFileStore)session).SetTransferType(FtpFileStore.TransferKind.Binary);
                    }
                    // For this store, ASCII maps to TransferKind.Default, while FtpFileStore2 gets
                    // TransferKind.Ascii.
                    if (param == FTPTransferType.ASCII)
                    {
                        ShowMessage(EncodedStringTable.ReadString(18003), MessageStyle.Normal);
                        ((FtpFileStore)session).SetTransferType(FtpFileStore.TransferKind.Default);
                    }
                }
                else
                {
                    throw new PelleTecCommandException() { error_message = EncodedStringTable.ReadString(18074), error_code = 18003 };
                }
                return EncodedStringTable.ReadString(10640);
            }
            catch (Exception ex)
            {
                // Every exception, including the command exceptions thrown above, ends here, and
                // the string from ExceptionHandler is returned instead of being rethrown.
                return ExceptionHandler(ex, EncodedStringTable.ReadString(18115), false);
            }
        }
    }
}
