// Stand-in for OpenNETCF.ORM (not served by any registry), written from the program's callers
// (src/Repository, src/ModelAdapter, src/DbAdapter, src/OpenNETCF/ORM/SQLiteMigrationDataStore.cs):
// a store of [Entity] classes in a SQLite file over System.Data.SQLite.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace OpenNETCF.ORM
{
    public interface IEntityInfo
    {
        Type EntityType { get; }
        string EntityName { get; }
        IEnumerable<ReferenceAttribute> References { get; }
        FieldAttributeCollection Fields { get; }
    }

    public class FieldAttributeCollection : List<FieldAttribute>
    {
        /// <summary>The primary key field, or null.</summary>
        public FieldAttribute KeyField { get { return Find(f => f.IsPrimaryKey); } }
    }

    internal class EntityInfo : IEntityInfo
    {
        public Type EntityType { get; set; }
        public string EntityName { get; set; }
        public KeyScheme KeyScheme { get; set; }
        public List<ReferenceAttribute> References { get; set; }
        public FieldAttributeCollection Fields { get; set; }
        IEnumerable<ReferenceAttribute> IEntityInfo.References { get { return References; } }

        public FieldAttribute Field(string name)
        {
            var field = Fields.Find(f => string.Equals(f.FieldName, name, StringComparison.OrdinalIgnoreCase));
            if (field == null)
                throw new ArgumentException(string.Format("{0} has no field {1}", EntityName, name));
            return field;
        }
    }

    public class EntityInfoCollection : IEnumerable<IEntityInfo>
    {
        internal readonly Dictionary<Type, EntityInfo> ByType = new Dictionary<Type, EntityInfo>();

        /// <summary>The entity with this name, or null.</summary>
        public IEntityInfo this[string entityName]
        {
            get { return ByType.Values.FirstOrDefault(e => e.EntityName == entityName); }
        }

        public IEnumerator<IEntityInfo> GetEnumerator() { return ByType.Values.Cast<IEntityInfo>().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SQLiteDataStore : IDisposable
    {
        private readonly string m_fileName;
        private SQLiteConnection m_connection;
        private SQLiteTransaction m_transaction;

        public SQLiteDataStore(string fileName)
        {
            m_fileName = fileName;
            Entities = new EntityInfoCollection();
            ConnectionBehavior = ConnectionBehavior.HoldMaintenance;
        }

        public ConnectionBehavior ConnectionBehavior { get; set; }

        public EntityInfoCollection Entities { get; private set; }

        public void AddType<T>()
        {
            AddType(typeof(T));
        }

        public void AddType(Type entityType)
        {
            if (Entities.ByType.ContainsKey(entityType))
                return;
            var entity = (EntityAttribute)Attribute.GetCustomAttribute(entityType, typeof(EntityAttribute), true);
            if (entity == null)
                throw new ArgumentException(entityType.FullName + " has no Entity attribute");
            var info = new EntityInfo
            {
                EntityType = entityType,
                EntityName = entity.NameInStore ?? entityType.Name,
                KeyScheme = entity.KeyScheme,
                Fields = new FieldAttributeCollection(),
                References = new List<ReferenceAttribute>()
            };
            var names = new HashSet<string>();
            foreach (var property in entityType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // A property hidden with "new" appears once per level; the most derived one is kept.
                if (!names.Add(property.Name))
                    continue;
                var field = (FieldAttribute)Attribute.GetCustomAttribute(property, typeof(FieldAttribute), true);
                if (field != null)
                {
                    field.FieldName = property.Name;
                    field.PropertyInfo = property;
                    info.Fields.Add(field);
                }
                var reference = (ReferenceAttribute)Attribute.GetCustomAttribute(property, typeof(ReferenceAttribute), true);
                if (reference != null)
                {
                    reference.PropertyInfo = property;
                    info.References.Add(reference);
                }
            }
            Entities.ByType.Add(entityType, info);
        }

        /// <summary>Adds every class of the assembly that has an Entity attribute, own or inherited.</summary>
        public void DiscoverTypes(Assembly containingAssembly)
        {
            foreach (var type in containingAssembly.GetTypes())
            {
                if (type.IsClass && Attribute.IsDefined(type, typeof(EntityAttribute), true))
                    AddType(type);
            }
        }

        internal void CreateOrUpdate()
        {
            Run(cmd =>
            {
                foreach (var entity in Entities.ByType.Values)
                    ValidateTable(cmd.Connection, entity);
                return 0;
            });
        }

        public int Count<T>()
        {
            return Run(cmd =>
            {
                cmd.CommandText = "SELECT COUNT(*) FROM " + Quote(Info(typeof(T)).EntityName);
                return Convert.ToInt32(cmd.ExecuteScalar());
            });
        }

        public IEnumerable<T> Select<T>()
        {
            return Query(Info(typeof(T)), null, null).Cast<T>().ToList();
        }

        /// <summary>The row with this primary key, or null.</summary>
        public T Select<T>(object primaryKey)
        {
            var info = Info(typeof(T));
            return Query(info, Key(info), primaryKey).Cast<T>().FirstOrDefault();
        }

        public IEnumerable<T> Select<T>(string fieldName, object value)
        {
            return Select<T>(fieldName, value, false);
        }

        public IEnumerable<T> Select<T>(string fieldName, object value, bool fillReferences)
        {
            var info = Info(typeof(T));
            var items = Query(info, info.Field(fieldName), value);
            if (fillReferences)
            {
                foreach (var item in items)
                {
                    foreach (var reference in info.References)
                    {
                        var rows = Query(Info(reference.ReferenceEntityType), Info(reference.ReferenceEntityType).Field(reference.ReferenceField), Key(info).PropertyInfo.GetValue(item, null));
                        reference.PropertyInfo.SetValue(item, Extensions.ConvertAll(rows, reference.ReferenceEntityType), null);
                    }
                }
            }
            return items.Cast<T>().ToList();
        }

        /// <summary>With KeyScheme.Identity SQLite assigns the key, which is written back into the item.</summary>
        public void Insert(object item)
        {
            var info = Info(item.GetType());
            var key = info.Fields.KeyField;
            var fields = info.Fields.Where(f => !(f == key && info.KeyScheme == KeyScheme.Identity)).ToList();
            Run(cmd =>
            {
                cmd.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", Quote(info.EntityName),
                    string.Join(",", fields.Select(f => Quote(f.FieldName))), string.Join(",", fields.Select((f, i) => "@p" + i)));
                for (int i = 0; i < fields.Count; i++)
                    AddParameter(cmd, "@p" + i, fields[i].PropertyInfo.GetValue(item, null));
                cmd.ExecuteNonQuery();
                if (key != null && info.KeyScheme == KeyScheme.Identity)
                {
                    cmd.CommandText = "SELECT last_insert_rowid()";
                    cmd.Parameters.Clear();
                    key.PropertyInfo.SetValue(item, FromDb(cmd.ExecuteScalar(), key.PropertyInfo.PropertyType), null);
                }
                return 0;
            });
        }

        /// <summary>Writes every field of the row with the item's primary key.</summary>
        public void Update(object item)
        {
            var info = Info(item.GetType());
            var key = Key(info);
            var fields = info.Fields.Where(f => f != key).ToList();
            Run(cmd =>
            {
                cmd.CommandText = string.Format("UPDATE {0} SET {1} WHERE {2} = @key", Quote(info.EntityName),
                    string.Join(",", fields.Select((f, i) => Quote(f.FieldName) + " = @p" + i)), Quote(key.FieldName));
                for (int i = 0; i < fields.Count; i++)
                    AddParameter(cmd, "@p" + i, fields[i].PropertyInfo.GetValue(item, null));
                AddParameter(cmd, "@key", key.PropertyInfo.GetValue(item, null));
                return cmd.ExecuteNonQuery();
            });
        }

        public void Delete(object item)
        {
            var info = Info(item.GetType());
            Delete(info, Key(info).PropertyInfo.GetValue(item, null));
        }

        public void Delete<T>(object primaryKey)
        {
            Delete(Info(typeof(T)), primaryKey);
        }

        private void Delete(EntityInfo info, object primaryKey)
        {
            Run(cmd =>
            {
                cmd.CommandText = string.Format("DELETE FROM {0} WHERE {1} = @key", Quote(info.EntityName), Quote(Key(info).FieldName));
                AddParameter(cmd, "@key", primaryKey);
                return cmd.ExecuteNonQuery();
            });
        }

        public int ExecuteNonQuery(string sql)
        {
            return Run(cmd =>
            {
                cmd.CommandText = sql;
                return cmd.ExecuteNonQuery();
            });
        }

        public string[] GetTableNames()
        {
            return Run(cmd =>
            {
                cmd.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table'";
                var names = new List<string>();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        names.Add(reader.GetString(0));
                }
                return names.ToArray();
            });
        }

        /// <summary>Until Commit or Rollback every operation uses the transaction's connection.</summary>
        public void BeginTransaction()
        {
            Open();
            m_transaction = m_connection.BeginTransaction();
        }

        public void Commit()
        {
            m_transaction.Commit();
            EndTransaction();
        }

        public void Rollback()
        {
            m_transaction.Rollback();
            EndTransaction();
        }

        private void EndTransaction()
        {
            m_transaction.Dispose();
            m_transaction = null;
            Release();
        }

        public void Dispose()
        {
            if (m_transaction != null)
                m_transaction.Dispose();
            m_transaction = null;
            if (m_connection != null)
                m_connection.Dispose();
            m_connection = null;
        }

        protected IDbConnection GetNewConnectionObject()
        {
            return new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = m_fileName }.ConnectionString);
        }

        protected IDbCommand GetNewCommandObject()
        {
            return new SQLiteCommand();
        }

        /// <summary>Creates the entity's table when it is missing, else adds its missing columns; indexes the searchable fields.</summary>
        protected void ValidateTable(IDbConnection connection, IEntityInfo entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            var info = (EntityInfo)entity;
            string table = Quote(info.EntityName);
            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = "PRAGMA table_info(" + table + ")";
                var columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        columns.Add(Convert.ToString(reader["name"]));
                }
                if (columns.Count == 0)
                {
                    cmd.CommandText = string.Format("CREATE TABLE {0} ({1})", table, string.Join(", ", info.Fields.Select(ColumnDefinition)));
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    // SQLite adds columns without NOT NULL, UNIQUE or key constraints.
                    foreach (var field in info.Fields.Where(f => !columns.Contains(f.FieldName)))
                    {
                        cmd.CommandText = string.Format("ALTER TABLE {0} ADD COLUMN {1} {2}", table, Quote(field.FieldName), SqlType(field.PropertyInfo.PropertyType));
                        cmd.ExecuteNonQuery();
                    }
                }
                foreach (var field in info.Fields.Where(f => f.SearchOrder == FieldSearchOrder.Ascending))
                {
                    cmd.CommandText = string.Format("CREATE INDEX IF NOT EXISTS {0} ON {1} ({2})", Quote("IDX_" + info.EntityName + "_" + field.FieldName), table, Quote(field.FieldName));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private static string ColumnDefinition(FieldAttribute field)
        {
            string definition = Quote(field.FieldName) + " " + SqlType(field.PropertyInfo.PropertyType);
            if (field.IsPrimaryKey)
                // An INTEGER PRIMARY KEY is SQLite's row id: inserted without a value (Identity) it is assigned.
                return definition + " PRIMARY KEY NOT NULL";
            return definition + (field.AllowsNulls ? "" : " NOT NULL") + (field.RequireUniqueValue ? " UNIQUE" : "");
        }

        private static string SqlType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string))
                return "TEXT";
            if (type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(bool))
                return "INTEGER";
            if (type == typeof(double) || type == typeof(float) || type == typeof(decimal))
                return "REAL";
            if (type == typeof(DateTime))
                return "DATETIME";
            if (type == typeof(byte[]))
                return "BLOB";
            throw new NotSupportedException("No column type for " + type);
        }

        /// <summary>Rows of the entity, all or those whose field equals the value.</summary>
        private List<object> Query(EntityInfo info, FieldAttribute field, object value)
        {
            return Run(cmd =>
            {
                cmd.CommandText = "SELECT * FROM " + Quote(info.EntityName);
                if (field != null)
                {
                    cmd.CommandText += " WHERE " + Quote(field.FieldName) + (value == null ? " IS NULL" : " = @value");
                    AddParameter(cmd, "@value", value);
                }
                var items = new List<object>();
                using (var reader = cmd.ExecuteReader())
                {
                    var columns = new FieldAttribute[reader.FieldCount];
                    for (int i = 0; i < reader.FieldCount; i++)
                        columns[i] = info.Fields.Find(f => string.Equals(f.FieldName, reader.GetName(i), StringComparison.OrdinalIgnoreCase));
                    while (reader.Read())
                    {
                        object item = Activator.CreateInstance(info.EntityType, true);
                        for (int i = 0; i < columns.Length; i++)
                        {
                            if (columns[i] != null)
                                columns[i].PropertyInfo.SetValue(item, FromDb(reader.GetValue(i), columns[i].PropertyInfo.PropertyType), null);
                        }
                        items.Add(item);
                    }
                }
                return items;
            });
        }

        /// <summary>Converts a value read from SQLite to the property's type; NULL gives the type's default.</summary>
        private static object FromDb(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull)
                return type.IsValueType && target == type ? Activator.CreateInstance(type) : null;
            if (target.IsInstanceOfType(value))
                return value;
            if (target == typeof(DateTime))
                return value is string ? DateTime.Parse((string)value, CultureInfo.InvariantCulture) : new DateTime(Convert.ToInt64(value));
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        private static void AddParameter(SQLiteCommand cmd, string name, object value)
        {
            cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
        }

        private EntityInfo Info(Type type)
        {
            EntityInfo info;
            if (!Entities.ByType.TryGetValue(type, out info))
                throw new InvalidOperationException(type.FullName + " is not an entity of this store (AddType or DiscoverTypes)");
            return info;
        }

        private static FieldAttribute Key(EntityInfo info)
        {
            var key = info.Fields.KeyField;
            if (key == null)
                throw new InvalidOperationException(info.EntityName + " has no primary key");
            return key;
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        private void Open()
        {
            if (m_connection == null)
            {
                m_connection = (SQLiteConnection)GetNewConnectionObject();
                m_connection.Open();
            }
        }

        /// <summary>Closes the connection unless it must stay: Persistent, a transaction, or an in-memory database (which would vanish).</summary>
        private void Release()
        {
            if (m_connection != null && m_transaction == null && ConnectionBehavior != ConnectionBehavior.Persistent && m_fileName != ":memory:")
            {
                m_connection.Dispose();
                m_connection = null;
            }
        }

        private T Run<T>(Func<SQLiteCommand, T> action)
        {
            Open();
            try
            {
                using (var cmd = m_connection.CreateCommand())
                {
                    cmd.Transaction = m_transaction;
                    return action(cmd);
                }
            }
            finally
            {
                Release();
            }
        }
    }
}
