/*
 * Parses a string of semicolon-separated name=value pairs into a dictionary.
 */
using System;
using System.Collections.Generic;

namespace DrateVex.Utility
{
    public class StringSplitter
    {
        public static Dictionary<string, string> ParseSemicolonValues(string s)
        {
            var ret = new Dictionary<string, string>();
            foreach (var part in s.Split(';'))
            {
                string name;
                string value = null;
                var equalSignIndex = part.IndexOf('=');
                if (equalSignIndex == -1)
                    name = part;
                else
                {
                    name = part.Substring(0, equalSignIndex);
                    value = part.Length > equalSignIndex
                                ? part.Substring(equalSignIndex + 1)
                                : "";
                }
                // Only the first '=' splits a part, and later duplicates overwrite earlier ones;
                // for example, "x=1;y;x=2=3" gives x → "2=3" and y → null, and "a=" maps a to an
                // empty string.
                ret[name] = value;
            }
            return ret;
        }
    }
}
