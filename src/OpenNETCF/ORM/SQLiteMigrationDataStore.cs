using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DrateVex.Common.Interfaces.Model;

namespace OpenNETCF.ORM
{
    public class SQLiteMigrationDataStore : SQLiteDataStore
    {
        public SQLiteMigrationDataStore(string filename) : base(filename)
        {
        }
        /// <summary>
        /// Check and try to fix missmatchog fields of the table with the type given
        /// </summary>
        /// <param name="entity"></param>
        public void CheckEntity(Type entity)
        {
            IDbConnection cnn = GetNewConnectionObject();
            cnn.Open();
            ValidateTable(cnn, Entities.Where(t => t.EntityType == entity).FirstOrDefault()); //Fix the tabla if is necesary
            cnn.Close();
            cnn.Dispose();
        }

        /// <summary>
        /// Add columns for missing fields to the table
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="columnName"></param>
        /// <param name="type"></param>
        public void AddColumn(Type entity, string columnName, string type)
        {
            var entityinfo = Entities.Where(t => t.EntityType == entity).FirstOrDefault();
            IDbConnection cnn = GetNewConnectionObject();
            cnn.Open();
            try
            {
                IDbCommand cmd = GetNewCommandObject();
                cmd.Connection = cnn;
                // Single quotes in the entity name are doubled so the name stays inside the SQL
                // string literal, and a null name becomes an empty one.
                cmd.CommandText = "PRAGMA table_info('" + (entityinfo.EntityName ?? string.Empty).Replace("'", "''") + "')";
                IDataReader reader = cmd.ExecuteReader();
                int nameindex = reader.GetOrdinal("name");

                bool existfield = false;

                // The loop stops at the first exact, case-sensitive name match, so the remaining
                // rows are left unread.
                while (reader.Read() && !existfield)
                {
                    existfield = reader.GetString(nameindex) == columnName;
                }
                reader.Close();
                cmd.Dispose();

                if (!existfield)
                {
                    cmd = GetNewCommandObject();
                    cmd.Connection = cnn;
                    // The table and column names are quoted, but the type text is appended as
                    // given, so it must be a valid SQLite column type such as INTEGER or TEXT.
                    cmd.CommandText = "ALTER  TABLE " + QuoteIdentifier(entityinfo.EntityName) + " ADD COLUMN " + QuoteIdentifier(columnName) + " " + type;
                    cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                cnn.Close();
                cnn.Dispose();
            }
        }

        private static string QuoteIdentifier(string name)
        {
            // Embedded double quotes are doubled, so my"col becomes "my""col", and null becomes
            // "".
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        internal void ApplyChanges(Type type, IEnumerable<SchemaChange> changes)
        {
            // Registration and store creation come first so that AddColumn's lookup in Entities
            // finds this type.
            AddType(type);
            this.CreateOrUpdateStore();

            foreach (var change in changes)
            {
                // Each change uses its own connection, and a column that already exists is
                // skipped.
                AddColumn(type, change.ColumnName, change.TypeDetails);
            }
        }
    }
}
