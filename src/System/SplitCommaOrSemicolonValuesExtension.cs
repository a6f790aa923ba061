/*
 * Splits a setting on commas and semicolons, trims each piece and drops blank ones. For example, "
 * a, ;b " gives ["a","b"], and a null or blank setting gives an empty array.
 */
using System;
using System.Linq;

namespace System
{
    public static class SplitCommaOrSemicolonValuesExtension
    {
        public static string[] SplitCommaOrSemicolonValues(this string setting)
        {
            if(string.IsNullOrEmpty(setting) || setting.Trim() == "")
            {
                return new string[0];
            }
            return setting
            .Split(';', ',')
            .Where(t=>!string.IsNullOrWhiteSpace(t))
            .Select(t=>t.Trim())
            .ToArray();
        }
    }
}
