using System;

namespace App
{
    /// <summary>
    /// A failure of a server session. ErrorCode: 17000 + FTP reply code, 16000 + session status,
    /// 18001-18005 for the stores' own checks, else a Win32 code or 0.
    /// </summary>
    public class FileStoreException : Exception
    {
        public int ErrorCode;
        public string ErrorMessage;
    }
}
