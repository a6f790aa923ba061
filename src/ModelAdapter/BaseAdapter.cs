/*
 * Base class for the model adapters. It holds the shared database adapter and a logger named after
 * the concrete subclass. It also supplies generator counters, parameter creation, and SQLite store
 * files built from the model types in this assembly.
 */
using System;
using OpenNETCF.ORM;
using System.Linq;
using System.Data.Common;
using DrateVex.DbAdapter;

namespace DrateVex.ModelAdapter
{
	using Config;
    internal class BaseAdapter
    {
		protected IDbAdapter        Adapter;
		protected log4net.ILog      Logger;

		internal BaseAdapter(IDbAdapter a)
        {
			Adapter = a;
			Logger  = log4net.LogManager.GetLogger(this.GetType());
        }

		/// <summary>
		/// Returns the next value of the named Firebird generator by calling GEN_ID with step 1
		/// against RDB$DATABASE. When the error message says the generator is not defined, it
		/// creates the generator and calls itself again. Any other error is rethrown. The name is
		/// placed into the SQL text as given.
		/// </summary>
		internal long GetCounter(string name)
		{
			try
			{
				return (long)Adapter.ExecuteScallar("select GEN_ID(" + name + ",1) from RDB$DATABASE;");
			}
			catch (Exception ex)
			{
				if (ex.Message.Contains(name + " is not defined"))
				{
					//create a generator
					Adapter.ExecuteNonQuery("CREATE GENERATOR " + name);
					return GetCounter(name);
				}
				throw ex;
			}
		}

		internal DbParameter CreateParameter(string name, object value)
        {
            return Adapter.CreateParameter(name, value);
        }

		public OpenNETCF.ORM.SQLiteDataStore GetStore(string fileName)
		{
			// The template store file is rebuilt from the discovered types only when it is missing
			// or older than AppInfo.UpdatedUTC. Otherwise the existing template is reused.
			if(!System.IO.File.Exists(AppInfo.StorFileName) || System.IO.File.GetLastWriteTimeUtc(AppInfo.StorFileName)  < AppInfo.UpdatedUTC)
			{
				if (System.IO.File.Exists(AppInfo.StorFileName))
					System.IO.File.Delete(AppInfo.StorFileName);
				using (OpenNETCF.ORM.SQLiteDataStore templateStore = new OpenNETCF.ORM.SQLiteDataStore(AppInfo.StorFileName) { ConnectionBehavior = OpenNETCF.ORM.ConnectionBehavior.Full })
				{
					templateStore.DiscoverTypes(System.Reflection.Assembly.GetExecutingAssembly());
					templateStore.CreateOrUpdateStore();
				}
			}
			// File.Copy fails if fileName already exists, so callers pass a fresh path. The caller
			// owns the returned store and must dispose it.
			System.IO.File.Copy(AppInfo.StorFileName, fileName);
			OpenNETCF.ORM.SQLiteDataStore store = new OpenNETCF.ORM.SQLiteDataStore(fileName) { ConnectionBehavior = OpenNETCF.ORM.ConnectionBehavior.Full };
			store.DiscoverTypes(System.Reflection.Assembly.GetExecutingAssembly());
			return store;
		}
    }
}
