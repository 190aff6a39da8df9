// Not built: this wildcard match rests on hidden strings; its callers use Script.ExclusionList.WildcardMatch, which does the same job with visible text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace App
{
    public class SftpStorageProvider
    {
		private bool MatchesMask(string name, string mask)
		{
            // The mask is escaped first, so only the wildcard tokens swapped in afterwards act as
            // patterns and every other character matches literally. Matching ignores case, and the
            // regex is rebuilt on each call.
            var regex = new System.Text.RegularExpressions.Regex(EncodedStringTable.ReadString(11481) + System.Text.RegularExpressions.Regex.Escape(mask).Replace(EncodedStringTable.ReadString(11484), EncodedStringTable.ReadString(11489)).Replace(EncodedStringTable.ReadString(11494), EncodedStringTable.ReadString(1741)) + EncodedStringTable.ReadString(11499), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			return regex.IsMatch(name);
		}
    }
}
