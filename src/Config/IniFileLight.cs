/*
 * Reads a line-based text file into named sections of name-value pairs, keeping the last comment
 * line seen before each section or pair, and can write that data back out. Both loading
 * constructors go through Load, Read and Write work on the nested dictionaries, and Save writes
 * them out in dictionary order. Populate and WriteBack link the data to object properties marked
 * with IniAttribute: Populate reads each value, decrypts password values and converts the text to
 * the property type. WriteBack does the reverse through ObjectToString, Encrypt and Write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace DrateVex.Config
{
    /// <summary>
    /// An Ini File which supports one dimension of hierarchy Sections are encapsulated in brackets ([]) 
    /// at the top level, with no top level name-value pairs allowed.  Comments Are allowed, and are ended
    /// by either a newline or ';' or '#'
    /// </summary>
    internal class IniFileLight
    {
        /// <summary>
        /// Returns the live dictionary, not a copy, so callers' changes show up in Save; section
        /// and key lookups use the default case-sensitive comparer.
        /// </summary>
        internal Dictionary<String, Dictionary<String, String>> Sections
        {
            get { return _sections; }
        }

        /// <summary>
        /// Keys are the section name for a section comment, "section.name" for a pair's comment,
        /// and "" for a comment left over after the last pair or section.
        /// </summary>
        internal Dictionary<String, String> Comments
        {
            get { return _comments; }
        }

        private readonly Dictionary<String, String> _comments = new Dictionary<String, String>();
        private readonly Dictionary<String, Dictionary<String, String>> _sections = new Dictionary<String, Dictionary<String, String>>();

        /// <summary>
        /// These are static and shared by every instance; Save writes the brackets and '=' as
        /// literal text, so changing these affects only Load.
        /// </summary>
        internal static char EqualitySign = '=';
        internal static char SectionOpenBracket = '[';
        internal static char SectionCloseBracket = ']';

        internal static char CommentStart1 = ';';
        internal static char CommentStart2 = '#';

        internal IniFileLight(String path)
        {
            // A missing file leaves an empty instance rather than throwing.
            if(!File.Exists(path))
                return;
            var file = File.OpenText(path);
            Load(file);
            file.Close();
        }

        internal IniFileLight(StreamReader stream)
        {
            Load(stream);
        }

        internal IniFileLight()
        {
        }

        /// <summary>
        /// Gives "" for a missing section or key, never null, so ConvertTo falls back to the
        /// default for non-String targets.
        /// </summary>
        internal String Read(String section, String val)
        {
            if (!Sections.ContainsKey(section))
                return "";
            if (!Sections[section].ContainsKey(val))
                return "";
            return Sections[section][val];
        }

        /// <summary>
        /// Creates the section on demand, then adds the pair or overwrites an existing value.
        /// </summary>
        internal void Write(String section, String name, String val)
        {
            if (!_sections.ContainsKey(section))
            {
                _sections.Add(section, new Dictionary<String, String>());
            }
            if (!_sections[section].ContainsKey(name))
            {
                _sections[section].Add(name, val);
                return;
            }
            _sections[section][name] = val;
        }

        private void Load(StreamReader reader)
        {
            // Stays null until the first header, so pairs before any header fail the header test
            // and are dropped.
            String currentSection = null;
            String currentComment = null;

            if (reader == null)
                return;

            while (reader.Peek() != -1)
            {
                String readLine = reader.ReadLine();
                if (readLine == null)
                    continue;

                readLine = readLine.Trim();
                if (readLine.Length <= 0)
                    continue;
                // Only lines that start with ';' or '#' count as comments. Each comment line
                // replaces the previous one, so only the last one before a pair or header is kept.
                // A bare ';' keeps the earlier comment.
                if (readLine[0] == CommentStart1 || readLine[0] == CommentStart2)
                {
                    if (readLine.Length > 1)
                        currentComment = readLine.Substring(1);
                    continue;
                }

                if (currentSection != null)
                {
                    Int32 split = readLine.IndexOf(EqualitySign);
                    // Splits at the first '=', so values may contain '='. Rejects a leading '='
                    // and an empty value. For example, "Port = 80" gives split 5, name "Port" and
                    // value "80", while "Port=" falls through and is dropped.
                    if (split > 0 && split < readLine.Length - 1)
                    {
                        String name = readLine.Substring(0, split).TrimEnd();
                        String val = readLine.Substring(split + 1, readLine.Length - split - 1).TrimStart();
                        if (currentComment != null)
                        {
                            // A pair "Port" under section "Net" stores its comment as "Net.Port".
                            var key = currentSection + "." + name;
                            if (_comments.ContainsKey(key))
                                _comments[key] = currentComment;
                            else
                                _comments.Add(key, currentComment);
                            currentComment = null;
                        }

                        // For duplicate names in a section, the last one wins.
                        if (_sections[currentSection].ContainsKey(name))
                            _sections[currentSection][name] = val;
                        else
                            _sections[currentSection].Add(name, val);
                        continue;
                    }
                }
                // Needs at least three characters, so "[]" is skipped; "[ Net ]" becomes section
                // "Net".
                if (readLine.Length <= 2 || readLine[0] != SectionOpenBracket || readLine[readLine.Length - 1] != SectionCloseBracket)
                    continue;
                currentSection = readLine.Substring(1, readLine.Length - 2).Trim();

                if (currentComment != null)
                {
                    var key = currentSection;
                    if (_comments.ContainsKey(key))
                        _comments[key] = currentComment;
                    else
                        _comments.Add(key, currentComment);
                    currentComment = null;
                }

                // A repeated header reuses the existing dictionary, so its pairs merge into it.
                if (!_sections.ContainsKey(currentSection))
                    _sections.Add(currentSection, new Dictionary<String, String>());
            }

            // A comment with nothing after it is kept under "" so Save can write it at the end.
            if (currentComment == null || _comments.ContainsKey(""))
                return;
            _comments.Add("", currentComment);
        }

        /// <summary>
        /// Every comment is written back with ';', even if it was read after '#'.
        /// </summary>
        internal void Save(StreamWriter writer)
        {
            lock (_sections)
            {
                foreach (KeyValuePair<String, Dictionary<String, String>> item in _sections)
                {
                    if (_comments.ContainsKey(item.Key))
                        writer.WriteLine(CommentStart1.ToString() + _comments[item.Key]);

                    writer.WriteLine("[" + item.Key + "]");

                    

                    foreach (KeyValuePair<String, String> entry in item.Value)
                    {
                        var key = item.Key + "." + entry.Key;
                        if(_comments.ContainsKey(key))
                            writer.WriteLine(CommentStart1.ToString() + _comments[key]);

                        writer.WriteLine(entry.Key + "=" + entry.Value);
                    }
                }

                // Written last, so reloading the output files it under "" again.
                if (_comments.ContainsKey(""))
                    writer.WriteLine(CommentStart1.ToString() + _comments[""]);
            }
        }

        internal void Save(String path)
        {
            // CreateText replaces any existing file.
            var file = File.CreateText(path);
            Save(file);
            file.Close();
        }

        /// <summary>
        /// A String target returns the raw text, even null or empty, before the empty check. For
        /// other types, empty text gives defaultValue. Parse errors and unsupported types are
        /// caught by the catch, so they also give defaultValue.
        /// </summary>
        public static Object ConvertTo(String value, Type t, Object defaultValue)
        {
            try
            {
                if (t == typeof(String))
                    return value;

                if (String.IsNullOrEmpty(value))
                    return defaultValue;

                if (t == typeof(Boolean))
                    return Boolean.Parse(value);

                if (t == typeof(Int32))
                    return Int32.Parse(value);

                if (t == typeof(UInt32))
                    return UInt32.Parse(value);

                if (t == typeof(Byte))
                    return Byte.Parse(value);

                if (t == typeof(Int64))
                    return Int64.Parse(value);

                if (t == typeof(UInt64))
                    return UInt64.Parse(value);

                if (t == typeof(decimal))
                    return decimal.Parse(value);

                if (t == typeof(Double))
                    return Double.Parse(value);

                // The text is an OLE Automation date: whole days plus a fraction, where .5 means
                // noon.
                if (t == typeof(DateTime))
                    return DateTime.FromOADate(Double.Parse(value));

                throw new Exception("Unsupported data type");
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// A null value gives null. For a non-password property, Write stores null and Save writes
        /// "name=", which Load later drops, so the default comes back on the next Populate.
        /// </summary>
        public static String ObjectToString(Object value, Type t)
        {
            if (value == null)
                return null;

            // Matches the FromOADate branch of ConvertTo so that DateTime values survive a save
            // and reload.
            if (t == typeof(DateTime))
                return ((DateTime)value).ToOADate().ToString();

            return value.ToString();
        }

        /// <summary>
        /// Only properties with both a getter and a setter are handled. The key is the property
        /// name unless attr.Key is set. Every IniAttribute on a property is processed in turn.
        /// </summary>
        internal void Populate(Object highLevelObject)
        {
            foreach (PropertyInfo info in highLevelObject.GetType().GetProperties())
            {
                if (!info.CanRead || !info.CanWrite)
                    continue;

                foreach (Attribute attribute in Attribute.GetCustomAttributes(info))
                {
                    var attr = attribute as IniAttribute;
                    if (attr == null)
                        continue;

                    var val = Read(attr.Section, String.IsNullOrEmpty(attr.Key) ? info.Name : attr.Key);

                    if (attr.IsPassword)
                        val = Encryption.Decrypt(val);

                    // For String properties a missing key gives "" rather than attr.DefaultValue,
                    // because ConvertTo returns strings before checking for empty text.
                    Object objVal = ConvertTo(val, info.PropertyType, attr.DefaultValue);
                    
                    try
                    {
                        info.SetValue(highLevelObject, objVal, null);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// This only updates the in-memory sections; call Save to write them to disk.
        /// </summary>
        internal void WriteBack(Object highLevelObject)
        {
            foreach (PropertyInfo info in highLevelObject.GetType().GetProperties())
            {
                if (!info.CanRead || !info.CanWrite)
                    continue;

                foreach (Attribute attribute in Attribute.GetCustomAttributes(info))
                {
                    var attr = attribute as IniAttribute;
                    if (attr == null)
                        continue;

                    Object objVal = info.GetValue(highLevelObject, null);
                    String val = ObjectToString(objVal, info.PropertyType);

                    if (attr.IsPassword)
                        val = Encryption.Encrypt(val);

                    Write(attr.Section, String.IsNullOrEmpty(attr.Key) ? info.Name : attr.Key, val);
                }
            }
        }
    }
}
