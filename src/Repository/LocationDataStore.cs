/*
 * Merges location master data from the host plugin with local overrides kept in a SQLite file
 * under the settings folder, matching rows by Location. Host locations decide which locations
 * exist, and a matching local row supplies every other field. Create also moves rows from an older
 * Locations2 table when the current table is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenNETCF.ORM;
using DrateVex.Model;
using DrateVex.Config;
using DrateVex.Interfaces.Model;
using DrateVex.Services;


namespace DrateVex.Repository
{
    internal class LocationDataStore : ILocations
    {
        public LocationDataStore() { }

        private string StoreFileName { get { return AppInfo.SettingsFolder + "locations.ds"; } }

        public LocationMaster FindByBarcodeOrLocation(string barcode)
        {
            using (var store = Create())
            {
                // The lookup runs in this order: a local row by barcode, trimmed and upper-cased,
                // then a local row by primary key using the raw input, then the host list,
                // matching either the barcode or the location.
                var lm = store.Select<LocationMaster>("Barcode", barcode.Trim().ToUpper()).FirstOrDefault();
                if (lm == null)
                    lm = store.Select<LocationMaster>(barcode);

                // A location found only on the host is returned as the host gave it, without
                // merging.
                if (lm == null)
                    return PluginHelper.LoadPlugin(new HostInfo()).GetInterface<IGeneralData>()
                        .GetLocations().Where(t => t.Barcode == barcode.Trim().ToUpper() || t.Location == barcode).FirstOrDefault();

                // A locally found location is rebuilt through Combine from the first local row
                // that shares its Location.
                return Combine(lm, store.Select<LocationMaster>().Where(a => a.Location == lm.Location));
            }
        }

        /// <summary>
        /// Keeps Location from u and takes every other listed field from the first entry of o when
        /// o has one, otherwise from u. For example, host location A01 with a local row whose
        /// Ignore is true comes back as A01 with Ignore true. Fields not listed here are left at
        /// their defaults.
        /// </summary>
        private LocationMaster Combine(LocationMaster u, IEnumerable<LocationMaster> o)
        {
            return new LocationMaster
            {
                Location = u.Location,
                Barcode = (o.Any()) ? o.First().Barcode : u.Barcode,
                Ignore = (o.Any()) ? o.First().Ignore : u.Ignore,
                Flags = (o.Any()) ? o.First().Flags : u.Flags,
                Sequence = (o.Any()) ? o.First().Sequence : u.Sequence,
                Depth = (o.Any()) ? o.First().Depth : u.Depth,
                Width = (o.Any()) ? o.First().Width : u.Width,
                Height = (o.Any()) ? o.First().Height : u.Height,
                PhysicalLocation = (o.Any()) ? o.First().PhysicalLocation : u.PhysicalLocation,
            };
        }

        public System.Collections.Generic.IList<LocationMaster> GetAll(bool includeInactive)
        {
            using (var store = Create())
            {
                var hostLocations = PluginHelper.LoadPlugin(new HostInfo()).GetInterface<IGeneralData>()
                    .GetLocations().ToList();

                var localLocations = store.Select<LocationMaster>();

                // GroupJoin keeps every host location, even one with no local row, while local
                // rows with no host match are dropped. Ignored locations are filtered out unless
                // includeInactive is set, and the result is sorted by Location.
                return hostLocations.GroupJoin(localLocations, u => u.Location, s => s.Location, (u, o) => Combine(u, o))
                    .Where(t => includeInactive || !t.Ignore).OrderBy(t => t.Location).ToList();
            }
        }

        public void Save(IEnumerable<LocationMaster> locations)
        {
            using (var store = Create())
            {
                try
                {
                    // All writes share one transaction. Any failure rolls them all back and
                    // rethrows, so either every location is saved or none is.
                    store.BeginTransaction();
                    foreach (var location in locations)
                    {
                        // Whether a location is inserted or updated depends on whether its
                        // Location key already exists.
                        if (store.Select<LocationMaster>(location.Location) == null)
                        {
                            store.Insert(location);
                        }
                        else
                        {
                            store.Update(location);
                        }
                    }

                    store.Commit();
                }
                catch (Exception)
                {
                    store.Rollback();
                    throw;
                }
            }
        }

        private SQLiteDataStore Create()
        {
            var store = new SQLiteDataStore(StoreFileName);
            store.ConnectionBehavior = ConnectionBehavior.Persistent;
            store.AddType(typeof(LocationMaster));

            store.CreateOrUpdateStore();
            // The migration runs only when the current table is empty and Locations2 exists. It
            // copies the rows into Locations3 with WarehouseID 0, then drops the old table.
            if (store.Count<LocationMaster>() == 0 && store.GetTableNames().Contains("Locations2"))
            {
                try
                {
                    store.BeginTransaction();
                    store.ExecuteNonQuery("insert into Locations3 (Location,Barcode,Flags,Sequence,physicalLocation,Width,Height,Depth,Ignore,  WarehouseID)  select Location,Barcode,Flags,Sequence,physicalLocation,Width,Height,Depth,Ignore, 0 as WarehouseID  from Locations2");
                    store.ExecuteNonQuery(" drop table locations2");
                    store.Commit();
                }
                catch (Exception)
                {
                    // A failed migration is rolled back and ignored, so the store is still
                    // returned, and the check runs again on the next Create while the table stays
                    // empty.
                    store.Rollback();
                }
            }

            return store;
        }
    }
}
