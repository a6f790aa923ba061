/*
 * Exchanges replenishment work with a client as whole SQLite database files passed as byte arrays.
 * GetData runs the replenishment query, sorts its lines with this class's own Compare, and packs
 * them with a collect header, their items, all locations and item references into a fresh
 * temporary file. GetDataDelivery does the same for the inventory held at one location. The three
 * Process methods take an uploaded file back, read the pick lines tagged with the matching
 * order-number constant, validate them and post each one into a newly created transfer. Only the
 * collect path groups picks and may split them across inventory records by expiry and batch before
 * posting.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;
using OpenNETCF.ORM;
using System;
using System.IO;
using DrateVex.DbAdapter;
using DrateVex.Config;
using DrateVex.ModelAdapter;
using DrateVex.Model;

namespace DrateVex.ModelAdapter
{
    /// <summary>
    /// Implements IComparer so that GetData can pass the adapter itself to OrderBy.
    /// </summary>
    internal class ReplenishAdapter : BaseAdapter, IComparer<ReplenishLine>
    {
        internal ReplenishAdapter(IDbAdapter adapter)
            : base(adapter) { }

        /// <summary>
        /// Returns one row per item that has an alert level in additionalfield_32 and positive
        /// total stock across the three named warehouses. Stock at the default location plus
        /// $REPLENISHING$ sets Level. With alert 10 and additionalfield_14 of 304.2, stock 5 gives
        /// 1, 20 gives 2 (below 10+20), and 45 gives 3 (below 10+50). Stock of 70, or exactly 10,
        /// gives no level, so the row is dropped. Rows also need more total stock than the default
        /// location holds. Loc1 and Loc2 are the non-default locations with the earliest and next
        /// expiry.
        /// </summary>
        private const string REPLENISH_QUERY = 
            @"
select 
Item,
Level,
SOH as SOH_Total,
SOH_Def_Loc as SOH_Default,
SOH_Inc_Replen as SOH_IncReplenishment,
Cast(Rep_Alert as double precision ) as AlertLevel,  
Oldest_Location as Loc1,
Oldest_Date_Qty as Loc1_Qty,
Oldest_Date as Loc1_Date,
Second_Oldest_Location as Loc2,
Second_Oldest_Qty as Loc2_Qty,
Second_Oldest_Expiry as Loc2_Date,
Lab_Req as LabelRequired,
Loc_Sequence as LocationSequence
from(
select 
im.itemcode as Item, 
-- im.itemdescription as 'Description', 
-- IM.ITEMSTATUS, 
-- im.defaultissuelocation as 'Default_Location',
-- im.sysuniqueid as 'GRIDUNIQUEINDEX',
im.additionalfield_32 as Rep_Alert,

round((select sum(inventoryqty) from inventory where itemcode = im.itemcode and (warehousecode = 'Main' or warehousecode = 'Labeling Warehouse' or warehousecode = 'AQIS Warehouse')),1) 
as SOH, 

round((select sum(inventoryqty) from inventory where itemcode = im.itemcode and locationcode = im.defaultissuelocation and (warehousecode = 'Main' or warehousecode = 'Labeling Warehouse' or warehousecode = 'AQIS Warehouse')),1) 
as SOH_Def_Loc,

round((select sum(inventoryqty) from inventory where itemcode = im.itemcode and (locationcode = im.defaultissuelocation or locationcode = $REPLENISHING$) and (warehousecode = 'Main' or warehousecode = 'Labeling Warehouse' or warehousecode = 'AQIS Warehouse')),1) 
as SOH_Inc_Replen,

(select sum(inventoryqty) from inventory where locationcode = (select first 1 locationcode from inventory where itemcode = im.itemcode and locationcode <> im.defaultissuelocation and (warehousecode = 'Main' or warehousecode = 'Labeling Warehouse' or warehousecode = 'AQIS Warehouse') order by expirydate asc) and itemcode = im.itemcode and (warehousecode = 'Main' or warehousecode = 'Labeling Warehouse' 
or warehousecode = 'AQIS Warehouse') and expirydate = (select min(expirydate) from inventory where itemcode = im.itemcode 
and locationcode <> im.defaultissuelocation and (warehousecode = 'Main' or warehousecode = 'Labeling Warehouse' or warehousecode = 'AQIS Warehouse'))) 
as Oldest_Date_Qty,

(select first 1 locationcode from inventory where locationcode <> im.defaultissuelocation and itemcode = im.itemcode and locationcode <> im.defaultissuelocation and (warehousecode = 'Main' or warehousecode = 'Labeling Warehouse' or warehousecode = 'AQIS Warehouse') order by expirydate asc) 
as Oldest_Location, 

(select min(expirydate) from inventory where locationcode <> im.defaultissuelocation and itemcode = im.itemcode and (warehousecode = 'Main' or warehousecode = 'Labeling Warehouse' or warehousecode = 'AQIS Warehouse')) 
as Oldest_Date,

(select first 1 locationcode from inventory where locationcode <> im.defaultissuelocation and locationcode||expirydate <> (select first 1 locationcode from 
inventory where locationcode <> im.defaultissuelocation and itemcode = im.itemcode and locationcode <> im.defaultissuelocation and 
(warehousecode = 'Main' or warehousecode = 'Labeling Warehouse' or warehousecode = 'AQIS Warehouse') 
order by expirydate asc)||(select min(expirydate) from inventory where locationcode <> im.defaultissuelocation 
and itemcode = im.itemcode and (warehousecode = 'Main' or warehousecode = 'Labeling Warehouse' or warehousecode = 'AQIS Warehouse'))
and itemcode = im.itemcode and (warehousecode = 'Main' or warehousecode = 'Labeling Warehouse' or warehousecode = 'AQIS Warehouse') 
order by expirydate asc) 
as Second_Oldest_Location,

(select first 1 expirydate from inventory where locationcode <> im.defaultissuelocation and locationcode||expirydate <> (select first 1 locationcode from 
inventory where locationcode <> im.defaultissuelocation and itemcode = im.itemcode and locationcode <> im.defaultissuelocation and 
(warehousecode = 'Main' or warehousecode = 'Labeling Warehouse' or warehousecode = 'AQIS Warehouse') 
order by expirydate asc)||(select min(expirydate) from inventory where locationcode <> im.defaultissuelocation and itemcode = im.itemcode 
and (warehousecode = 'Main' or warehousecode = 'Labeling Warehouse' or warehousecode = 'AQIS Warehouse'))
and itemcode = im.itemcode and (warehousecode = 'Main' or warehousecode = 'Labeling Warehouse' or warehousecode = 'AQIS Warehouse') 
order by expirydate asc) 
as Second_Oldest_Expiry,

(select sum(inventoryqty) from inventory where itemcode = im.itemcode and locationcode = (select first 1 locationcode 
from inventory where locationcode <> im.defaultissuelocation and locationcode||expirydate <> (select first 1 locationcode from 
inventory where locationcode <> im.defaultissuelocation and itemcode = im.itemcode and locationcode <> im.defaultissuelocation and 
(warehousecode = 'Main' or warehousecode = 'Labeling Warehouse' or warehousecode = 'AQIS Warehouse') 
order by expirydate asc)||(select min(expirydate) from inventory where locationcode <> im.defaultissuelocation and itemcode = im.itemcode 
and (warehousecode = 'Main' or warehousecode = 'Labeling Warehouse' or warehousecode = 'AQIS Warehouse'))
and itemcode = im.itemcode and (warehousecode = 'Main' or warehousecode = 'Labeling Warehouse' or warehousecode = 'AQIS Warehouse') 
order by expirydate asc) and expirydate = (select first 1 expirydate from inventory 
where locationcode <> im.defaultissuelocation and locationcode||expirydate <> (select first 1 locationcode from 
inventory where locationcode <> im.defaultissuelocation and itemcode = im.itemcode and locationcode <> im.defaultissuelocation and 
(warehousecode = 'Main' or warehousecode = 'Labeling Warehouse' or warehousecode = 'AQIS Warehouse') 
order by expirydate asc)||(select min(expirydate) from inventory where locationcode <> im.defaultissuelocation and itemcode = im.itemcode 
and (warehousecode = 'Main' or warehousecode = 'Labeling Warehouse' or warehousecode = 'AQIS Warehouse'))
and itemcode = im.itemcode and (warehousecode = 'Main' or warehousecode = 'Labeling Warehouse' or warehousecode = 'AQIS Warehouse') 
order by expirydate asc)) 
as Second_Oldest_Qty,

case 
        when coalesce((select sum(inventoryqty) from inventory where itemcode = im.itemcode and (locationcode = im.defaultissuelocation or locationcode = $REPLENISHING$) and (warehousecode = 'Main' or warehousecode = 'Labeling Warehouse' or warehousecode = 'AQIS Warehouse')),0) < coalesce(im.additionalfield_32,0) 
        then 1 

        when (select sum(inventoryqty) from inventory where itemcode = im.itemcode and (locationcode = im.defaultissuelocation or locationcode = $REPLENISHING$) 
        and (warehousecode = 'Main' or warehousecode = 'Labeling Warehouse' or warehousecode = 'AQIS Warehouse')) > coalesce(im.additionalfield_32,0) and 
        (select sum(inventoryqty) from inventory where itemcode = im.itemcode and (locationcode = im.defaultissuelocation or locationcode = $REPLENISHING$) 
        and (warehousecode = 'Main' or warehousecode = 'Labeling Warehouse' or warehousecode = 'AQIS Warehouse')) < 
        coalesce(cast(im.additionalfield_32 as float),0)+((coalesce(cast(im.additionalfield_14 as float),1)*2)/30.42) 
        then  2 

        when (select sum(inventoryqty) from inventory where itemcode = im.itemcode and (locationcode = im.defaultissuelocation or locationcode = $REPLENISHING$)
        and (warehousecode = 'Main' or warehousecode = 'Labeling Warehouse' or warehousecode = 'AQIS Warehouse')) > 
        coalesce(cast(im.additionalfield_32 as float),0)+((coalesce(cast(im.additionalfield_14 as float),1)*2)/30.42) and 
        (select sum(inventoryqty) from inventory where itemcode = im.itemcode and (locationcode = im.defaultissuelocation or locationcode = $REPLENISHING$) and (warehousecode = 'Main' or warehousecode = 'Labeling Warehouse' or warehousecode = 'AQIS Warehouse')) < 
        coalesce(cast(im.additionalfield_32 as float),0)+((coalesce(cast(im.additionalfield_14 as float),1)*5)/30.42) 
        then 3 
end as Level,

case when im.additionalfield_16 is not null then 'Yes' else null end 
as Lab_Req,

cast((select locationsequence from locationmaster where locationcode = im.defaultissuelocation) as integer) 
as Loc_Sequence   

from itemmaster im 

where im.additionalfield_32 is not null and coalesce((select sum(inventoryqty) from inventory where itemcode = im.itemcode and (warehousecode = 'Main' or warehousecode = 'Labeling Warehouse' or warehousecode = 'AQIS Warehouse')),0) > 0
)  REPLENISHMENT
where 
Level is not null and
 coalesce(soh,0) >  coalesce(SOH_Def_Loc ,0)
--order by Level          
            ";
        
        /// <summary>
        /// Order numbers that tag each flow: the collect header is written with the first, and each
        /// Process method reads back only pick lines whose OrderNumber equals its own constant.
        /// </summary>
        private const string TransactionResultCollect = "REPLENISH-COLLECT";
        private const string TransactionResultDeliver = "REPLENISH-DELIVER";
        private const string TransactionResultReturn = "REPLENISH-RETURN";

        /// <summary>
        /// Everything is read from the main database before the SQLite file is created. All inserts
        /// run in one transaction, which is committed and the store disposed before the file is
        /// read back into bytes; the temporary file is then deleted.
        /// </summary>
        internal byte[] GetData()
        {
            Logger.Debug("GetDataCollectReplenishAdapter");

            // A new GUID name in the temp folder gives each call its own file; the Exists check
            // below only clears a leftover with the same name.
            string path = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Guid.NewGuid().ToString(), ".tmp"));

            Logger.Debug("Getting order");

            ReplenishHeader[] order = GetHeaders();

            Logger.Debug("Getting lines");

            // OrderBy is stable, so lines that Compare reports as equal keep the row order the
            // query returned them in.
            ReplenishLine[] lines = GetLines().OrderBy(k=>k, this).ToArray();

            Logger.Debug("Getting line items");

            // Distinct codes, so each item is fetched and inserted once however many lines refer
            // to it.
            ItemMaster[] lineItems = new ItemMasterAdapter(Adapter).GetItems(lines.Select(t => t.Item).Distinct());

            Logger.Debug("Creating database");

            if (File.Exists(path))
                File.Delete(path);

            SQLiteDataStore sqliteDB = GetStore(path);

            sqliteDB.BeginTransaction();

            Logger.Debug("Insert order");

            sqliteDB.BulkInsert(order);

            Logger.Debug("Insert items");

            sqliteDB.BulkInsert(lineItems);

            Logger.Debug("Insert lines");

            sqliteDB.BulkInsert(lines);

            Logger.Debug("Insert locations");
            
            // All locations are inserted, not only those named by the lines.
            sqliteDB.BulkInsert(new LocationAdapter(Adapter).Get());

            Logger.Debug("Insert item references");

            new ItemMasterAdapter(Adapter).FillItemReferences(sqliteDB, lineItems, false);

            // Commit and Dispose come before GetBytesFromFile so the bytes read back include the
            // inserted rows.
            sqliteDB.Commit();
            sqliteDB.Dispose();

            var bytes = Adapter.GetBytesFromFile(path);

            File.Delete(path);

            return bytes;
        }

        /// <summary>
        /// Builds the delivery file from the inventory records at one location, given as an encoded
        /// string that LocationMaster.Decode turns into a location. Only items present in that
        /// inventory are included, and unlike GetData no header, lines or locations are inserted.
        /// </summary>
        public byte[] GetDataDelivery(string location)
        {
            var inAdapter = new InventoryAdapter(Adapter);
            var inventories = inAdapter.GetInventoryByLocation(LocationMaster.Decode(location));
            // Several inventory rows can share an item, so codes are made distinct before fetching
            // items.
            var itemsToDispatch = inventories.Select(i => i.ItemCode).Distinct().ToArray();


            var itemMasterAdapter = new ItemMasterAdapter(Adapter);

            var items = itemMasterAdapter.GetItems(itemsToDispatch);

            string path = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Guid.NewGuid().ToString(), ".tmp"));

            if (File.Exists(path))
                File.Delete(path);

            SQLiteDataStore sqliteDB = GetStore(path);

            sqliteDB.BeginTransaction();

            sqliteDB.BulkInsert(inventories);

            sqliteDB.BulkInsert(items);

            itemMasterAdapter.FillItemReferences(sqliteDB, items, true);

            sqliteDB.Commit();
            sqliteDB.Dispose();

            var bytes = Adapter.GetBytesFromFile(path);

            File.Delete(path);

            return bytes;
        }

        /// <summary>
        /// A single header carrying the collect order number; ProcessPickingsCollect later selects
        /// uploaded pick lines by this same value.
        /// </summary>
        private ReplenishHeader[] GetHeaders()
        {
            return new[]
            {
                new ReplenishHeader
                {
                    OrderNumber = TransactionResultCollect,
                },
            };
        }

        private ReplenishLine[] GetLines()
        {
            // The replenishing location code from settings is decoded, null becomes an empty
            // string, and single quotes are doubled before the value is wrapped in quotes, so A'1
            // enters the SQL as 'A''1'. Every $REPLENISHING$ placeholder in the query is replaced.
            var query = REPLENISH_QUERY.Replace(
                "$REPLENISHING$",
                "'" + (LocationMaster.Decode(ProgramSettings.Instance.Replenish_Location).LocationCode ?? string.Empty).Replace("'", "''") + "'");


            return Adapter.PopulateData<ReplenishLine>(query);
        }

        /// <summary>
        /// Reads the uploaded collect file, adjusts and merges its pick lines, validates them, then
        /// posts them into one new transfer that is closed at the end.
        /// </summary>
        internal void ProcessPickingsCollect(string order, byte[] data, string user)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Guid.NewGuid().ToString(), ".tmp"));

            File.WriteAllBytes(path, data);

            var sqliteDB = new SQLiteDataStore(path);

            sqliteDB.ConnectionBehavior = OpenNETCF.ORM.ConnectionBehavior.Persistent;

            // DiscoverTypes and CreateOrUpdateStore register this assembly's entity types with the
            // uploaded store so that Select<TransferPickLine> can map its rows.
            sqliteDB.DiscoverTypes(System.Reflection.Assembly.GetExecutingAssembly());
            sqliteDB.CreateOrUpdateStore();

            // Rows are copied into a list before Dispose, so the picks stay usable once the store
            // is closed.
            var picks = new List<TransferPickLine>(sqliteDB.Select<TransferPickLine>("OrderNumber", TransactionResultCollect));
            sqliteDB.Dispose();


            Logger.Debug("Processing Replenishment Pick by " + user);

            TransferAdapter ta = new TransferAdapter(Adapter);



            Logger.Debug("Collected..............");

            picks.ForEach(t => Logger.Debug(t.PrintFormated()));

            // Scanned batch and expiry values are cleared before grouping, so grouping compares
            // lines without them. HandleExpiryAndPatchRecordsAgainstInventory later assigns them
            // from inventory.
            if (ProgramSettings.Instance.Replenish_AutoPickBatch)
            {
                picks.ForEach(t => t.BatchNo = null);
            }

            if(ProgramSettings.Instance.Replenish_AutoPickExpiryDate)
            {
                picks.ForEach(t => t.ExpiryDate = null);
            }

            Logger.Debug("Grouping Picks");

            picks = GroupPicks(picks);

            Logger.Debug("Grouped..............");

            picks.ForEach(t => Logger.Debug(t.PrintFormated()));

            // Validation runs on the grouped totals, before any transfer is created.
            ta.ValidateNegativeQuantity(picks, ProgramSettings.Instance.Replenish_AutoPickBatch, ProgramSettings.Instance.Replenish_AutoPickExpiryDate);

            long currentTransfer = ta.CreateTransfer("Collect Replenishment by " + user);

            // Shared across all picks in this call, so inventory that one pick reduces or empties
            // is what the next pick of the same item sees.
            Dictionary<string, List<Inventory>> itemInventoryRegister = new Dictionary<string, List<Inventory>>();

            Logger.Debug("Assigned DateTime Batch...........");
            picks.ForEach(t =>
               {
                   // One grouped pick may come back as several lines, each posted separately.
                   foreach (var newLine in HandleExpiryAndPatchRecordsAgainstInventory(t, itemInventoryRegister))
                   {
                       Logger.Debug(newLine.PrintFormated());
                       ta.ProcessPick(newLine, currentTransfer);
                   }
               });

            Logger.Debug("Done...........");

            ta.CloseTransfer(currentTransfer);

            File.Delete(path);
        }

        /// <summary>
        /// Merges lines that IsTheSame reports as matching, keeping first-seen order. The first
        /// line of each match is duplicated and later matches add their Qty to that copy, so the
        /// input lines are left unchanged. For example, A qty 2, B qty 3 matching A, and C gives a
        /// copy of A with qty 5 and a copy of C. Each line is checked against every kept pick, so
        /// cost grows with the square of the count.
        /// </summary>
        List<TransferPickLine> GroupPicks(IEnumerable<TransferPickLine> lines)
        {
            List<TransferPickLine> picks = new List<TransferPickLine>();

            foreach (var line in lines)
            {

                TransferPickLine samePick = null;

                foreach(var pick in picks)
                {
                    if(pick.IsTheSame(line))
                    {
                        samePick = pick;
                        break;
                    }
                }

                if (samePick == null)
                {
                    picks.Add(line.Duplicate());
                }
                else
                {
                    samePick.Qty += line.Qty;
                }

            }

            return picks;
        }

        /// <summary>
        /// Splits a pick across this item's inventory records at the pick's warehouse and location,
        /// earliest expiry first, stamping batch and expiry from each record when the matching
        /// auto-pick setting is on. It reduces the registered inventory as it allocates. With equal
        /// units, qty 10 against records of 4 (expiry A) and 10 (expiry B) yields 4 at A and 6 at
        /// B, and leaves B holding 4.
        /// </summary>
        IEnumerable<TransferPickLine> HandleExpiryAndPatchRecordsAgainstInventory(TransferPickLine line, Dictionary<string, List<Inventory>> itemInventoryRegister)
        {
            // With neither auto-pick option on, or for a zero quantity, the line is posted as
            // uploaded.
            if (!ProgramSettings.Instance.Replenish_AutoPickBatch && !ProgramSettings.Instance.Replenish_AutoPickExpiryDate)
            {
                return new[] { line };
            }

            if (line.Qty == 0)
            {
                return new[] { line };
            }

            var adap = new ItemMasterAdapter(Adapter);
            var item = adap.Find(line.ItemCode);
            item.UpdateItemUnits(adap);

            // Items tracked by neither expiry nor batch need no split.
            if (item.ExpiryTracked <= 0 && item.BatchTracked <= 0)
            {
                return new[] { line };
            }


            if (!itemInventoryRegister.ContainsKey(line.ItemCode))
            {
                // Loaded once per item per call and sorted by expiry then batch, so the
                // earliest-expiring stock is used first.
                itemInventoryRegister[line.ItemCode] = new List<Inventory>(new InventoryAdapter(Adapter).GetInventoryByItemId(line.ItemCode).OrderBy(t => t.ExpiryDate).ThenBy(t => t.BatchNo));
            }

            var itemInv = itemInventoryRegister[line.ItemCode];
            var list = new List<TransferPickLine>();
            foreach (var inv in itemInv)
            {
                // A record counts only if it is at the same warehouse and location and matches on
                // each attribute the item tracks.
                if (line.Warehouse != inv.WarehouseCode)
                    continue;
                if (line.Location != inv.LocationCode)
                    continue;

                if (item.ColourTracked > 0 && line.ItemColour != inv.ItemColour)
                    continue;
                if (item.GradeTracked > 0 && line.ItemGrade != inv.ItemGrade)
                    continue;
                if (item.SizeTracked > 0 && line.ItemSize != inv.ItemSize)
                    continue;
                if (item.RevisionTracked > 0 && line.RevisionNo != inv.RevisionNo)
                    continue;
                if (item.SerialTracked > 0 && line.SerialNo != inv.SerialNo)
                    continue;

                // Batch must match only when batches are not auto-picked; with auto-pick any batch
                // qualifies and is stamped below.
                if (ProgramSettings.Instance.Replenish_AutoPickBatch == false && item.BatchTracked > 0 && line.BatchNo != inv.BatchNo)
                    continue;

                // A differing expiry is accepted only when expiry is auto-picked.
                if (item.ExpiryTracked > 0)
                {
                    if (line.ExpiryDate != inv.ExpiryDate)
                    {
                        if(!ProgramSettings.Instance.Replenish_AutoPickExpiryDate)
                            continue;
                    }
                }

                // The line is mutated in place, so duplicates made later carry the values stamped
                // from the record they came from.
                if(ProgramSettings.Instance.Replenish_AutoPickExpiryDate)
                    line.ExpiryDate = inv.ExpiryDate;

                if (ProgramSettings.Instance.Replenish_AutoPickBatch)
                    line.BatchNo = inv.BatchNo;

                
                // Quantities are compared in base units because the line and the record can use
                // different units. When the remainder fits, the line is added and the record keeps
                // the difference, converted back into its own unit.
                if (item.GetBaseQty(line) <= item.GetBaseQty(inv))
                {
                    list.Add(line);
                    inv.InventoryQty = item.GetUnitQty(inv.InventoryUnit, item.GetBaseQty(inv) - item.GetBaseQty(line));
                    return list;
                }
                else
                {
                    // shuffle
                    TransferPickLine newLine = line.Duplicate();
                    // Takes the whole record, converted into the line's unit. A record already
                    // emptied by an earlier pick converts to 0, so it is skipped and the line is
                    // left as it was.
                    newLine.Qty = item.GetUnitQty(line.ItemUnit, item.GetBaseQty(inv));
                    if (newLine.Qty != 0)
                    {
                        list.Add(newLine);
                        line.Qty -= newLine.Qty;
                        inv.InventoryQty = 0;
                    }
                }
            }

            // Matching records could not cover the quantity. The exception leaves this method and
            // ProcessPickingsCollect, after any lines already posted.
            if (line.Qty > 0)
            {
                throw new Exception(string.Format("Unable to pick the quantities on item  {0} {1} unallocated qty {2}", line.ItemCode, line.LineNumber, line.Qty));
            }

            return list;
        }

        /// <summary>
        /// Unlike the collect path, lines are posted exactly as uploaded, with no grouping and no
        /// batch or expiry reassignment. Validation is told that neither auto-pick option applies.
        /// </summary>
        internal void ProcessDeliverPickings(string order, byte[] data, string user)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Guid.NewGuid().ToString(), ".tmp"));

            File.WriteAllBytes(path, data);

            var sqliteDB = new SQLiteDataStore(path);

            sqliteDB.ConnectionBehavior = OpenNETCF.ORM.ConnectionBehavior.Persistent;

            sqliteDB.DiscoverTypes(System.Reflection.Assembly.GetExecutingAssembly());
            sqliteDB.CreateOrUpdateStore();

            var picks = sqliteDB.Select<TransferPickLine>("OrderNumber", TransactionResultDeliver).ToList();
            sqliteDB.Dispose();

            TransferAdapter ta = new TransferAdapter(Adapter);

            ta.ValidateNegativeQuantity(picks, false, false);

            long currentTransfer = ta.CreateTransfer("Deliver Replenishment by " + user);

            picks.ForEach(t => ta.ProcessPick(t, currentTransfer));

            ta.CloseTransfer(currentTransfer);

            File.Delete(path);
        }


        /// <summary>
        /// Same steps as ProcessDeliverPickings, but it reads REPLENISH-RETURN lines and names the
        /// transfer as a move.
        /// </summary>
        internal void ProcessReturnPickings(string order, byte[] data, string user)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Guid.NewGuid().ToString(), ".tmp"));

            File.WriteAllBytes(path, data);

            var sqliteDB = new SQLiteDataStore(path);

            sqliteDB.ConnectionBehavior = OpenNETCF.ORM.ConnectionBehavior.Persistent;

            sqliteDB.DiscoverTypes(System.Reflection.Assembly.GetExecutingAssembly());
            sqliteDB.CreateOrUpdateStore();

            var picks = sqliteDB.Select<TransferPickLine>("OrderNumber", TransactionResultReturn).ToList();
            sqliteDB.Dispose();

            TransferAdapter ta = new TransferAdapter(Adapter);

            ta.ValidateNegativeQuantity(picks, false, false);

            long currentTransfer = ta.CreateTransfer("Move Replenishment by " + user);

            picks.ForEach(t => ta.ProcessPick(t, currentTransfer));

            ta.CloseTransfer(currentTransfer);

            File.Delete(path);
        }


        /// <summary>
        /// Puts level 3 lines first, then levels 1 and 2 together, each group ordered by
        /// LocationSequence. For example, a level 1 line at sequence 5 against a level 3 line at
        /// sequence 9 returns 1, so the level 3 line comes first. A null on either side is treated
        /// as equal.
        /// </summary>
        public int Compare(ReplenishLine x, ReplenishLine y)
        {
            if(x == null || y == null)
            {
                return 0;
            }
            if (x.Level < 3 && y.Level < 3)
            {
                return x.LocationSequence.CompareTo(y.LocationSequence);
            }

            if (x.Level < 3 && y.Level >= 3)
            {
                return 1;
            }

            if (y.Level < 3 && x.Level >= 3)
            {
                return -1;
            }

            return x.LocationSequence.CompareTo(y.LocationSequence);
        }
    }

}
