/*
 * Looks up items by code or barcode and copies item data from the main database into SQLite
 * stores. Lookups return a single ItemMaster, with references filled on request. The Fill methods
 * copy the child tables (colours, grades, units, barcodes, sizes, revisions, level codes, batches,
 * pack sizes) and, in some forms, inventory and last receipt batch and expiry data into a store
 * the caller supplies. GetItemData ties these together: it finds the item, writes it and its
 * references into a temp file and returns the file's bytes.
 */
using DrateVex.Model;
using DrateVex.Config;
using DrateVex.DbAdapter;
using DrateVex.Utility;
using OpenNETCF.ORM;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;

namespace DrateVex.ModelAdapter
{
    class ItemMasterAdapter : BaseAdapter
    {
        internal ItemMasterAdapter(IDbAdapter a) : base(a)
        {
        }

        /// <summary>
        /// Matches ItemCode only, not barcodes; references are filled only when a row was found,
        /// and the first row is returned.
        /// </summary>
        internal ItemMaster Find(string item)
        {
            ItemMaster[] items = Adapter.PopulateWithCondition<ItemMaster>("ItemCode = @item", CreateParameter("@item", item));
            if (items.Length > 0)
            {
                Adapter.FillReferences(items);
            }
            if (items.Length == 0) return null;
            return items[0];
        }

        /// <summary>
        /// Returns the unit rows for the given item code only; no barcode lookup is done.
        /// </summary>
        internal IEnumerable<ItemUnits> GetItemUnits(string item)
        {
            return Adapter.PopulateWithCondition<ItemUnits>("ItemCode = @item", CreateParameter("@item", item));
        }

        /// <summary>
        /// Tries in order the item code, the main item barcode, then the extra barcodes in
        /// ITEMBARCODES, and the first hit wins. Returns null when nothing matches.
        /// </summary>
        internal ItemMaster FindBarcode(string barcode, bool fillReference)
        {
            ItemMaster[] items = new ItemMaster[] { };

            if(items.Length == 0)
                items = Adapter.PopulateWithCondition<ItemMaster>("ItemCode = @item", CreateParameter("@item", barcode));

            // Each step runs only if all earlier steps found nothing, so an input that is one
            // item's code and another item's barcode resolves to the item with that code.
            if (items.Length == 0)
                items = Adapter.PopulateWithCondition<ItemMaster>("ItemBarcode = @item", CreateParameter("@item", barcode));

            if (items.Length == 0)
                items = Adapter.PopulateWithCondition<ItemMaster>("ItemCode in  ( select ITEMBARCODES.ITEMCODE from ITEMBARCODES where ITEMBARCODES.ITEMBARCODE = @item)", CreateParameter("@item", barcode));
            
            if(items.Length== 0)
                return null;

            // BarcodeExists and GetItemData both pass false and skip loading references.
            if (fillReference)
            {
                Adapter.FillReferences(items);
            }

            // If a step returned several items, the first one is used.
            return items[0];
        }

        internal ItemMaster[] GetItems(IEnumerable<string> itemCodes)
        {
            // The codes are joined into the IN list within the text of the condition, not bound as
            // parameters.
            return Adapter.PopulateWithCondition<ItemMaster>(string.Format("ItemCode in ({0})", DbUtil.JoinCommaValues(itemCodes)));
        }

        internal ItemMaster[] GetAllItems()
        {
            // Reads the whole item master table with no status filter.
            return Adapter.Populate<ItemMaster>();
        }

