// Not built: this wildcard match rests on hidden strings; its callers use Script.ExclusionList.WildcardMatch, which does the same job with visible text.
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
    public class FtpFileStore
    {
        /// <summary>
        /// The pattern is escaped first, so only the tokens replaced afterwards have special
        /// meaning. Matching ignores case.
        /// </summary>
        private Boolean MatchesWildcard(string name, string pattern)
        {
            Regex regex = new Regex(EncodedStringTable.ReadString(11481) + Regex.Escape(pattern).Replace(EncodedStringTable.ReadString(11484), EncodedStringTable.ReadString(11489)).Replace(EncodedStringTable.ReadString(11494), EncodedStringTable.ReadString(1741)) + EncodedStringTable.ReadString(11499), RegexOptions.IgnoreCase);
            return regex.IsMatch(name);
        }
    }
}
