/*
 * Builds starter SQL text for label templates by reflection over model types. Each generator
 * writes a comment header that lists the properties of the caller's type T, then of the standard
 * input and output models, each with its CustomQueryParam description. It ends with a select that
 * echoes each property of T back as a column of the same name. The can-print variant also appends
 * the standard output columns as quoted literals holding their constructor defaults.
 */
using DrateVex.LabelPrinting.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace DrateVex.LabelPrinting.Other
{
    /// <summary>
    /// Generates default SQL query templates for label printing
    /// </summary>
    public static class QueryFileGenerator
    {
        public static string GenerateDefaultDataQuery<T>() {
            var sb=new StringBuilder();
            sb.AppendLine(string.Format("-- Passed in parameters"));
            foreach (PropertyInfo p in typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                // {0,-25} left-aligns the name in a 25-character column so the descriptions line
                // up; a longer name pushes its description to the right.
                sb.AppendLine(string.Format("-- @{0,-25}{1}", p.Name, GetDescription(p)));
            }
            sb.AppendLine(string.Format("-- Passed in standard parameters"));
            foreach (PropertyInfo p in (typeof(StandardDataQueryInputFields)).GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                sb.AppendLine(string.Format("-- @{0,-25}{1}", p.Name, GetDescription(p)));
            }
            sb.AppendLine(string.Format("-- Output / control parameters that can be returned, you can include your own fields too, they will show up in a label designer after a printout."));
            foreach (PropertyInfo p in (typeof(StandardDataQueryOutputFields)).GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                sb.AppendLine(string.Format("-- {0,-25}{1}", p.Name, GetDescription(p)));
            }
            sb.AppendLine("");
            sb.AppendLine("select ");
            // Joining with a comma and newline leaves no trailing comma after the last column; a T
            // with no public properties gives an empty select list.
            sb.AppendLine(string.Join(","+Environment.NewLine,
                                            (from p in typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public)
                                            select string.Format("\t @{0,-18} as [{1}]",p.Name,p.Name))
                                            .ToArray()
                                            ));
            sb.AppendLine();
            return sb.ToString();
        }

        /// <summary>
        /// Takes the first CustomQueryParamAttribute found, including inherited ones, and returns
        /// an empty string when the property has none.
        /// </summary>
        private static string GetDescription(PropertyInfo p)
        {
            return (from t in p.GetCustomAttributes(typeof(CustomQueryParamAttribute), true) select((t as CustomQueryParamAttribute).Description))
                .FirstOrDefault()??"";
        }

        public static string GenerateDefaultCanDoQuery<T>()
        {
            var sb = new StringBuilder();
            sb.AppendLine(string.Format("-- Passed in parameters"));
            sb.AppendLine("");
            foreach (PropertyInfo p in typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                sb.AppendLine(string.Format("-- @{0,-25}{1}", p.Name, GetDescription(p)));
            }
            sb.AppendLine("");
            sb.AppendLine("");
            
            sb.AppendLine(string.Format("-- Passed in standard parameters"));
            sb.AppendLine("");
            foreach (PropertyInfo p in (typeof(StandardCanPrintInputFields)).GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                sb.AppendLine(string.Format("-- @{0,-25}{1}", p.Name, GetDescription(p)));
            }
            sb.AppendLine("");
            sb.AppendLine("");
            
            
            sb.AppendLine(string.Format("-- Output / control parameters that can be returned, you can include your own fields too, they will show up in a label designer after a printout."));
            sb.AppendLine("");
            foreach (PropertyInfo p in (typeof(StandardCanPrintOutputFields)).GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                sb.AppendLine(string.Format("-- {0,-25}{1}", p.Name, GetDescription(p)));
            }
            // A fresh instance supplies the constructor defaults, which go into the select as
            // quoted literals; for example, CAN_PRINT yields '1' as [CAN_PRINT] and CUSTOM_PROMPT
            // yields '' as [CUSTOM_PROMPT].
            var stdout = new StandardCanPrintOutputFields();
            List<String> fields = new List<string>();
            sb.AppendLine("");
            sb.AppendLine("select ");
            fields.AddRange(
                                    (from p in typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public)
                                    select string.Format("\t @{0,-18} as [{1}]", p.Name, p.Name))
                );
            fields.AddRange(
                                            (from p in typeof(StandardCanPrintOutputFields).GetProperties(BindingFlags.Instance | BindingFlags.Public)
                                            select string.Format("\t {0,-18} as [{1}]","'" + p.GetValue(stdout,null).ToString()+"'",p.Name))
                                            
            );
            sb.AppendLine(string.Join("," + Environment.NewLine, fields.ToArray()));
            sb.AppendLine();
            return sb.ToString();
        }
    }
}
