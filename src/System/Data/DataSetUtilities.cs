/*
 * Maps DataRow columns to and from the public instance properties of a class by matching column
 * names to property names. Read<T> fills a new object, converting each value through the private
 * Read. Write<T> copies every property into the row, and EnsureColumnsExists<T> adds the columns
 * that Write<T> needs.
 */
using System;
using System.Data;
using System.Reflection;
namespace System.Data
{
    public static class DataSetUtilities
    {
        /// <summary>
        /// A property with no column of the same name keeps its default value.
        /// </summary>
        public static T Read<T>(this DataRow row) where T : class, new()
        {
            var o = new T();
            foreach (var p in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if (row.Table.Columns.Contains(p.Name))
                    p.SetValue(o, Read(row, p));
            return o;
        }

        /// <summary>
        /// Every public property needs a column of the same name, or the row indexer throws, so
        /// call EnsureColumnsExists&lt;T&gt; first. Null property values are stored as DBNull.
        /// </summary>
        public static T Write<T>(this DataRow row, T o) where T : class, new()
        {
            foreach (var p in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
                row[p.Name] = p.GetValue(o, null) ?? (object)DBNull.Value;
            return o;
        }
        /// <summary>
        /// For the four nullable types, the cell is converted directly and any failure, a DBNull
        /// cell included, becomes null. For example, a cell "12" on an int? gives 12, and "abc"
        /// gives null.
        /// </summary>
        private static object Read(DataRow row, PropertyInfo p)
        {
            var v = row.IsNull(p.Name) ? null : row[p.Name];
            if (p.PropertyType == typeof(Nullable<DateTime>))
            {
                try
                {

                    return (DateTime)row[p.Name];
                }
                catch (Exception)
                {

                    return null;
                }

            }
            if (p.PropertyType == typeof(Nullable<int>))
            {
                try
                {

                    return Convert.ToInt32(row[p.Name]);
                }
                catch (Exception)
                {

                    return null;
                }

            }
            if (p.PropertyType == typeof(Nullable<long>))
            {
                try
                {

                    return Convert.ToInt64(row[p.Name]);
                }
                catch (Exception)
                {

                    return null;
                }

            }
            if (p.PropertyType == typeof(Nullable<decimal>))
            {
                try
                {

                    return Convert.ToDecimal(row[p.Name]);
                }
                catch (Exception)
                {

                    return null;
                }

            }
            // Other types use Convert.ChangeType to the underlying type, and failures here are not
            // caught.
            return v == null ? null : Convert.ChangeType(v, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
        }

        public static void EnsureColumnsExists<T>(this DataTable dataTable)
        {
            foreach (var p in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!dataTable.Columns.Contains(p.Name))
                {
                    // An int? property yields an int column, which still accepts DBNull.
                    dataTable.Columns.Add(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
                }
            }
        }
    }
}
