/*
 * Builds a SQLite package of the stock at one location and applies the transfer picks read back
 * from such a package. GetData collects the inventory lines with positive quantity at the decoded
 * location, the item master rows for their item codes and a single header. It writes them into a
 * temporary SQLite file in one transaction and returns the file's bytes. ProcessPickings writes
 * received bytes to a temporary file, reads its TransferPickLine rows and replays them through
 * TransferAdapter as one transfer. Both methods delete their temporary file in a finally block.
 */
using System;
using System.Linq;
using System.Reflection;

namespace DrateVex.ModelAdapter
{
    internal class PutAwayAdapter : BaseAdapter
    {
        internal PutAwayAdapter(DbAdapter.IDbAdapter a) : base(a)
        {
        }

        private DrateVex.Model.PutAwayLine[] GetPutAwayLines(DrateVex.Model.LocationMaster lm)
        {
            return Adapter.PopulateData<DrateVex.Model.PutAwayLine>(@"
                select * from inventory where inventoryqty > 0 and
                warehousecode = @w and
                locationcode= @l
                ", CreateParameter("@w", lm.WarehouseCode), CreateParameter("@l", lm.LocationCode));
        }

        public byte[] GetData(string location)
        {
            DrateVex.Model.LocationMaster locationMaster = DrateVex.Model.LocationMaster.Decode(location);
            DrateVex.Model.PutAwayLine[] lines = GetPutAwayLines(locationMaster);
            // The package always carries exactly one header, whose order number is "PUTAWAY",
            // whatever the number of lines.
            var headers = new DrateVex.Model.PutAwayHeader[1];
            headers[0] = new DrateVex.Model.PutAwayHeader { OrderNumber = "PUTAWAY" };
            // Distinct codes, so an item stocked on several lines is fetched and inserted once;
            // lines for items A, A and B ask only for A and B.
            string[] itemCodes = lines.Select(i => i.ItemCode).Distinct().ToArray();
            var itemAdapter = new ItemMasterAdapter(Adapter);
            DrateVex.Model.ItemMaster[] items = itemAdapter.GetItems(itemCodes);

            // A fresh GUID name under the temp folder; any file already there is deleted, so the
            // store never opens old data.
            string fileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.ChangeExtension(Guid.NewGuid().ToString(), ".tmp"));
            if (System.IO.File.Exists(fileName))
            {
                System.IO.File.Delete(fileName);
            }
            OpenNETCF.ORM.SQLiteDataStore store = GetStore(fileName);
            try
            {
                store.BeginTransaction();
                // Header, lines and items go in under one transaction, and FillItemReferences runs
                // before Commit so its rows are part of the same commit.
                OpenNETCF.ORM.Extensions.BulkInsert(store, headers);
                OpenNETCF.ORM.Extensions.BulkInsert(store, lines);
                OpenNETCF.ORM.Extensions.BulkInsert(store, items);
                itemAdapter.FillItemReferences(store, items, false);
                store.Commit();
                // The store is disposed before the file is read, so the bytes are taken once the
                // store has been closed.
                store.Dispose();

                return Adapter.GetBytesFromFile(fileName);
            }
            finally
            {
                store.Dispose();
                System.IO.File.Delete(fileName);
            }
        }

        internal void ProcessPickings(byte[] data, string user)
        {
            string fileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.ChangeExtension(Guid.NewGuid().ToString(), ".tmp"));
            System.IO.File.WriteAllBytes(fileName, data);

            var store = new OpenNETCF.ORM.SQLiteDataStore(fileName);
            try
            {
                store.ConnectionBehavior = OpenNETCF.ORM.ConnectionBehavior.Persistent;
                // Types are discovered from this assembly and the store is created or updated, so
                // tables and columns the received file lacks exist before the picks are selected.
                store.DiscoverTypes(Assembly.GetExecutingAssembly());
                OpenNETCF.ORM.Extensions.CreateOrUpdateStore(store);
                // ToArray loads every pick before the store is disposed, so the processing below
                // no longer needs the file.
                DrateVex.Model.TransferPickLine[] picks = store.Select<DrateVex.Model.TransferPickLine>().ToArray();
                store.Dispose();

                var transferAdapter = new TransferAdapter(Adapter);
                // All picks are checked before the transfer is created; an exception here stops
                // before any transfer exists, while one from ProcessPick leaves CloseTransfer
                // uncalled for that transfer.
                transferAdapter.ValidateNegativeQuantity(picks, false, false);
                long transferId = transferAdapter.CreateTransfer("PutAway by " + user);
                foreach (DrateVex.Model.TransferPickLine pick in picks)
                {
                    transferAdapter.ProcessPick(pick, transferId);
                }
                transferAdapter.CloseTransfer(transferId);
            }
            finally
            {
                store.Dispose();
                System.IO.File.Delete(fileName);
            }
        }
    }
}
