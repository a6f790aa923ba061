/*
 * Keeps device records, keyed by serial, in their own SQLite file under the settings folder. Each
 * method opens a store through Create, which sets a persistent connection and ensures the
 * DeviceInfo table exists. FindOrCreate builds a record from request parameters, prefers the
 * stored record with the same serial, applies the parameters to it and saves it through
 * InsertOrUpdate.
 */
using System.Collections.Generic;
using System.Linq;
using OpenNETCF.ORM;
using DrateVex.Model;
using DrateVex.Config;
using DrateVex.Services;
using DrateVex.Interfaces.Plugin;

namespace DrateVex.Repository
{
    internal class DeviceDataStore : IDevices
    {
        public DeviceDataStore() { }

        private string StoreFileName { get { return AppInfo.SettingsFolder + "devices.ds"; } }

        public DeviceInfo Get(string id)
        {
            using (var store = Create())
            {
                return store.Select<DeviceInfo>(id);
            }
        }

        public void InsertOrUpdate(IDeviceInfo di)
        {
            using (var store = Create())
            {
                // Get opens a second store on the same file while this one is still open. The
                // choice between insert and update depends only on the serial.
                if (Get(di.Serial) == null)
                    store.Insert(di as DeviceInfo);
                else
                    store.Update(di as DeviceInfo);
 
            }
        }

        public System.Collections.Generic.IList<DrateVex.Model.DeviceInfo> GetAll()
        {
            using (var store = Create())
            {
                // The results are sorted by serial.
                return store.Select<DeviceInfo>().OrderBy(t => t.Serial).ToList();
            }
        }

        private SQLiteDataStore Create()
        {
            var store = new SQLiteDataStore(StoreFileName);
            store.ConnectionBehavior = ConnectionBehavior.Persistent;
            store.AddType(typeof(DeviceInfo));
            store.CreateOrUpdateStore();
            return store;
        }

        public DeviceInfo FindOrCreate(Dictionary<string, string> dictParams)
        {
            // This first instance is used only to derive the serial for the lookup.
            DeviceInfo di = new DeviceInfo(dictParams);
            di = Get(di.Serial) ?? new DeviceInfo(dictParams);
            // Populate also runs on a stored record, so the incoming parameters are applied on top
            // of what was saved before it is written back.
            di.Populate(dictParams);
            InsertOrUpdate(di);
            return di;
        }

        internal void Delete(DeviceInfo existing)
        {
            using (var store = Create())
            {
                store.Delete(existing);
            }
        }
    }
}
