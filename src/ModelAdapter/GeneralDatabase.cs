/*
 * Packs the configured employees and every location into a fresh SQLite file in the temp folder,
 * reads the file back as bytes and deletes it.
 */
using DrateVex.Model;
using DrateVex.Config;
using DrateVex.DbAdapter;
using OpenNETCF.ORM;
using System;
using System.IO;

namespace DrateVex.ModelAdapter
{
    class GeneralDatabase : BaseAdapter
    {
        
        internal GeneralDatabase(IDbAdapter a) : base(a)
        {
        }

        internal byte[] GetGeneralDatabase()
        {
            ProgramSettings settings = DrateVex.Config.ProgramSettings.Instance;
            string tempPath = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Guid.NewGuid().ToString(), ".tmp"));


            EmployeeAdapter employeeAdapter = new EmployeeAdapter(Adapter);
            // Both settings are ';'-separated lists; empty entries are dropped, so a blank setting
            // yields an empty array.
            ResourceMaster[] employees = employeeAdapter.Get(settings.EmployeeDepartments.Split(new char[]{';'},StringSplitOptions.RemoveEmptyEntries), settings.Employees.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries) );
        
            if (File.Exists(tempPath))
                File.Delete(tempPath);

            SQLiteDataStore master = GetStore(tempPath);
            master.BeginTransaction();



            // populate employees
            master.BulkInsert(employees);


            LocationAdapter locationAdapter = new LocationAdapter(Adapter);
            master.BulkInsert(locationAdapter.Get());


            // Commit and Dispose run before the file is read so the bytes hold the committed rows
            // and the store no longer has the file open.
            master.Commit();
            master.Dispose();

            byte[] bytes = Adapter.GetBytesFromFile(tempPath);

            File.Delete(tempPath);

            return bytes;
        }


    }

}
