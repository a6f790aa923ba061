/*
 * Exports objects to CSV and imports CSV into objects. The columns are the public properties of
 * the type that can be both read and written and lack CsvIgnoreProperty. CsvExport writes a header
 * of property names and then one line per object. CsvImport matches header names to those
 * properties case-insensitively and refuses a file missing a required column. It then builds one
 * object per non-blank line and hands it, with the line's raw fields, to a callback. Reading
 * splits on commas only, so Import expects comma-separated lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using DrateVex.Web.Helper.CsvFiles;

namespace DrateVex.Web.Helper.CsvFiles
{
    /// <summary>
    /// The property is not a column of the CSV file.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CsvIgnorePropertyAttribute : Attribute { }

    /// <summary>
    /// A CSV file without this column is refused.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CsvRequiredPropertyAttribute : Attribute { }
}

namespace DrateVex.Web.Helper
{
    static class CsvColumns
    {
        internal static PropertyInfo[] Of(Type t)
        {
            return t.GetProperties().Where(p => p.CanRead && p.CanWrite && !p.IsDefined(typeof(CsvIgnorePropertyAttribute), true)).ToArray();
        }

        internal static string Quote(string s, string separator)
        {
            if (s == null) return "";
            // A value is quoted when it holds the separator, a quote or a newline, and inner
            // quotes are doubled: a"b becomes "a""b".
            return s.Contains(separator) || s.Contains("\"") || s.Contains("\n") ? "\"" + s.Replace("\"", "\"\"") + "\"" : s;
        }

        internal static List<string> Split(string line)
        {
            var fields = new List<string>();
            var sb = new StringBuilder();
            var quoted = false;
            for (var i = 0; i < line.Length; i++)
            {
                var c = line[i];
                // Inside quotes a doubled quote is one literal quote; any other quote toggles
                // quoted mode and is dropped, so "a,b",c gives the fields a,b and c.
                if (quoted && c == '"' && i + 1 < line.Length && line[i + 1] == '"') { sb.Append('"'); i++; }
                else if (c == '"') quoted = !quoted;
                else if (c == ',' && !quoted) { fields.Add(sb.ToString()); sb.Clear(); }
                else sb.Append(c);
            }
            // The last field is added after the loop, so an empty line gives one empty field and a
            // trailing comma gives an empty last field.
            fields.Add(sb.ToString());
            return fields;
        }
    }

    /// <summary>
    /// Writes objects as CSV: a header of property names, then a line for each object.
    /// </summary>
    public class CsvExport<T>
    {
        public void Write(TextWriter writer, IEnumerable<T> items, string separator)
        {
            var columns = CsvColumns.Of(typeof(T));
            writer.WriteLine(string.Join(separator, columns.Select(p => p.Name)));
            foreach (var item in items)
                writer.WriteLine(string.Join(separator, columns.Select(p => CsvColumns.Quote(Convert.ToString(p.GetValue(item, null)), separator))));
        }
    }

    /// <summary>
    /// Reads a CSV file with a header line into objects. Columns that are not properties of T are
    /// skipped; propertyNames holds the columns that are.
    /// </summary>
    public class CsvImport<T> where T : new()
    {
        /// <summary>
        /// After Import it maps each matched property name to its column index; when the header
        /// names a property twice, the later index wins.
        /// </summary>
        public Dictionary<string, int> propertyNames = new Dictionary<string, int>();

        public void Import(StreamReader reader, Action<T, List<string>> onRecord)
        {
            var columns = CsvColumns.Of(typeof(T)).ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);
            // A reader with no lines gives an empty header, so no property matches, and Import
            // then fails only if T has required columns.
            var header = CsvColumns.Split(reader.ReadLine() ?? "");
            for (var i = 0; i < header.Count; i++)
                if (columns.ContainsKey(header[i].Trim()))
                    propertyNames[columns[header[i].Trim()].Name] = i;

            var missing = columns.Values.Where(p => p.IsDefined(typeof(CsvRequiredPropertyAttribute), true) && !propertyNames.ContainsKey(p.Name)).Select(p => p.Name).ToList();
            if (missing.Any())
                throw new Exception("Required column(s) missing: " + string.Join(", ", missing));

            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // Blank or whitespace-only lines produce no record.
                if (line.Trim() == "") continue;
                var fields = CsvColumns.Split(line);
                var record = new T();
                foreach (var column in propertyNames)
                {
                    var p = columns[column.Key];
                    // A line shorter than the header gives empty text for the columns it lacks.
                    var text = column.Value < fields.Count ? fields[column.Value] : "";
                    var type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                    // Empty text gives null for non-string properties and "" for strings; other
                    // text is converted to the property's type, or its underlying type when
                    // nullable, so "5" for an int? property gives 5.
                    p.SetValue(record, text == "" && type != typeof(string) ? null : Convert.ChangeType(text, type), null);
                }
                onRecord(record, fields);
            }
        }
    }
}
