/*
 * Connects the program to a Firebird database and maps query results onto model objects by
 * reflection. GetConnection lazily opens one connection per adapter, and every command is built
 * through CreateCommand, which attaches whatever transaction is open at that moment. So a
 * transaction must be started before creating the commands meant to run inside it. The Populate
 * helpers build a select list from the model's field names and pass it to the array-parameter
 * PopulateData, which fills one object per row. FillReferences reads entity metadata from an
 * in-memory ORM store, then loads each referenced child list from Firebird.
 */
using System;
using System.Linq;
using System.Reflection;

namespace DrateVex.DbAdapter
{
    public class FireBirdDbAdapter : IDbAdapter
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(FireBirdDbAdapter));
        /// <summary>
        /// Created on first use by GetConnection and shared by every command this adapter builds;
        /// ClearConnection sets it back to null so the next call opens a new one.
        /// </summary>
        private System.Data.Common.DbConnection _connection;
        /// <summary>
        /// Holds at most one open transaction; null means new commands run without an explicit
        /// transaction. It is set by the two Start methods and cleared by CommitTransaction and
        /// CancelTransaction.
        /// </summary>
        private System.Data.Common.DbTransaction _transaction;

        public System.Data.Common.DbConnection GetConnection()
        {
            // The connection string is read from ProgramSettings only when a connection is
            // created, so a changed setting takes effect only after ClearConnection.
            if (_connection == null)
            {
                string connectionString = global::DrateVex.Config.ProgramSettings.Instance.ConnectionString;
                _connection = new FirebirdSql.Data.FirebirdClient.FbConnection { ConnectionString = connectionString };
                Logger.DebugFormat("Creating a new connection to: {0}", _connection.DataSource);
                _connection.Open();
            }
            return _connection;
        }

        public System.Collections.Generic.Dictionary<string, string> GetInfo()
        {
            var info = new System.Collections.Generic.Dictionary<string, string>();
            // The cast holds because GetConnection only ever creates an FbConnection, and calling
            // it here opens the connection if none exists yet.
            var connection = (FirebirdSql.Data.FirebirdClient.FbConnection)GetConnection();
            info["DB_DATASOURCE"] = connection.DataSource;
            info["DB_SERVERVERSION"] = connection.ServerVersion;
            // Takes the first dotted number in the version text, which needs at least one dot:
            // from "WI-V2.5.9.27139 Firebird 2.5" the value is "2.5.9.27139". With no match the
            // value is an empty string.
            info["DB_SERVERVERSIONNO"] = System.Text.RegularExpressions.Regex.Match(connection.ServerVersion, @"\d+(\.\d+)+").Value;
            info["DB_DATABASE"] = connection.Database;
            return info;
        }

        public void ClearConnection()
        {
            if (_connection == null)
                return;

            Logger.DebugFormat("Clearing connection.");
            // A pending transaction is committed, not rolled back, so work done inside it is kept
            // when the connection is cleared.
            if (_transaction != null)
            {
                Logger.DebugFormat("Unresolved transaction. Committing it.");
                CommitTransaction();
                _transaction = null;
            }
            Logger.DebugFormat("Closing connection");
            _connection.Close();
            // Clearing the pool for this connection string drops pooled physical connections, so
            // the next GetConnection opens a genuinely new server connection instead of reusing a
            // pooled one.
            FirebirdSql.Data.FirebirdClient.FbConnection.ClearPool((FirebirdSql.Data.FirebirdClient.FbConnection)_connection);
            _connection.Dispose();
            _connection = null;
        }

        private void Lock()
        {
        }

        private void ReleaseLock()
        {
        }

        public void StartTransaction()
        {
            // Starting while a transaction is open does nothing, so nested callers share the outer
            // transaction, and the first Commit or Cancel ends it for all of them.
            if (_transaction != null)
                return;

            int start = Environment.TickCount;
            Logger.DebugFormat("Acquiring transaction lock.");
            Lock();
            System.Data.Common.DbConnection connection = GetConnection();
            _transaction = connection.BeginTransaction();
            Logger.DebugFormat("Started a transaction. ({0} ms waited for a lock to be released)", Environment.TickCount - start);
        }

        public void StartReadTransaction()
        {
            if (_transaction != null)
                return;

            int start = Environment.TickCount;
            Logger.DebugFormat("Acquiring transaction lock.");
            Lock();
            System.Data.Common.DbConnection connection = GetConnection();
            // Opens a read-only transaction in read-committed record-version mode. Wait with a
            // five-minute WaitTimeout makes a lock conflict block for up to five minutes instead
            // of failing at once.
            _transaction = ((FirebirdSql.Data.FirebirdClient.FbConnection)connection).BeginTransaction(new FirebirdSql.Data.FirebirdClient.FbTransactionOptions
            {
                TransactionBehavior = FirebirdSql.Data.FirebirdClient.FbTransactionBehavior.Wait
                    | FirebirdSql.Data.FirebirdClient.FbTransactionBehavior.Read
                    | FirebirdSql.Data.FirebirdClient.FbTransactionBehavior.ReadCommitted
                    | FirebirdSql.Data.FirebirdClient.FbTransactionBehavior.RecVersion,
                WaitTimeout = TimeSpan.FromMinutes(5)
            });
            Logger.DebugFormat("Started a transaction. ({0} ms waited for a lock to be released)", Environment.TickCount - start);
        }

        /// <summary>
        /// Rolls back the open transaction and returns without action if none is open; ReleaseLock
        /// runs in the finally block whether or not Rollback throws.
        /// </summary>
        public void CancelTransaction()
        {
            if (_transaction == null)
                return;

            try
            {
                Logger.DebugFormat("Cancelled a transaction.");
                _transaction.Rollback();
                _transaction.Dispose();
                _transaction = null;
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Mirrors CancelTransaction but commits. Because _transaction is cleared afterwards, the
        /// next command created through CreateCommand runs outside any transaction.
        /// </summary>
        public void CommitTransaction()
        {
            if (_transaction == null)
                return;

            try
            {
                Logger.DebugFormat("Committing transaction.");
                _transaction.Commit();
                _transaction.Dispose();
                _transaction = null;
            }
            finally
            {
                ReleaseLock();
            }
        }

        /// <summary>
        /// Calls the single-object FillReferences for each element in turn, so every element costs
        /// one query per reference.
        /// </summary>
        public void FillReferences(object[] arr)
        {
            Logger.DebugFormat("Filling reference on {0}", arr.GetType());
            foreach (object item in arr)
            {
                FillReferences(item);
            }
        }

        public T[] Populate<T>() where T : new()
        {
            string[] fields = DrateVex.Model.Util.GetFieldNames(typeof(T));
            string table = DrateVex.Model.Util.GetTableName(typeof(T));
            // For a type with fields ID and NAME in table ITEMS, this builds "select ID,NAME from
            // ITEMS ".
            return PopulateData<T>(string.Format("select {0} from {1} ", string.Join(",", fields), table));
        }

        public T[] PopulateWithCondition<T>(string condition) where T : new()
        {
            string[] fields = DrateVex.Model.Util.GetFieldNames(typeof(T));
            string table = DrateVex.Model.Util.GetTableName(typeof(T));
            // The condition is inserted verbatim after "where", so the caller must pass a complete
            // SQL predicate.
            return PopulateData<T>(string.Format("select {0} from {1} where {2}", string.Join(",", fields), table, condition));
        }

        public T[] PopulateWithCondition<T>(string condition, params System.Data.Common.DbParameter[] par) where T : new()
        {
            string[] fields = DrateVex.Model.Util.GetFieldNames(typeof(T));
            string table = DrateVex.Model.Util.GetTableName(typeof(T));
            // Same as the overload above, except that the parameters named in the condition are
            // passed on to the command.
            return PopulateData<T>(string.Format("select {0} from {1} where {2}", string.Join(",", fields), table, condition), par);
        }

        public T[] PopulateData<T>(string sql) where T : new()
        {
            // The cast to an array makes this call the params overload rather than the
            // single-parameter one; a null array makes that overload skip adding parameters.
            return PopulateData<T>(sql, (System.Data.Common.DbParameter[])null);
        }

        public T[] PopulateData<T>(string sql, System.Data.Common.DbParameter p) where T : new()
        {
            return PopulateData<T>(sql, new[] { p });
        }

        public T[] PopulateData<T>(string sql, System.Data.Common.DbParameter p1, System.Data.Common.DbParameter p2) where T : new()
        {
            return PopulateData<T>(sql, new[] { p1, p2 });
        }

        public void FillReferences(object main)
        {
            Logger.DebugFormat("Filling reference on {0}", main.GetType());
            OpenNETCF.ORM.IEntityInfo entity;
            // The in-memory SQLite store is used only to discover entity types in the executing
            // assembly and read their metadata, and it is disposed before any Firebird query runs.
            // Discovery is repeated on every call.
            using (var store = new OpenNETCF.ORM.SQLiteDataStore(":memory:"))
            {
                store.DiscoverTypes(Assembly.GetExecutingAssembly());
                entity = store.Entities[main.GetType().Name];
            }
            // Objects with no matching entity are returned unchanged.
            if (entity == null)
                return;

            foreach (OpenNETCF.ORM.ReferenceAttribute reference in entity.References)
            {
                Type referenceType = reference.ReferenceEntityType.UnderlyingSystemType;
                var items = new System.Collections.Generic.List<object>();
                System.Data.Common.DbCommand command = CreateCommand();
                // Uses the referenced class's name as the table and its ReferenceField as the
                // column. @val takes the parent's key value, read by reflection from the property
                // named by the entity's KeyField.
                command.CommandText = string.Format("select * from {0} where {1} = @val", referenceType.Name, reference.ReferenceField);
                command.CommandType = System.Data.CommandType.Text;
                command.Parameters.Add(CreateParameter("@val", main.GetType().GetProperty(entity.Fields.KeyField.FieldName).GetValue(main, null)));
                System.Data.Common.DbDataReader reader = command.ExecuteReader();
                // Properties are keyed by their upper-cased names so that column names match
                // case-insensitively; ToDictionary throws if two properties differ only by case.
                var properties = referenceType.GetProperties().ToDictionary(p => p.Name.ToUpper());
                try
                {
                    while (reader.Read())
                    {
                        object item = Activator.CreateInstance(referenceType);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            string name = reader.GetName(i).ToUpper();
                            if (properties.ContainsKey(name))
                            {
                                PropertyInfo property = properties[name];
                                // A DBNull column becomes null; the column's runtime value must be
                                // assignable to the property's type, or SetValue throws.
                                property.SetValue(item, reader.IsDBNull(i) ? null : reader.GetValue(i), null);
                            }
                        }
                        items.Add(item);
                    }
                }
                finally
                {
                    reader.Close();
                    command.Dispose();
                    reader.Dispose();
                }
                // The collected objects are converted by the ORM's ConvertAll for the referenced
                // type and assigned to the parent's reference property, replacing any earlier
                // value.
                reference.PropertyInfo.SetValue(main, OpenNETCF.ORM.Extensions.ConvertAll(items, referenceType), null);
            }
        }

        public int ExecuteNonQuery(string sql, params System.Data.Common.DbParameter[] dbParameter)
        {
            Logger.DebugFormat("ExecuteNonQuery {0}", sql);
            System.Data.Common.DbCommand command = CreateCommand();
            command.CommandText = sql;
            command.CommandType = System.Data.CommandType.Text;
            // A null parameter array is allowed and simply adds no parameters.
            if (dbParameter != null)
            {
                foreach (System.Data.Common.DbParameter parameter in dbParameter)
                {
                    command.Parameters.Add(parameter);
                }
            }
            // Returns the driver's affected-row count for the statement.
            int result = command.ExecuteNonQuery();
            command.Dispose();
            return result;
        }

        public System.Data.Common.DbDataReader ExecuteReader(string sql, params System.Data.Common.DbParameter[] dbParameter)
        {
            Logger.DebugFormat("ExecuteReader {0}", sql);
            System.Data.Common.DbCommand command = CreateCommand();
            command.CommandText = sql;
            command.CommandType = System.Data.CommandType.Text;
            if (dbParameter != null)
            {
                foreach (System.Data.Common.DbParameter parameter in dbParameter)
                {
                    command.Parameters.Add(parameter);
                }
            }
            // The command is not disposed here, and the reader stays open on the shared
            // connection, so the caller must close the reader; a ClearConnection in between would
            // close the connection under it.
            return command.ExecuteReader();
        }

        public System.Data.DataTable ReadIntoTable(string tablename, string sql, params System.Data.Common.DbParameter[] dbParameter)
        {
            Logger.DebugFormat("ExecuteAdapter {0}", sql);
            System.Data.Common.DbCommand command = CreateCommand();
            command.CommandText = sql;
            command.CommandType = System.Data.CommandType.Text;
            if (dbParameter != null)
            {
                foreach (System.Data.Common.DbParameter parameter in dbParameter)
                {
                    command.Parameters.Add(parameter);
                }
            }
            var table = new System.Data.DataTable { TableName = tablename };
            // FbDataAdapter needs an FbCommand, which CreateCommand yields because the connection
            // is always an FbConnection. Fill loads every row of the result into the named table.
            var dataAdapter = new FirebirdSql.Data.FirebirdClient.FbDataAdapter((FirebirdSql.Data.FirebirdClient.FbCommand)command);
            dataAdapter.Fill(table);
            dataAdapter.Dispose();
            command.Dispose();
            return table;
        }

        public object ExecuteScallar(string sql, params System.Data.Common.DbParameter[] dbParameter)
        {
            Logger.DebugFormat("ExecuteScallar {0}", sql);
            System.Data.Common.DbCommand command = CreateCommand();
            command.CommandText = sql;
            command.CommandType = System.Data.CommandType.Text;
            if (dbParameter != null)
            {
                foreach (System.Data.Common.DbParameter parameter in dbParameter)
                {
                    command.Parameters.Add(parameter);
                }
            }
            // ExecuteScalar yields the first column of the first row: null when there are no rows
            // and DBNull.Value when that column is SQL NULL.
            object result = command.ExecuteScalar();
            command.Dispose();
            return result;
        }

        private System.Data.Common.DbCommand CreateCommand()
        {
            System.Data.Common.DbCommand command = GetConnection().CreateCommand();
            // The transaction is captured when the command is created, so a transaction started
            // afterwards does not apply to this command.
            command.Transaction = _transaction;
            return command;
        }

        public T[] PopulateData<T>(string sql, params System.Data.Common.DbParameter[] parameters) where T : new()
        {
            Logger.DebugFormat("Populating data via sql : {0}", sql);
            System.Data.Common.DbCommand command = CreateCommand();
            // Only an exact lowercase "select *" prefix triggers the rewrite, and Replace then
            // changes every occurrence in the text. With fields ID and NAME, "select * from ITEMS
            // where ID = @id" becomes "select ID,NAME from ITEMS where ID = @id", while "SELECT *"
            // is left as written.
            if (sql.StartsWith("select *"))
            {
                string select = "select " + string.Join(",", DrateVex.Model.Util.GetFieldNames(typeof(T)));
                sql = sql.Replace("select *", select);
            }
            command.CommandText = sql;
            command.CommandType = System.Data.CommandType.Text;
            if (parameters != null)
            {
                foreach (System.Data.Common.DbParameter parameter in parameters)
                {
                    command.Parameters.Add(parameter);
                }
            }
            System.Data.Common.DbDataReader reader = command.ExecuteReader();
            var result = new System.Collections.Generic.List<T>();
            // Columns without a matching property are ignored, and properties without a column
            // keep the value set by new T().
            var properties = typeof(T).GetProperties().ToDictionary(p => p.Name.ToUpper());
            try
            {
                while (reader.Read())
                {
                    T item = new T();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        string name = reader.GetName(i).ToUpper();
                        if (properties.ContainsKey(name))
                        {
                            PropertyInfo property = properties[name];
                            property.SetValue(item, reader.IsDBNull(i) ? null : reader.GetValue(i), null);
                        }
                    }
                    result.Add(item);
                }
            }
            finally
            {
                reader.Close();
                reader.Dispose();
                command.Dispose();
            }
            return result.ToArray();
        }

        public System.Data.Common.DbParameter CreateParameter(string name, object value)
        {
            // Every parameter is a Firebird parameter, so they fit the commands built on this
            // adapter's FbConnection.
            return new FirebirdSql.Data.FirebirdClient.FbParameter(name, value);
        }

        public byte[] GetBytesFromFile(string fullFilePath)
        {
            System.IO.FileStream stream = System.IO.File.OpenRead(fullFilePath);
            try
            {
                // The buffer is sized to the whole file, and Convert.ToInt32 throws
                // OverflowException for a length above Int32.MaxValue.
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, Convert.ToInt32(stream.Length));
                stream.Close();
                return buffer;
            }
            finally
            {
                stream.Close();
            }
        }
    }
}