        /// <summary>
        /// Copies the nine child tables for the given items into the store; unlike
        /// FillItemReferences it adds no inventory and no last batch or expiry rows. Each table is
        /// read for the listed codes and inserted in one bulk call.
        /// </summary>
        internal void FillItemReferencesNoInventory(SQLiteDataStore store, ItemMaster[] items)
        {
            string ics = DbUtil.JoinCommaValues(items.Select(t => t.ItemCode));
            string condition = string.Format("ItemCode in ({0})", ics);
            Logger.Debug("BulkInsert Colours");
            store.BulkInsert(Adapter.PopulateWithCondition<ItemColours>(condition));
            Logger.Debug("BulkInsert Grades");
            store.BulkInsert(Adapter.PopulateWithCondition<ItemGrades>(condition));
            Logger.Debug("BulkInsert Units");
            store.BulkInsert(Adapter.PopulateWithCondition<ItemUnits>(condition));
            Logger.Debug("BulkInsert Barcodes");
            store.BulkInsert(Adapter.PopulateWithCondition<ItemBarCodes>(condition));
            Logger.Debug("BulkInsert Sizes");
            store.BulkInsert(Adapter.PopulateWithCondition<ItemSizes>(condition));
            Logger.Debug("BulkInsert Revisions");
            store.BulkInsert(Adapter.PopulateWithCondition<ItemRevisions>(condition));
            Logger.Debug("BulkInsert LevelCodes");
            store.BulkInsert(Adapter.PopulateWithCondition<ItemLevelCodes>(condition));
            Logger.Debug("BulkInsert Batches");
            store.BulkInsert(Adapter.PopulateWithCondition<ItemBatches>(condition));            
            Logger.Debug("BulkInsert ItemPackSizes");
            store.BulkInsert(Adapter.PopulateWithCondition<ItemPackSizes>(condition));
        }

