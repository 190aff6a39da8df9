// Not built: the other version of these members is the one built.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.IO;
using System.Text.RegularExpressions;
using Rebex.IO;
using Rebex.Net;
using LogicNP.CryptoLicensing;
using MailBee;
using PelleTec;
using System.CodeDom.Compiler;
using PelleTec.Log;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using App.Ftp;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        /// <summary>
        /// Remote checks go through this connection and require CheckConnection to succeed first.
        /// </summary>
        private ConversationHost conversation;
    }
}
