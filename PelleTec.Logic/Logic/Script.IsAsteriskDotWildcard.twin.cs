// Not built: the other version of these members is the one built.
using System;
using System.Collections.Generic;
using System.IO;

namespace PelleTec.Logic
{
    public abstract partial class Script
    {
        /// <summary>
        /// Accepts "*." followed by text without '*' or '?'. "*.bak" and "*." pass; "*.*", "*.b?k"
        /// and "x.bak" fail. "*." leads to an empty extension, so "data.xml" becomes "data.".
        /// </summary>
        protected bool IsAsteriskDotWildcard(string s) {
            if (s == null || s.Length < 2)
                return false;
            if (s[0] != '*')
                return false;
            if (s[1] != '.')
                return false;
            if (s.IndexOf('*', 2) != -1)
                return false;
            if (s.IndexOf('?', 2) != -1)
                return false;

            return true;
        }
    }
}
