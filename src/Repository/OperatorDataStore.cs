/*
 * Keeps device operator records in a SQLite file in the settings folder and merges them with the
 * user list from the plugin's IGeneralData. Save and FindByBarcode use only the local store. Get
 * and GetAll join plugin users to local records by Id, and a matching local record overrides the
 * user's fields. Every access goes through Create, which migrates the schema once per process.
 */
using DrateVex.Config;
using DrateVex.Interfaces.Model;
using OpenNETCF.ORM;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DrateVex.Repository
{
    class OperatorDataStore : DrateVex.Services.IOperators
    {
        public OperatorDataStore()
        {

        }
        /// <summary>
        /// Upsert by Id: a row with the same Id is updated, otherwise the model is inserted, both
        /// on one store that is disposed afterwards.
        /// </summary>
        public void Save(Model.DeviceOperator model)
        {
            using (var ds = Create())
            {
                if (ds.Select<Model.DeviceOperator>(model.Id) == null)
                {
                    ds.Insert(model);
                }
                else
                {
                    ds.Update(model);
                }
            }
        }

        public Model.DeviceOperator FindByBarcode(string barcode)
        {
            using (var ds = Create())
            {
                // The barcode is trimmed and uppercased before lookup, so stored rows must hold
                // that form to match; a null barcode throws.
                return ds.Select<Model.DeviceOperator>("Barcode", barcode.Trim().ToUpper()).FirstOrDefault();
            }
        }

        public Model.DeviceOperator Get(string name)
        {
            // Only plugin users can be returned, so a local record with no matching user is
            // ignored. With no local record, DisplayName falls back to UserName, whereas GetAll
            // uses the user's DisplayName.
            var users = PluginHelper.LoadPlugin(new HostInfo()).GetInterface<IGeneralData>().GetUsers().Where(t => t.UserName == name).ToList();
            var operators = this.LoadUsers();
            return users.GroupJoin(operators, u => u.Id, s => s.Id, (usr, opr) => new Model.DeviceOperator()
            {
                Id = usr.Id,
                UserName = usr.UserName,
                Barcode = !opr.Any() ? usr.Barcode : opr.First().Barcode,
                Inactive = !opr.Any() ? usr.Inactive : opr.First().Inactive,
                Warehouse = !opr.Any() ? usr.Warehouse : opr.First().Warehouse,
                DisplayName = !opr.Any() ? usr.UserName : opr.First().DisplayName,
                PinHash = !opr.Any() ? usr.PinHash : opr.First().PinHash,
                Restrictions = !opr.Any()?usr.Restrictions:opr.First().Restrictions,
                Grouping = !opr.Any()?usr.Grouping:opr.First().Grouping
            }
            ).Where(t => !t.Inactive).OrderBy(t => t.UserName).FirstOrDefault();
        }

        private IList<Model.DeviceOperator> LoadUsers()
        {
            using (var ds = Create())
            {
                return ds.Select<Model.DeviceOperator>().ToList();
            }
        }

        public IList<Model.DeviceOperator> GetAll(bool includeInactive, string deviceGrouping = null)
        {
            var users = PluginHelper.LoadPlugin(new HostInfo()).GetInterface<IGeneralData>().GetUsers().ToList();
            var operators = this.LoadUsers();
            // The device grouping is a semicolon list, so "A;B" gives [A, B]; null or empty gives
            // no groups, which lets every operator through IsInGroup.
            var deviceGroups = (deviceGrouping ?? "").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToArray();
            return users.GroupJoin(operators, u => u.Id, s => s.Id, (usr, opr) => new Model.DeviceOperator()
            {
                Id = usr.Id,
                UserName = usr.UserName,
                Barcode = !opr.Any() ? usr.Barcode : opr.First().Barcode,
                Inactive = !opr.Any() ? usr.Inactive : opr.First().Inactive,
                Warehouse = !opr.Any() ? usr.Warehouse : opr.First().Warehouse,
                DisplayName = !opr.Any() ? usr.DisplayName : opr.First().DisplayName,
                PinHash = !opr.Any() ? usr.PinHash : opr.First().PinHash,
                Restrictions = !opr.Any() ? usr.Restrictions : opr.First().Restrictions,
                Grouping = !opr.Any() ? usr.Grouping : opr.First().Grouping
            }
            ).Where(t => (includeInactive || !t.Inactive) && IsInGroup(t.Grouping,deviceGroups)).OrderBy(t => t.UserName).ToList();
        }
        /// <summary>
        /// An operator passes when the device has no groups, when the operator has no grouping, or
        /// when any operator group exactly equals a device group; operator "B;C" against device [A,
        /// B] passes through B.
        /// </summary>
        bool IsInGroup(string operatorGroup, string[] deviceGrouping)
        {
            if (deviceGrouping.Count() == 0)
            {
                return true;
            }
            if (string.IsNullOrEmpty(operatorGroup))
            {
                return true;
            }
            return deviceGrouping.Intersect(operatorGroup.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries)).Any();
        }
        /// <summary>
        /// Static, so the migration runs at most once per process across instances; it is set only
        /// after ApplyChanges returns, so a migration that throws is tried again on the next call.
        /// </summary>
        private static bool _changesApplied = false;
        private string StoreFileName
        {
            get
            {
                return AppInfo.SettingsFolder + "operators.ds";
            }
        }
        /// <summary>
        /// Callers own the returned store and must dispose it, as each method here does with using.
        /// </summary>
        SQLiteDataStore Create()
        {
            if (_changesApplied == false)
            {
                var dbMigration = new SQLiteMigrationDataStore(StoreFileName);
                dbMigration.ApplyChanges(typeof(Model.DeviceOperator), Model.DataModelChangeRegister.Get());
                _changesApplied = true;
            }
            var ds = new SQLiteDataStore(StoreFileName);
            ds.ConnectionBehavior = ConnectionBehavior.HoldMaintenance;
            ds.AddType(typeof(Model.DeviceOperator));
            ds.CreateOrUpdateStore();
            return ds;
        }
    }
}
