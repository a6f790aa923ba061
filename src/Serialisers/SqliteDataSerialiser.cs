/*
 * Turns lists of rows into the bytes of a SQLite file and reads rows back from such bytes.
 * Serialise works on its own. Reading needs Initialise, then Read for each row type, then Cleanup,
 * since all three share the temporary file and open store held in the fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DrateVex.Services;
using OpenNETCF.ORM;

namespace DrateVex.Serialisers
{
    /// <summary>
    /// Collected rows go into a SQLite file, one table per row type, like the packages the
    /// scanners read; a file from a scanner is read back the same way.
    /// </summary>
    public class SqliteDataSerialiser : IDataSerialiser, IDataDeserialiser
    {
        string fileName;
        SQLiteDataStore store;

        public byte[] Serialise(IList<IList> collection)
        {
            var file = Path.GetTempFileName();
            // Only the name from GetTempFileName is used; the empty file it creates is removed.
            File.Delete(file);
            try
            {
                using (var ds = new SQLiteDataStore(file))
                {
                    // Each distinct runtime type of the rows, across all lists, becomes one
                    // registered type and so one table.
                    var types = collection.SelectMany(l => l.Cast<object>()).Select(o => o.GetType()).Distinct().ToList();
                    types.ForEach(ds.AddType);
                    ds.CreateOrUpdateStore();
                    ds.BeginTransaction();
                    foreach (var item in collection.SelectMany(l => l.Cast<object>()))
                        ds.Insert(item);
                    ds.Commit();
                }
                // The file is read after the using block has disposed the store.
                return File.ReadAllBytes(file);
            }
            finally
            {
                File.Delete(file);
            }
        }

        public void Initialise(byte[] data)
        {
            fileName = Path.GetTempFileName();
            File.WriteAllBytes(fileName, data);
            store = new SQLiteDataStore(fileName);
        }

        public IEnumerable<T> Read<T>() where T : new()
        {
            // Registering T on every call is what lets Read handle any row type without setup.
            store.AddType(typeof(T));
            return store.Select<T>().ToList();
        }

        public void Cleanup()
        {
            store.Dispose();
            File.Delete(fileName);
        }
    }
}