        /// <summary>
        /// One IN list, built once from the items' codes, is shared by every query. Inventory is
        /// included unless excludeInventory is true and is limited to the warehouses in the
        /// WarehouseVisibility setting; LOCATIONSEQUENCE falls back to int.MaxValue when the
        /// location has no master row.
        /// </summary>
        internal void FillItemReferences(SQLiteDataStore store, ItemMaster[] items, bool excludeInventory = false)
        {
            string ics = DbUtil.JoinCommaValues(items.Select(t => t.ItemCode));
            string condition = string.Format("ItemCode in ({0})", ics);
            Logger.Debug("BulkInsert Colours");
            store.BulkInsert(Adapter.PopulateWithCondition<ItemColours>(condition));
            Logger.Debug("BulkInsert Grades");
            store.BulkInsert(Adapter.PopulateWithCondition<ItemGrades>(condition));
            Logger.Debug("BulkInsert Units");
            store.BulkInsert(Adapter.PopulateWithCondition<ItemUnits>(condition));
            Logger.Debug("BulkInsert Barcodes");
            store.BulkInsert(Adapter.PopulateWithCondition<ItemBarCodes>(condition));
            Logger.Debug("BulkInsert Sizes");
            store.BulkInsert(Adapter.PopulateWithCondition<ItemSizes>(condition));
            Logger.Debug("BulkInsert Revisions");
            store.BulkInsert(Adapter.PopulateWithCondition<ItemRevisions>(condition));
            Logger.Debug("BulkInsert LevelCodes");
            store.BulkInsert(Adapter.PopulateWithCondition<ItemLevelCodes>(condition));
            Logger.Debug("BulkInsert Batches");
            store.BulkInsert(Adapter.PopulateWithCondition<ItemBatches>(condition));
            Logger.Debug("BulkInsert ItemPackSizes");
            store.BulkInsert(Adapter.PopulateWithCondition<ItemPackSizes>(condition));

            if (!excludeInventory)
            {
                Logger.Debug("BulkInsert Inventory");
                store.BulkInsert(Adapter.PopulateData<Inventory>(
                    string.Format("select Inventory.* , COALESCE(lm.LOCATIONSEQUENCE,2147483647) as LOCATIONSEQUENCE  from Inventory left join LocationMaster lm on lm.WAREHOUSECODE = Inventory.WAREHOUSECODE and lm.LOCATIONCODE = Inventory.LOCATIONCODE where Inventory.ItemCode in ({0}) " + DbUtil.CreateMultiSelectionOptionalFilter("Inventory.WarehouseCode", ProgramSettings.SplitValues(ProgramSettings.Instance.WarehouseVisibility)), ics)
                    ));
            }

            // Picks purchase receipts carrying an expiry date or batch number, newest adjustment
            // first, for the same items; these rows are added whether or not inventory is
            // excluded.
            Logger.Debug("BulkInsert Last Batch Expiry Values");
            store.BulkInsert(Adapter.PopulateData<LastBatchExpiryValues>(
                    string.Format(
                        @" SELECT DISTINCT(a.ITEMCODE), a.EXPIRYDATE, a.BATCHNO FROM INVENTORYTRANSACTIONS a  WHERE a.Itemcode in ({0}) 
                        AND  a.ADJUSTTYPE = 'RECEIPT' and a.ADJUSTSOURCE = 'PURCHASERECEIPT' and (a.EXPIRYDATE is not null or a.BATCHNO is not null)
                        order by a.ADJUSTMENTDATE DESC", ics)
                    ));
        }

        /// <summary>
        /// Copies every row of each child table and all visible-warehouse inventory, without
        /// filtering by item; it writes no last batch or expiry rows.
        /// </summary>
        internal void FillItemReferences(SQLiteDataStore store)
        {
            Logger.Debug("BulkInsert All Colours");
            store.BulkInsert(Adapter.Populate<ItemColours>());
            Logger.Debug("BulkInsert All Grades");
            store.BulkInsert(Adapter.Populate<ItemGrades>());
            Logger.Debug("BulkInsert All Units");
            store.BulkInsert(Adapter.Populate<ItemUnits>());
            Logger.Debug("BulkInsert All Barcodes");
            store.BulkInsert(Adapter.Populate<ItemBarCodes>());
            Logger.Debug("BulkInsert All Sizes");
            store.BulkInsert(Adapter.Populate<ItemSizes>());
            Logger.Debug("BulkInsert All Revisions");
            store.BulkInsert(Adapter.Populate<ItemRevisions>());
            Logger.Debug("BulkInsert All LevelCodes");
            store.BulkInsert(Adapter.Populate<ItemLevelCodes>());
            Logger.Debug("BulkInsert All Batches");
            store.BulkInsert(Adapter.Populate<ItemBatches>());
            Logger.Debug("BulkInsert All ItemPackSizes");
            store.BulkInsert(Adapter.Populate<ItemPackSizes>());
            Logger.Debug("BulkInsert All Inventory ");
            // The 1=1 condition gives the appended warehouse filter something to follow, as the
            // other queries do with their real conditions.
            store.BulkInsert(Adapter.PopulateData<Inventory>(
                    "select Inventory.* , COALESCE(lm.LOCATIONSEQUENCE,2147483647) as LOCATIONSEQUENCE  from Inventory left join LocationMaster lm on lm.WAREHOUSECODE = Inventory.WAREHOUSECODE and lm.LOCATIONCODE = Inventory.LOCATIONCODE where 1=1" + DbUtil.CreateMultiSelectionOptionalFilter("Inventory.warehousecode", ProgramSettings.SplitValues(ProgramSettings.Instance.WarehouseVisibility))
                    ));
        }

        /// <summary>
        /// True when any of the three barcode lookups finds an item; references are not loaded.
        /// </summary>
        internal bool BarcodeExists(string barcode)
        {
            return FindBarcode(barcode, false) != null;
        }

        // return the byte stream of an sqlite db file for a particular item
        internal byte[] GetItemData(string itemid)
        {
            // Throws when the item can't be found, before any file is made. The message ends with
            // the scanned text after "B/C:".
            ItemMaster item = FindBarcode(itemid, false);
            if (item == null)
                throw new Exception("Can not find the item!\nB/C:" + itemid);
            // A new GUID-named .tmp file in the temp folder; any file already at that path is
            // removed before the store is created.
            string tempPath = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Guid.NewGuid().ToString(), ".tmp"));
            if (File.Exists(tempPath)) File.Delete(tempPath);
            SQLiteDataStore master = GetStore(tempPath);
            master.BeginTransaction();
            // The found item is written first, then its references including inventory and last
            // batch and expiry rows, all in one transaction.
            var items = new ItemMaster[] { item };
            master.BulkInsert(items);
            FillItemReferences(master, items, false);
            // Commit and Dispose come before the read so the bytes include every row and the store
            // no longer holds the file; the temp file is deleted after reading.
            master.Commit();
            master.Dispose();
            byte[] bytes = Adapter.GetBytesFromFile(tempPath);
            File.Delete(tempPath);
            return bytes;
        }

    }


}
