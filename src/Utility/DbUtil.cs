/*
 * Builds SQL text fragments from values: comma-separated lists for IN clauses and single-quoted
 * string literals.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
using System.Text;
using DrateVex.Model;

namespace DrateVex.Utility
{
    class DbUtil
    {

        /// <summary>
        /// Example: {3, 7} gives "3,7"; an empty sequence gives "-1", so an IN list built from it
        /// is never empty.
        /// </summary>
        public static String JoinCommaValues(IEnumerable<Int64> items)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (long current in items)
            {
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.Append(",");
                }
                stringBuilder.Append(String.Format("{0}", current));
            }

            if(String.IsNullOrEmpty(stringBuilder.ToString()))
                return "-1";

            return stringBuilder.ToString();
        }
        /// <summary>
        /// Each string is quoted through SafeSqlLiteral; an empty sequence returns a fixed quoted
        /// literal so the IN list is not empty.
        /// </summary>
        public static string JoinCommaValues(IEnumerable<string> items)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (string current in items)
            {
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.Append(",");
                }
                stringBuilder.Append(SafeSqlLiteral(current));
            }

            if (String.IsNullOrEmpty(stringBuilder.ToString()))
                return "'________________'";

            return stringBuilder.ToString();
        }


        /// <summary>
        /// Wraps the text in single quotes and doubles any quote inside it: it's becomes 'it''s'. A
        /// null input throws NullReferenceException.
        /// </summary>
        public static string SafeSqlLiteral(string inputSql)
        {
            return "'" + inputSql.Replace("'", "''") + "'";
        }

        /// <summary>
        /// An empty array returns only whitespace, so the filter drops out of the query; otherwise
        /// {"a","b"} gives " AND  col IN ('a','b') ". The column name is inserted as given, without
        /// quoting.
        /// </summary>
        internal static string CreateMultiSelectionOptionalFilter(string column, string[] values)
        {
            bool firstTime = true;
            StringBuilder sb = new StringBuilder();

            if (values.Length == 0)
                return " " + " ";

            sb.Append(" AND " + " " + column + " IN (");
            for (int i = 0; i < values.Length; i++)
            {
                string current = values[i];
                if (!firstTime)
                    sb.Append(",");

                sb.Append(SafeSqlLiteral(current));
                firstTime = false;
            }
            sb.Append(") ");

            return sb.ToString();
        }
    }
}
