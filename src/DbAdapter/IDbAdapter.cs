/*
 * Declares the contract for a database adapter: starting, committing and cancelling a transaction,
 * creating parameters, running SQL for a row count, a reader, a table or a single value, and
 * filling typed arrays from query results. Each SQL-taking method accepts DbParameter values
 * alongside the text.
 */
using System.Data.Common;
using System.Data;

namespace DrateVex.DbAdapter
{
    internal interface IDbAdapter
    {
        void CancelTransaction();
        void ClearConnection();
        void CommitTransaction();
        DbParameter CreateParameter(string name, object value);
        int ExecuteNonQuery(string sql, params DbParameter[] dbParameter);

        DbDataReader ExecuteReader(string sql, params DbParameter[] dbParameter);
        
        DataTable ReadIntoTable(string name, string sql, params DbParameter[] dbParameter);
        object ExecuteScallar(string sql, params DbParameter[] dbParameter);
        void FillReferences(object[] arr);
        byte[] GetBytesFromFile(string fullFilePath);

        /// <summary>
        /// The new() constraint lets an implementation construct each T it returns; the overloads
        /// differ only in how the condition or query text and its parameters are supplied.
        /// </summary>
        T[] Populate<T>() where T : new();
        T[] PopulateWithCondition<T>(string condition) where T : new();
        T[] PopulateWithCondition<T>(string condition, params DbParameter[] parameters) where T : new();
        T[] PopulateData<T>(string sql) where T : new();
        T[] PopulateData<T>(string sql, DbParameter p) where T : new();
        T[] PopulateData<T>(string sql, DbParameter p1, DbParameter p2) where T : new();
        T[] PopulateData<T>(string sql, params DbParameter[] parameters) where T : new();
        void StartTransaction();
    }
}
