// Not built: this wildcard match rests on hidden strings; its callers use Script.ExclusionList.WildcardMatch, which does the same job with visible text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Linq;
using System.Text.RegularExpressions;

namespace App
{
    internal class FtpFileStore2
    {
        private bool MatchesMask(string name, string mask)
        {
            Regex regex = new Regex(EncodedStringTable.ReadString(11481) + Regex.Escape(mask).Replace(EncodedStringTable.ReadString(11484), EncodedStringTable.ReadString(11489)).Replace(EncodedStringTable.ReadString(11494), EncodedStringTable.ReadString(1741)) + EncodedStringTable.ReadString(11499), RegexOptions.IgnoreCase);
            return regex.IsMatch(name);
        }
    }
}
