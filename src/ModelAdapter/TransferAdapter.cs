/*
 * Moves data between the server database and SQLite files exchanged as byte arrays, and records
 * inventory transfers. GetData builds a new SQLite file in the temp folder, fills it with item
 * master rows (every item, or only the items stocked at a decoded location plus that location's
 * inventory) and returns the file's bytes. ProcessPickings goes the other way: it writes received
 * bytes to a temp SQLite file, reads its pick lines, checks them against on-hand stock, then opens
 * a transfer header, adds one line per pick and closes the header. PutPallet moves all positive
 * stock at a pallet location to a destination in one set-based insert. Each transfer path calls
 * CreateTransfer first, inserts lines keyed by the number it returns, then calls CloseTransfer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenNETCF.ORM;
using DrateVex.Model;
using System.Data.Common;
using System.IO;
using System.Reflection;
using System.Data;
using DrateVex.DbAdapter;

namespace DrateVex.ModelAdapter
{
    /// <summary>
    /// All SQL goes through the Adapter and CreateParameter members, which are not declared in this
    /// class.
    /// </summary>
    internal class TransferAdapter : BaseAdapter
    {
        /// <summary>
        /// Filter value for the OrderNumber field when pick lines are read back in ProcessPickings,
        /// so only lines whose OrderNumber equals this constant are processed; the order argument
        /// there is not used as a filter.
        /// </summary>
        const String TransactionResult = "TRANSACTION_RESULT";

        internal TransferAdapter(IDbAdapter a)
            : base(a)
        {
        }
        public Byte[] GetData(String type, String order)
        {
            // A new GUID name per call keeps concurrent requests from sharing a file; the
            // existence check and delete make sure the store is built on a file that does not
            // already exist.
            var tempFileName = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Guid.NewGuid().ToString(), ".tmp"));
            if (File.Exists(tempFileName))
                File.Delete(tempFileName);

            var store = GetStore(tempFileName);
            try
            {
                store.BeginTransaction();
                // A non-empty order is decoded as a location and only that location's items and
                // inventory are exported; null or empty exports the whole item master with no
                // inventory rows.
                if (!String.IsNullOrEmpty(order))
                {

                    var loc = LocationMaster.Decode(order);
                    var invAdapt = new InventoryAdapter(Adapter);
                    var inv = invAdapt.GetInventoryByLocation(loc);
                    // Distinct codes so each item is fetched and inserted once even when it
                    // appears in several inventory rows.
                    var items = inv.Select(t => t.ItemCode).Distinct();
                    var imAdapt = new ItemMasterAdapter(Adapter);
                    var itm = imAdapt.GetItems(items).ToArray();
                    // Items go in first, then their references, then the inventory rows, all
                    // inside the transaction opened above.
                    store.BulkInsert(itm);
                    imAdapt.FillItemReferences(store, itm, true);
                    store.BulkInsert(inv);
                }
                else
                {
                    var imAdapt = new ItemMasterAdapter(Adapter);
                    store.BulkInsert(imAdapt.GetAllItems());
                    imAdapt.FillItemReferences(store);
                }



                // Commit and dispose before reading the bytes so the file is complete and no
                // longer held open by the store when it is read.
                store.Commit();
                store.Dispose();

                return Adapter.GetBytesFromFile(tempFileName);
            }
            finally
            {
                // Also reached when a step above throws; a second Dispose does nothing.
                store.Dispose();
                File.Delete(tempFileName);
            }
        }

        /// <summary>
        /// Expects data to be a SQLite file holding TransferPickLine rows; user goes into the
        /// transfer reference. If validation throws, no transfer is created; if a ProcessPick call
        /// throws, the header and the lines already inserted stay in place and CloseTransfer is not
        /// reached, since nothing here rolls them back.
        /// </summary>
        internal void ProcessPickings(String order, Byte[] data,String user)
        {
            var tempFileName = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Guid.NewGuid().ToString(), ".tmp"));
            File.WriteAllBytes(tempFileName, data);

            var store = new SQLiteDataStore(tempFileName) { ConnectionBehavior = ConnectionBehavior.Persistent };
            try
            {
                // Registers this assembly's entity types and makes sure their tables exist, so the
                // Select below finds a TransferPickLine table.
                store.DiscoverTypes(Assembly.GetExecutingAssembly());
                store.CreateOrUpdateStore();
                List<TransferPickLine> lines = store.Select<TransferPickLine>("OrderNumber", TransactionResult).ToList();
                // ToList has already read every line, so the file can be released before the
                // server-side work begins.
                store.Dispose();

                ValidateNegativeQuantity(lines);
           
                // The header is created only after validation has passed.
                Int64 currentTransfer = CreateTransfer("Transfer by "+user);

                lines.ForEach(t => ProcessPick(t, currentTransfer));

                CloseTransfer(currentTransfer);
            }
            finally
            {
                // Also reached when a step above throws; a second Dispose does nothing.
                store.Dispose();
                File.Delete(tempFileName);
            }
        }


        /// <summary>
        /// Inserts a 'Location Transfer' header with the given reference and returns the TRANSFERNO
        /// produced by the RETURNING clause.
        /// </summary>
        internal Int64 CreateTransfer(String reference)
        {
            
            var transferNo = Adapter.ExecuteScallar("insert into INVENTORYTRANSFERS (TRANSFERREFERENCE,TRANSFERSTYLE) values(@reference,'Location Transfer')returning transferno ",
                                                                CreateParameter("@reference", reference));

            return (Int32)transferNo;
        }

        /// <summary>
        /// Sets TransferStatus to 'Updated'; callers invoke it once every line of the transfer has
        /// been inserted.
        /// </summary>
        internal void CloseTransfer(Int64 transfer)
        {
            Adapter.ExecuteNonQuery("update INVENTORYTRANSFERS set TransferStatus = 'Updated' where transferno = @transferno",
                                        CreateParameter("@transferno", transfer)
                                     );

        }

        /// <summary>
        /// Inventory row with the extra SysUniqueId column, nullable in the mapping, so
        /// FindInventory can read a row's id and ProcessPick can store it on the transfer line.
        /// </summary>
        public class InventoryFull : Inventory
        {
            [Field(AllowsNulls=true)]
            public Double SysUniqueId { get; set; }
            
        }


        /// <summary>
        /// The SQL matches item, warehouse, location and unit; each optional attribute then narrows
        /// the rows only when the line has a value for it, so null or empty means any. Example: a
        /// line with BatchNo "B1" and no SerialNo keeps every row at that location in batch B1,
        /// whatever its serial. The query also returns a constant 0 as LOCATIONSEQUENCE.
        /// </summary>
        public InventoryFull[] FindInventory(TransferPickLine line)
        {

            IEnumerable<InventoryFull> data =  Adapter.PopulateData<InventoryFull>(@"select Inventory.*, 0 as LOCATIONSEQUENCE from Inventory WHERE  ITEMCODE      = @ITEMCODE         AND   WAREHOUSECODE = @WAREHOUSECODE    AND   LOCATIONCODE  = @LOCATIONCODE     AND   INVENTORYUNIT = @INVENTORYUNIT    ",

                                        CreateParameter("@ITEMCODE",line.ItemCode),
                                        CreateParameter("@WAREHOUSECODE",line.Warehouse),
                                        CreateParameter("@LOCATIONCODE",line.Location),
                                        CreateParameter("@INVENTORYUNIT",line.ItemUnit)
                                        );

            if (!String.IsNullOrEmpty(line.SerialNo))
                data = data.Where(t => t.SerialNo == line.SerialNo);

            if (!String.IsNullOrEmpty(line.BatchNo))
                data = data.Where(t => t.BatchNo == line.BatchNo);

            // Expiry is compared by equality, and only when the line carries a date.
            if (line.ExpiryDate != null)
                data = data.Where(t => t.ExpiryDate == line.ExpiryDate);

            if (!String.IsNullOrEmpty(line.RevisionNo))
                data = data.Where(t => t.RevisionNo == line.RevisionNo);

            if (!String.IsNullOrEmpty(line.ItemGrade))
                data = data.Where(t => t.ItemGrade == line.ItemGrade);

            if (!String.IsNullOrEmpty(line.ItemSize))
                data = data.Where(t => t.ItemSize == line.ItemSize);

            if (!String.IsNullOrEmpty(line.ItemColour))
                data = data.Where(t => t.ItemColour == line.ItemColour);

            return data.ToArray();
        }
        internal void ProcessPick(TransferPickLine line, Int64 transferid)
        {
            

            // Takes the first matching row in query order (no ORDER BY); when nothing matches, the
            // row id and on-hand quantity are stored as null and the line is still inserted.
            var inventory = FindInventory(line).FirstOrDefault();


            // HEADERSYSUNIQUEID is looked up by transfer number in a subquery, which is why the
            // same number is bound again as @TRANSFERNO2.
            Adapter.ExecuteNonQuery(@"INSERT INTO INVENTORYTRANSLINES (
                                    TRANSFERNO,ITEMCODE,UNIT,FROMWAREHOUSE,TOWAREHOUSE,FROMLOCATION,TOLOCATION,TRANSFERQTY,
                                    SERIALNO,EXPIRYDATE,BATCHNO,REVISIONNO,ITEMGRADE,ITEMCOLOUR,ITEMSIZE,HEADERSYSUNIQUEID,
                                    INVENTORYSYSUNIQUEID,
                                    INVENTORYONHANDQTY
                            ) 
                            VALUES (
                                    @TRANSFERNO, @ITEMCODE, @UNIT, @FROMWAREHOUSE, @TOWAREHOUSE,@FROMLOCATION, @TOLOCATION, @TRANSFERQTY,
                                    @SERIALNO,@EXPIRYDATE,@BATCHNO,@REVISIONNO,@ITEMGRADE,@ITEMCOLOUR,@ITEMSIZE,
                                    (select INVENTORYTRANSFERS.SYSUNIQUEID from INVENTORYTRANSFERS where INVENTORYTRANSFERS.TRANSFERNO = @TRANSFERNO2),
                                    @INVENTORYSYSUNIQUEID,
                                    @INVENTORYONHANDQTY
                                    
                            );",

                                CreateParameter("@TRANSFERNO", transferid),
                                CreateParameter("@ITEMCODE", line.ItemCode),
                                CreateParameter("@UNIT", line.ItemUnit),
                                CreateParameter("@FROMWAREHOUSE", line.Warehouse),
                                CreateParameter("@TOWAREHOUSE", line.DestinationWarehouse),
                                CreateParameter("@FROMLOCATION", line.Location),
                                CreateParameter("@TOLOCATION", line.DestinationLocation),
                                CreateParameter("@TRANSFERQTY", line.Qty),
                                CreateParameter("@SERIALNO", line.SerialNo),
                                CreateParameter("@EXPIRYDATE", line.ExpiryDate),
                                CreateParameter("@BATCHNO", line.BatchNo),
                                CreateParameter("@REVISIONNO", line.RevisionNo),
                                CreateParameter("@ITEMGRADE", line.ItemGrade),
                                CreateParameter("@ITEMCOLOUR", line.ItemColour),
                                CreateParameter("@ITEMSIZE", line.ItemSize),
                                CreateParameter("@TRANSFERNO2", transferid),
                                CreateParameter("@INVENTORYSYSUNIQUEID", inventory == null ? null : (object)inventory.SysUniqueId),
                                CreateParameter("@INVENTORYONHANDQTY", inventory == null ? null : (object)inventory.InventoryQty)
                           );
        }

        /// <summary>
        /// Throws before any transfer is created if the pallet or the destination is not a known
        /// location, or if the pallet has no positive stock. Otherwise each positive inventory row
        /// at the pallet's location code becomes one line at its full quantity, keeping its source
        /// warehouse and taking the destination's warehouse and location.
        /// </summary>
        internal void PutPallet(PalletStore v,string userName)
        {
            var locAdapt = new LocationAdapter(Adapter);
            var pallet = locAdapt.GetLocation(v.Pallet);
            var destination = locAdapt.GetLocation(v.Location);

            if (pallet == null)
                throw new Exception("Pallet location does not exist in the system!");


            if (destination == null)
                throw new Exception("Destination location does not exist in the system!");

            // Only used to check that stock exists; the insert below reads Inventory again itself.
            var items = Adapter.PopulateData<Inventory>(@" select Inventory.* , COALESCE(lm.LOCATIONSEQUENCE,0) as LOCATIONSEQUENCE  from Inventory left join LocationMaster lm on lm.WAREHOUSECODE = Inventory.WAREHOUSECODE and lm.LOCATIONCODE = Inventory.LOCATIONCODE where Inventory.LocationCode = @pallet and Inventory.InventoryQty >0", CreateParameter("@pallet", v.Pallet));

            if (items.Length == 0)
                throw new Exception("There is no inventory associated with the pallet.");

            var transfer = CreateTransfer("Pallet Put by" + userName);

            
            // Filters on LOCATIONCODE alone, so positive rows with that location code in any
            // warehouse are copied.
            Adapter.ExecuteNonQuery(@"
                            INSERT INTO INVENTORYTRANSLINES (
                            TRANSFERNO, ITEMCODE, UNIT, 
                            FROMWAREHOUSE, TOWAREHOUSE,FROMLOCATION,TOLOCATION,TRANSFERQTY,
                            SERIALNO,EXPIRYDATE,BATCHNO,REVISIONNO,ITEMGRADE,ITEMCOLOUR,ITEMSIZE,
                            HEADERSYSUNIQUEID)

                            select 
                            @TRANSFERNO,ITEMCODE,INVENTORYUNIT, 
                            WAREHOUSECODE, @TOWAREHOUSE,
                            LOCATIONCODE,  @TOLOCATION,
                            INVENTORYQTY,
                            SERIALNO,EXPIRYDATE,BATCHNO,REVISIONNO,ITEMGRADE,ITEMCOLOUR,ITEMSIZE,
                            (select INVENTORYTRANSFERS.SYSUNIQUEID from INVENTORYTRANSFERS where INVENTORYTRANSFERS.TRANSFERNO = @TRANSFERNO2) FROM INVENTORY where LOCATIONCODE=@FROMLOCATION and INVENTORYQTY > 0", 
                                
                                
                                CreateParameter("@TRANSFERNO", transfer),
                                CreateParameter("@TOWAREHOUSE", destination.WarehouseCode),
                                CreateParameter("@TOLOCATION", destination.LocationCode),

                                CreateParameter("@TRANSFERNO2", transfer),
                                CreateParameter("@FROMLOCATION", pallet.LocationCode)
                           );

            CloseTransfer(transfer);
        }

        /// <summary>
        /// Does nothing unless the PreventNegativeQuantity setting is on. Lines are grouped by item
        /// and then split into sets that PickHelper.Equals treats as one stock position (item label
        /// always ignored, batch and dates optionally). Each set's total base quantity is compared
        /// with on-hand rows matching the set's first line. Example: two lines for the same item
        /// and location at 3 and 4 base units against 5 on hand gives 7 &gt; 5 and throws; either
        /// line alone would pass.
        /// </summary>
        internal void ValidateNegativeQuantity(IEnumerable<TransferPickLine> lines, Boolean ignoreBatch = false, Boolean ignoreExpiry = false)
        {
            if (!Config.ProgramSettings.Instance.Transfer_PreventNegativeQuantity)
                return;

            var inventoryAdapter = new InventoryAdapter(Adapter);
            var itemAdapter = new ItemMasterAdapter(Adapter);

            var itemGroups = lines.GroupBy(t => t.ItemCode);

            foreach (var itmGroup in itemGroups)
            {
                IEnumerable<TransferPickLine> sourceOutgoing = itmGroup;
                var current = inventoryAdapter.GetInventoryByItemId(itmGroup.Key);

                var item = itemAdapter.Find(itmGroup.Key);
                // Unit definitions are loaded so GetBaseQty can convert each line's unit into base
                // quantity.
                item.ItemUnits = itemAdapter.GetItemUnits(itmGroup.Key).ToArray();

                // Each pass takes the first remaining line, removes every remaining line equal to
                // it, and repeats until no lines remain.
                while (sourceOutgoing.Any())
                {

                    var comparison = PickHelper.Compare.AvoidItemLabel
                                    | (ignoreBatch ? PickHelper.Compare.IgnoreBatch : 0)
                                    | (ignoreExpiry ? PickHelper.Compare.IgnoreDates : 0);



                    var first = sourceOutgoing.FirstOrDefault();
                    var sub = sourceOutgoing.Where(t => PickHelper.Equals(t, first, comparison));
                    sourceOutgoing = sourceOutgoing.Except(sub);

                    var outgoing = sub.Sum(t => item.GetBaseQty(t));

                    var onhand = (from t in current
                                  where PickHelper.Equals(first, t, comparison)
                                  select t
                                      ).Sum(t => item.GetBaseQty(t));

                    if (outgoing > onhand)
                    {
                        // The error and the dumps of the group's movements and current inventory
                        // are logged before throwing, so the exception reaches the caller before
                        // any transfer is written.
                        var str = String.Format("Transfer Cancelled, negative qty prevention. Tried to move item {0} where MoveQty > QoH.\n {1:#.####} > {2:#.####} from location:\n{3}", itmGroup.Key, outgoing, onhand, first.Warehouse + ":" + first.Location);
                        Logger.Error(str);
                        Logger.Debug("Dumping Item Movements:");

                        foreach (var itm in itmGroup)
                        {
                            Logger.Debug(itm.PrintFormated());
                        }

                        Logger.Debug("Dumping Current Item Inventory:");

                        foreach (var itm in current)
                        {
                            Logger.Debug(itm.PrintFormated());
                        }

                        throw new Exception(str);
                    }
                }
            }
        }
    }
}
