/*
 * Reads ORM mapping attributes by reflection: it lists which properties are mapped as fields and
 * works out the store table name of an entity type.
 */
using System.Reflection;
using System.Linq;
using OpenNETCF.ORM;

namespace DrateVex.Model
{
    public class Util
    {
        /// <summary>
        /// Returns the names of the public properties that carry FieldAttribute directly;
        /// attributes inherited from overridden members are ignored.
        /// </summary>
        public static string[] GetFieldNames(System.Type t)
        {
            return (from p in t.GetProperties()
                    where p.GetCustomAttributes(typeof(FieldAttribute), false).Length > 0
                    select p.Name).ToArray();
        }

        /// <summary>
        /// Uses NameInStore from the first EntityAttribute, and falls back to the type name when
        /// the attribute is absent or its name is empty.
        /// </summary>
        internal static string GetTableName(System.Type type)
        {
            string tableName = "";

            var attribs = type.GetCustomAttributes(typeof(EntityAttribute), false).Cast<EntityAttribute>().ToList();

            if (attribs.Count > 0)
            {
                tableName = attribs[0].NameInStore;
            }

            if (string.IsNullOrEmpty(tableName))
                tableName = type.Name;

            return tableName;
        }

    }
}
