/*
 * Reads sales order and delivery data and drives the dispatch picking round trip. GetData queries
 * open deliveries with their open lines, items and cartons, tags each line with a pick category,
 * and packs them into a temporary store file whose bytes it returns. ProcessPickings takes such a
 * file back and reads its DispatchPickLines. It splits them against inventory, inserts picks and
 * logs, and assigns cartons; once no item line is left open, it closes the delivery. Behaviour is
 * steered by the shared ProgramSettings.Instance, which GetData also writes. Four queries repeat
 * one open-line filter, and a zero-quantity pick written by InsertPicking removes a line from it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using DrateVex.Config;
using DrateVex.Model;
using OpenNETCF.ORM;
using System.Reflection;
using System.Linq;
using System.Data.Common;
using System.Dynamic;

namespace DrateVex.ModelAdapter
{

    /// <summary>
    /// Queries run through Adapter with parameters built by CreateParameter; the class declares no
    /// fields of its own.
    /// </summary>
    internal class DispatchAdapter : BaseAdapter
    {
        internal DispatchAdapter(DrateVex.DbAdapter.IDbAdapter a):base(a){}

        #region "Selection Model"

        /// <summary>
        /// Reads at most one SALESLINES row of the order because of first 1, and raises when the
        /// order has none, so callers get either a non-empty table or an exception.
        /// </summary>
        public DataTable GetSalesOrderLineData(string order)
        {
            var t = Adapter.ReadIntoTable("SALESLINES",
               "SELECT first 1 * FROM SALESLINES where  SALESLINES.ordernumber = @order ",
                    CreateParameter("@order", order));

            if (t.Rows.Count == 0)
                throw new Exception("Invalid order number specified! in GetSalesOrderLineData " + order);
            return t;
        }

        /// <summary>
        /// Returns the CUSTOMER of the first matching header; the direct cast throws
        /// InvalidCastException if the scalar comes back as a non-null value that is not a string.
        /// </summary>
        public string GetSalesOrderCustomer(string order)
        {
            return (string)Adapter.ExecuteScallar(
                 " select first 1 SALESHEADER.CUSTOMER from SALESHEADER  where  SALESHEADER.ordernumber = @order ",
                 CreateParameter("@order", order)
            );
        }

        /// <summary>
        /// Unlike the line query this returns every SALESHEADER row with the order number; an order
        /// with none raises instead of returning an empty table.
        /// </summary>
        public DataTable GetSalesOrderTableData(string order)
        {
            var t = Adapter.ReadIntoTable("SALESHEADER",
                "SELECT * FROM SALESHEADER where  SALESHEADER.ordernumber = @order ",
                    CreateParameter("@order", order));
            if (t.Rows.Count == 0)
                throw new Exception("Invalid order number specified! in GetSalesOrderTableData " + order);

            return t;
        }

        /// <summary>
        /// Same contract for a delivery number: a non-empty table, or an exception naming the
        /// value.
        /// </summary>
        public DataTable GetDeliveryOrderTableData(int delivery)
        {
            var t = Adapter.ReadIntoTable("SALESDELIVERYHEADER",
                "SELECT * FROM SALESDELIVERYHEADER where  SALESDELIVERYHEADER.deliveryno = @delivery ",
                    CreateParameter("@delivery", delivery));
            if (t.Rows.Count == 0)
                throw new Exception(string.Format("Invalid delivery number specified! in GetDeliveryOrderTableData Value: {0}", delivery));

            return t;
        }
    
        #endregion

        #region "PC Dispatch"

        /// <summary>
        /// ParseFullOrderName splits fullorderid into an order number and a delivery number, and
        /// both must match; the first header found is returned, or null when none is.
        /// </summary>
        public DrateVex.Model.SalesDeliveryHeader GetOrder(string fullorderid)
        {
            string order;
            int delivery;

            DrateVex.Model.SalesDeliveryHeader.ParseFullOrderName(fullorderid, out order, out delivery);

            var headers = Adapter.PopulateWithCondition<DrateVex.Model.SalesDeliveryHeader>("DeliveryNo = @delivery and OrderNumber = @order",
                    CreateParameter("@delivery", delivery),
                    CreateParameter("@order", order)
                );

            return headers.Length > 0 ? headers[0] : null;
        }

        /// <summary>
        /// The condition carries its own order by, so deliveries come back by ascending delivery
        /// number. A delivery counts as open when all of these hold: its status is Planned or
        /// InPicking; its order is Planned or InProgress; it has at least one Item Code line that
        /// is Planned or Picked, has REMAININGQTY above zero and has no SDSP row in
        /// OSTDEF_BCR_COMPLETED_LINES.
        /// </summary>
        public DrateVex.Model.SalesDeliveryHeader[] GetOpenSalesDeliveries()
        {

            return Adapter.PopulateWithCondition<DrateVex.Model.SalesDeliveryHeader>(
                @"
                            (DELIVERYSTATUS = 'Planned' or DELIVERYSTATUS = 'InPicking')  
                            AND(
                				            (select count(*) from SALESDELLINES where 
                    					            SALESDELIVERYHEADER.DeliveryNo= SALESDELLINES.DeliveryNo AND 
                                                    (SALESDELLINES.LineStatus = 'Planned' or SALESDELLINES.LineStatus = 'Picked') AND   
                                                    (select count(*) from OSTDEF_BCR_COMPLETED_LINES where OSTDEF_BCR_COMPLETED_LINES.id = SALESDELLINES.SysUniqueId AND OSTDEF_BCR_COMPLETED_LINES.type = 'SDSP' ) =0  AND                                     
                                                    SALESDELLINES.CodeType = 'Item Code' AND 
                                                    SALESDELLINES.REMAININGQTY > 0.000 
                                                ) > 0.000
                            )                        
                            AND(
                                SALESDELIVERYHEADER.OrderNumber IN 
                                    (select SALESHEADER.OrderNumber from SALESHEADER where  
                                        (SALESHEADER.ORDERSTATUS = 'Planned' or SALESHEADER.ORDERSTATUS  = 'InProgress'))   
                            )
                    order by deliveryno ASC
                ");

        }

        /// <summary>
        /// Applies the same open-line rules to the lines themselves and narrows them to one
        /// delivery; a delivery or order that is not open yields no lines.
        /// </summary>
        public DrateVex.Model.SalesDelLines[] GetDeliveryLinesForOpenSalesDeliveries(int delivery)
        {
            return Adapter.PopulateWithCondition<DrateVex.Model.SalesDelLines>(
                    @"
                         
                           (SALESDELLINES.LineStatus = 'Planned' or SALESDELLINES.LineStatus = 'Picked') AND 
                           (select count(*) from OSTDEF_BCR_COMPLETED_LINES where OSTDEF_BCR_COMPLETED_LINES.id = SALESDELLINES.SysUniqueId AND OSTDEF_BCR_COMPLETED_LINES.type = 'SDSP' ) =0  AND 
                            SALESDELLINES.CodeType = 'Item Code' AND
                            SALESDELLINES.REMAININGQTY > 0.000 AND
                            SALESDELLINES.DeliveryNo IN (select SALESDELIVERYHEADER.DeliveryNo from SALESDELIVERYHEADER where  (SALESDELIVERYHEADER.DELIVERYSTATUS = 'Planned' or SALESDELIVERYHEADER.DELIVERYSTATUS = 'InPicking'))   AND
                            SALESDELLINES.OrderNumber IN (select SALESHEADER.OrderNumber from SALESHEADER where  (SALESHEADER.ORDERSTATUS = 'Planned' or SALESHEADER.ORDERSTATUS  = 'InProgress'))   AND
                            SALESDELLINES.DeliveryNo = @id ",
                            CreateParameter("@id", delivery)
                );
        }

        /// <summary>
        /// Item master records for every LineCode among the delivery's open lines; using the same
        /// filter keeps items and lines in step for CreateCategories, which looks up each line's
        /// code among these items.
        /// </summary>
        public DrateVex.Model.ItemMaster[] GetItemsForOpenSalesDeliveries(int deliveryid)
        {
            return Adapter.PopulateWithCondition<DrateVex.Model.ItemMaster>(
                    @" 
                        ItemCode in(
                        select SALESDELLINES.LineCode from SALESDELLINES where 
                        (SALESDELLINES.LineStatus = 'Planned' or SALESDELLINES.LineStatus = 'Picked') AND 
                        (select count(*) from OSTDEF_BCR_COMPLETED_LINES where OSTDEF_BCR_COMPLETED_LINES.id = SALESDELLINES.SysUniqueId AND OSTDEF_BCR_COMPLETED_LINES.type = 'SDSP' ) =0  AND 
                        SALESDELLINES.CodeType = 'Item Code' AND
                        SALESDELLINES.REMAININGQTY > 0.000 AND
                        SALESDELLINES.DeliveryNo IN (select SALESDELIVERYHEADER.DeliveryNo from SALESDELIVERYHEADER where  (SALESDELIVERYHEADER.DELIVERYSTATUS = 'Planned' or SALESDELIVERYHEADER.DELIVERYSTATUS = 'InPicking'))  AND
                        SALESDELLINES.OrderNumber IN (select SALESHEADER.OrderNumber from SALESHEADER where  (SALESHEADER.ORDERSTATUS = 'Planned' or SALESHEADER.ORDERSTATUS  = 'InProgress'))   AND
                        SALESDELLINES.DeliveryNo = @id )",
                    CreateParameter("@id", deliveryid)
                );
        }

        /// <summary>
        /// A full select rather than a condition. The subquery yields the delivery number only
        /// while the delivery still has an open line, so a delivery without one gets no cartons
        /// even if OSTDEF_CARTONS holds rows for it.
        /// </summary>
        public DrateVex.Model.Carton[] GetCartonsForOpenSalesDeliveries(int deliveryid)
        {
            return Adapter.PopulateData<DrateVex.Model.Carton>(
                @"
                  select * from OSTDEF_CARTONS where DeliveryNo in(
                    select SALESDELLINES.DeliveryNo from SALESDELLINES where 
                        (SALESDELLINES.LineStatus = 'Planned' or SALESDELLINES.LineStatus = 'Picked') AND 
                        (select count(*) from OSTDEF_BCR_COMPLETED_LINES where OSTDEF_BCR_COMPLETED_LINES.id = SALESDELLINES.SysUniqueId AND OSTDEF_BCR_COMPLETED_LINES.type = 'SDSP' ) =0  AND 
                        SALESDELLINES.CodeType = 'Item Code' AND
                        SALESDELLINES.REMAININGQTY > 0.000 AND
                        SALESDELLINES.DeliveryNo IN (select SALESDELIVERYHEADER.DeliveryNo from SALESDELIVERYHEADER where  (SALESDELIVERYHEADER.DELIVERYSTATUS = 'Planned' or SALESDELIVERYHEADER.DELIVERYSTATUS = 'InPicking'))  AND
                        SALESDELLINES.OrderNumber IN (select SALESHEADER.OrderNumber from SALESHEADER where  (SALESHEADER.ORDERSTATUS = 'Planned' or SALESHEADER.ORDERSTATUS  = 'InProgress')) AND
                        SALESDELLINES.DeliveryNo = @id) ",
                        CreateParameter("@id", deliveryid));
        }
        
        /// <summary>
        /// Returns the bytes of a store file holding every open delivery header, plus lines,
        /// categories, cartons and items for the delivery named in fullorderid. With null or empty
        /// fullorderid, delivery stays 0, so only the headers are written and the other arrays stay
        /// empty.
        /// </summary>
        public byte[] GetData(string fullorderid)
        {
            DrateVex.Model.ItemMaster[]       items = new DrateVex.Model.ItemMaster[0];
            DrateVex.Model.SalesDelLines[]    lines = new DrateVex.Model.SalesDelLines[0];

            // The GUID name gives each call its own file in the system temp folder.
            string tempfile = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Guid.NewGuid().ToString(), ".tmp"));
            // Copies the restricting warehouse list into WarehouseVisibility on the shared
            // settings instance; the value stays there after this call returns, and nothing here
            // restores it.
            if (!string.IsNullOrEmpty(ProgramSettings.Instance.Dispatch_RestrictPickingFromWarehouses.Trim()))
            {
                ProgramSettings.Instance.WarehouseVisibility = ProgramSettings.Instance.Dispatch_RestrictPickingFromWarehouses.Trim();
            }

            int    delivery = 0;
            string order;

            if (!string.IsNullOrEmpty(fullorderid))
            {
                DrateVex.Model.SalesDeliveryHeader.ParseFullOrderName(fullorderid, out order , out delivery);
            }

            // Headers are fetched whether or not a delivery was named.
            DrateVex.Model.SalesDeliveryHeader[] deliveries = GetOpenSalesDeliveries();
            DrateVex.Model.LineCategory[]        cats = new DrateVex.Model.LineCategory[0];
            if (delivery != 0)
            {
                items = GetItemsForOpenSalesDeliveries(delivery);
                lines = GetDeliveryLinesForOpenSalesDeliveries(delivery);
                // One category entry per line, built from the items and lines just read.
                cats  = CreateCategories(items, lines);
            }

            // Removes any leftover file of the same name before GetStore opens the path.
            if (File.Exists(tempfile))
                File.Delete(tempfile);
            
            var ds = GetStore(tempfile);
            try
            {
                // Everything is written in one transaction; an exception before Commit leaves it
                // uncommitted, and the finally block deletes the file.
                ds.BeginTransaction();
                ds.BulkInsert(deliveries);
                ds.BulkInsert(lines);
                ds.BulkInsert(cats);
                if(delivery!= 0)
                   ds.BulkInsert(GetCartonsForOpenSalesDeliveries(delivery));

                // FillItemReferences gets the store and the items before BulkInsert writes those
                // same items.
                new ItemMasterAdapter(Adapter).FillItemReferences(ds, items, false);

                ds.BulkInsert(items);

                ds.Commit();
                // The store is disposed before GetBytesFromFile reads the file; the finally block
                // disposes again and deletes the temp file on success and failure alike.
                ds.Dispose();
                return Adapter.GetBytesFromFile(tempfile);
            }
            finally
            {
                ds.Dispose();
                File.Delete(tempfile);
            }
        }


        /// <summary>
        /// Maps each delivery line to a pick category through its item. With
        /// Dispatch_SplitPickingByCategory on, the semicolon-separated
        /// Dispatch_SplitPickingCategories are trimmed and upper-cased and blanks are dropped: "
        /// frozen;Dry;; " gives {FROZEN, DRY}. With it off the set stays empty and every item falls
        /// to the default.
        /// </summary>
        private DrateVex.Model.LineCategory[] CreateCategories(IEnumerable<DrateVex.Model.ItemMaster> items, IEnumerable<DrateVex.Model.SalesDelLines> lines)
        {
            HashSet<string> cats = new HashSet<string>();
            if (ProgramSettings.Instance.Dispatch_SplitPickingByCategory)
            {
                string c;
                string[] pcats = ProgramSettings.Instance.Dispatch_SplitPickingCategories.Split(';');
                foreach (string cat in pcats)
                {
                    c = cat.Trim().ToUpper();
                    if (string.IsNullOrEmpty(c)) continue;
                    cats.Add(c);
                }
            }

            Dictionary<string, string> itemCats = new Dictionary<string, string>();
            foreach (DrateVex.Model.ItemMaster i in items)
            {

                // A null category is replaced by empty text on the item itself, and GetData later
                // inserts these same item objects.
                if (string.IsNullOrEmpty(i.ItemCategory))
                    i.ItemCategory = "";

                // Matching ignores case and surrounding spaces, but the stored value keeps the
                // item's own text: "Frozen " matches FROZEN and maps to "Frozen ". "Bakery" maps
                // to Dispatch_DefaultCategory, or to <<DEFAULT>> when that setting is null or
                // empty. A repeated ItemCode overwrites the earlier entry.
                if (cats.Contains(i.ItemCategory.Trim().ToUpper()))
                {
                    itemCats[i.ItemCode] = i.ItemCategory;
                }
                else
                {
                    itemCats[i.ItemCode] = string.IsNullOrEmpty(ProgramSettings.Instance.Dispatch_DefaultCategory) ? "<<DEFAULT>>" : ProgramSettings.Instance.Dispatch_DefaultCategory;
                }
            }

            // The indexer throws KeyNotFoundException for a line whose LineCode has no item in the
            // list, so items and lines must come from the same filter.
            return lines.Select(l => new DrateVex.Model.LineCategory { LineId = l.SysUniqueId, PickCategory = itemCats[l.LineCode] }).ToArray();                        
        }

        /// <summary>
        /// Applies a pick upload. data is a store file whose DispatchPickLines rows for the order
        /// are read; they are checked against the delivery header, written as picks, logged and
        /// assigned to cartons. Once no Planned item line remains open, the delivery is closed and
        /// stamped with user.
        /// </summary>
        internal void ProcessPickings(string fullorderid, byte[] data, string user)
        {
            string order;
            int delivery;
            DrateVex.Model.SalesDeliveryHeader.ParseFullOrderName(fullorderid, out order , out delivery);

            string    basedir  = Path.GetTempPath();
            string    tempfile = Path.Combine(basedir, Path.ChangeExtension(Guid.NewGuid().ToString(), ".tmp"));
            // The uploaded bytes go to a fresh temp file so the SQLite store can open them;
            // CreateOrUpdateStore prepares the store for the entity types discovered in this
            // assembly before the select.
            File.WriteAllBytes(tempfile, data);
            var ds = new OpenNETCF.ORM.SQLiteDataStore(tempfile);
            DrateVex.Model.DispatchPickLines[] lines;
            try
            {
                ds.ConnectionBehavior = ConnectionBehavior.Persistent;
                ds.DiscoverTypes(Assembly.GetExecutingAssembly());
                ds.CreateOrUpdateStore();
                // Rows are selected by OrderNumber only; the parsed delivery number plays no part
                // here. The array is materialised before the finally block disposes the store and
                // deletes the file.
                lines = ds.Select<DrateVex.Model.DispatchPickLines>("OrderNumber", order, false).ToArray();
            }
            finally
            {
                ds.Dispose();
                File.Delete(tempfile);
            }
           

            // The header is looked up by delivery number alone, and exactly one row is required;
            // zero or several raise.
            var headers = Adapter.PopulateWithCondition<DrateVex.Model.SalesDeliveryHeader>("DeliveryNo=@delno", CreateParameter("@delno", delivery));
            if (headers.Length != 1)
                throw new Exception("Invalid delivery order specified!");

            // Only Planned and InPicking deliveries accept picks, the same statuses
            // GetOpenSalesDeliveries offers.
            if(headers[0].DeliveryStatus != "InPicking" && headers[0].DeliveryStatus != "Planned")
                throw new Exception("The specified order is not available for picking! \nStatus:"+headers[0].DeliveryStatus);

            // With Dispatch_GroupPickedLines, lines that differ only in carton are summed into one
            // pick; otherwise each uploaded line is inserted as it came. The logging and carton
            // steps below still use the ungrouped lines.
            var useLines = ProgramSettings.Instance.Dispatch_GroupPickedLines
                            ? GroupPicks(lines)
                            : (IEnumerable<DrateVex.Model.DispatchPickLines>)lines;

            foreach (var l in useLines)
            {
                try
                {
                    // One line may become several picks when it is split across inventory records.
                    var inventoryLines = HandleExpiryAndPatchRecordsAgainstInventory(l); 
                    foreach (var ll in inventoryLines)
                    {
                        InsertPicking(ll);
                    }
                }
                catch (Exception ex)
                {
                    // Only a failure whose message starts with ORDERLINECLOSEDFORENTRIES is
                    // reworded with the item and line number; any other exception is rethrown by
                    // throw, keeping its stack trace. Picks inserted before the failure are not
                    // removed by this method.
                    if (ex.Message.StartsWith("ORDERLINECLOSEDFORENTRIES"))
                        throw new Exception(string.Format("Unable to process item {0} Line number {1} as it has already been processed!\nIt could be that somebody else already processed it!", l.ItemCode, l.LineNumber));
                    else
                        throw;
                }
            }

            // Each uploaded line, zero-quantity ones included, gets one OSTDEF_BCR_PICKINGS row.
            foreach (DispatchPickLines l in lines)
            {
                AspLogPicking(l);
            }

            // Carton assignment runs only when Dispatch_PackingMode is non-zero.
            if (ProgramSettings.Instance.Dispatch_PackingMode != 0)
                UpdateCartons(lines);                                    

            // Delivery lines are reread after the picks are written. These same rows, read before
            // the descriptor insert below, are later passed to AdjustDeliveryLinesTable.
            var sdl = Adapter.PopulateData<DrateVex.Model.SalesDelLines>("select * from SalesDelLines where DeliveryNo=@delno", CreateParameter("@delno", headers[0].DeliveryNo));
            // Only a Planned item line with quantity left keeps the delivery open (descriptor
            // lines never reach the scanner). Header status, descriptor lines and additional
            // fields then stay untouched until a later submission finds nothing open.
            var incomplete = sdl.Any(l => l.CodeType == "Item Code" && l.LineStatus == "Planned" && l.RemainingQty > .0);

            if(incomplete)
                return;

            // Descriptor Code lines with quantity left are picked in full by one INSERT ...
            // SELECT, with LINEUNIT as the pick unit, REMAININGQTY as the picked quantity and
            // current_date as the date.
            if (ProgramSettings.Instance.Dispatch_AutoPickDescriptorLines)
            {
                Adapter.ExecuteNonQuery(@"
                    INSERT INTO SALESDELLINESPICKED
                    (ORDERNUMBER, DELIVERYNO, CODETYPE, LINECODE, PICKUNIT, PICKEDQTY, PICKEDDATE, SALESLINESYSID, HEADERSYSUNIQUEID)    
	                select ORDERNUMBER,DELIVERYNO,CODETYPE,LINECODE,LINEUNIT,REMAININGQTY,current_date as PICKEDDATE,SALESLINESYSID,SYSUNIQUEID from SALESDELLINES WHERE ORDERNUMBER=@o AND DELIVERYNO = @d AND CODETYPE = 'Descriptor Code' and REMAININGQTY > 0",
                    CreateParameter("@o", order),
                    CreateParameter("@d", delivery));
            }

            if (ProgramSettings.Instance.Dispatch_AdjustDeliveryLinesTable)
                AdjustDeliveryLinesTable(sdl);

            // The delivery is marked Complete with the submitting user and the local DateTime.Now;
            // DELIVERYSTATUS changes only when Dispatch_MarkOrderAsShipped is set.
            Adapter.ExecuteNonQuery("update SALESDELIVERYHEADER set PickedStatus = 'Complete' , PickedBy = @picker, PickedDateAndTime=@picked where ORDERNUMBER=@o and DELIVERYNO=@d"
                                , CreateParameter("@picker", user)
                                , CreateParameter("@picked", DateTime.Now)
                                , CreateParameter("@o", order)
                                , CreateParameter("@d", delivery)
                                );
            if (ProgramSettings.Instance.Dispatch_MarkOrderAsShipped)
                Adapter.ExecuteNonQuery("update SALESDELIVERYHEADER set DELIVERYSTATUS = 'Shipped' where ORDERNUMBER=@o and DELIVERYNO=@d"
                               , CreateParameter("@o", order)
                               , CreateParameter("@d", delivery)
                               );

            // Runs last so it reads the OSTDEF_BCR_PICKINGS rows logged above.
            UpdatePickedByAdditionalFieldsValrotor(delivery, order);
        }

        /// <summary>
        /// Splits one scanned pick across inventory records when batch or expiry is picked
        /// automatically, taking records in expiry then batch order. Example: 10 units against
        /// records of 4 and 8 in the same warehouse and location gives a line of 4 with the first
        /// record's batch and expiry and a line of 6 with the second's. The passed line is left as
        /// scanned: the split works on a copy, whose Qty drops with each split and whose batch and
        /// expiry are overwritten.
        /// </summary>
        private IEnumerable<DrateVex.Model.DispatchPickLines> HandleExpiryAndPatchRecordsAgainstInventory(DrateVex.Model.DispatchPickLines line)
        {
            // With neither auto-pick setting on, the scanned batch and expiry are kept and the
            // line goes through unsplit.
            if (!ProgramSettings.Instance.Dispatch_AutoPickBatch && !ProgramSettings.Instance.Dispatch_AutoPickExpiryDate)
                return new DrateVex.Model.DispatchPickLines[] { line };

            // A zero quantity passes through, since InsertPicking treats zero as closing the line
            // rather than as stock to allocate.
            if (line.Qty == 0.0)
                return new DrateVex.Model.DispatchPickLines[] { line };

            var itemAdapter = new ItemMasterAdapter(Adapter);
            DrateVex.Model.ItemMaster itm = itemAdapter.Find(line.ItemCode);
            itm.UpdateItemUnits(itemAdapter);

            // Items tracking neither expiry nor batch have nothing to auto-pick.
            if (itm.ExpiryTracked <= 0 && itm.BatchTracked <= 0)
                return new DrateVex.Model.DispatchPickLines[] { line };

            var inventoryAdapter = new InventoryAdapter(Adapter);
            var lines            = inventoryAdapter.GetInventoryByItemId(line.ItemCode);
            // Earliest expiry first, with batch number breaking ties, so the oldest stock is drawn
            // from first.
            lines                = lines.OrderBy(i => i.ExpiryDate).ThenBy(i => i.BatchNo).ToArray();

            line = line.Duplicate();
            List<DrateVex.Model.DispatchPickLines> results = new List<DrateVex.Model.DispatchPickLines>();
            foreach (Inventory inv in lines)
            {
                // A record qualifies only in the scanned warehouse and location and, for each
                // dimension the item tracks, with the same colour, grade, size, revision and
                // serial number.
                if (line.Warehouse    != inv.WarehouseCode) continue;
                if (line.Location     != inv.LocationCode)  continue;
                if (itm.ColourTracked   > 0 && line.ItemColour   != inv.ItemColour) continue;
                if (itm.GradeTracked    > 0 && line.ItemGrade    != inv.ItemGrade) continue;
                if (itm.SizeTracked     > 0 && line.ItemSize     != inv.ItemSize) continue;
                if (itm.RevisionTracked > 0 && line.RevisionNo   != inv.RevisionNo) continue;

                if(itm.SerialTracked > 0 && line.SerialNo       != inv.SerialNo)
                        continue;
                
                // A different batch or expiry rules a record out only when the matching auto-pick
                // setting is off; with it on, any batch or expiry qualifies and is copied onto the
                // line below.
                if(itm.BatchTracked > 0 && line.BatchNo         != inv.BatchNo)
                {
                    if(!ProgramSettings.Instance.Dispatch_AutoPickBatch)
                        continue;
                }
                
                if(itm.ExpiryTracked > 0)
                {
                    if(line.ExpiryDate != inv.ExpiryDate)
                    {
                       if(!ProgramSettings.Instance.Dispatch_AutoPickExpiryDate)
                            continue;
                    }
                }

                // The copy takes this record's expiry and batch, and later split lines are
                // duplicated from it with those values.
                if(ProgramSettings.Instance.Dispatch_AutoPickExpiryDate)
                    line.ExpiryDate = inv.ExpiryDate;
                
                if(ProgramSettings.Instance.Dispatch_AutoPickBatch)
                    line.BatchNo = inv.BatchNo;
                                
                // Compared in base units, so the scanned unit and the stocked unit may differ. If
                // the remainder fits, the copy itself ends the list: 6 left against a record of 8
                // adds the copy with 6 and returns.
                if (itm.GetBaseQty(line) <= itm.GetBaseQty(inv))
                {
                    results.Add(line);
                    return results;
                }

                // Otherwise a new line takes the record's whole quantity converted to the scanned
                // unit, and the remainder shrinks by that much; a record that converts to zero
                // adds nothing.
                var newline = line.Duplicate();
                newline.Qty = itm.GetUnitQty(line.ItemUnit, itm.GetBaseQty(inv));
                if (newline.Qty != .0)
                {
                    results.Add(newline);
                    line.Qty = line.Qty - newline.Qty;
                }
            }

            // Quantity left once the records run out raises: 10 against records of 4 and 3 leaves
            // 3 unallocated, and with no qualifying record the whole 10 is reported.
            if (line.Qty > .0)
                throw new Exception(string.Format("Unable to pick the quantities on item  {0} {1} unallocated qty {2}", line.ItemCode, line.LineNumber, line.Qty));

            return results;
        }

        /// <summary>
        /// Merges lines that IsTheSameIgnoreCarton considers equal. The first occurrence is stored
        /// through Duplicate(), and later matches add their Qty to that stored entry, keeping
        /// first-seen order. Lines of 2, 3 and 5 for the same pick in cartons A, B and A become one
        /// line of 10. Each line is checked against every kept entry, so cost grows with the square
        /// of the count.
        /// </summary>
        private IEnumerable<DrateVex.Model.DispatchPickLines> GroupPicks(IEnumerable<DrateVex.Model.DispatchPickLines> lines)
        {
            List<DrateVex.Model.DispatchPickLines> result = new List<DrateVex.Model.DispatchPickLines>();

            foreach (DrateVex.Model.DispatchPickLines line in lines)
            {
                DrateVex.Model.DispatchPickLines match = null;

                foreach(DrateVex.Model.DispatchPickLines m in result)
                {
                    if(m.IsTheSameIgnoreCarton(line))
                    {
                        match = m;
                        break;
                    }
                }

                if (match == null) {
                    result.Add(line.Duplicate());
                } else {
                   match.Qty += line.Qty;
                }

            }

            return result;
        }

        /// <summary>
        /// Writes one OSTDEF_CARTONASSIGN row per carton and delivery line. Lines are bucketed by
        /// Carton text, then quantities sharing a HeaderId within a carton are summed. A carton
        /// holding header 5 with 2 and 3 and header 7 with 1 yields rows (5, 5) and (7, 1). A null
        /// Carton makes the dictionary throw ArgumentNullException.
        /// </summary>
        private void UpdateCartons(IEnumerable<DrateVex.Model.DispatchPickLines> lines)
        { 
            /*
              group them by carton
            */

            Dictionary<string, List<DrateVex.Model.DispatchPickLines>> cartons = new Dictionary<string, List<DrateVex.Model.DispatchPickLines>>();
            foreach (DrateVex.Model.DispatchPickLines line in lines)
            {
                if (!cartons.ContainsKey(line.Carton))
                {
                    cartons[line.Carton] = new List<DrateVex.Model.DispatchPickLines>();
                }
                cartons[line.Carton].Add(line);
            }

            foreach(string carton in cartons.Keys)
            {
                // Tracks the HeaderIds already written for this carton, so each one is summed and
                // inserted once.
                HashSet<double> lineids = new HashSet<double>();

                foreach(DrateVex.Model.DispatchPickLines line in cartons[carton])
                {
                    if (!lineids.Contains(line.HeaderId))
                    {
                       double sum = cartons[carton].Where(t=>t.HeaderId == line.HeaderId).Sum(t=>t.Qty);
                       lineids.Add(line.HeaderId);

                       // CARTONNO is the number from Carton.Parse padded by {0:D8} to eight
                       // digits, 42 becoming 00000042, while SSCCNO keeps the carton text as
                       // uploaded; PICKCONFSENT starts at 0 and TIEBREAKER is empty.
                       var paramList = new DbParameter[]{
                         CreateParameter("@DELLINESYSID" ,   line.HeaderId),
                         CreateParameter("@LINECODE"    ,   line.ItemCode),
                         CreateParameter("@CARTONNO"    ,   string.Format("{0:D8}", DrateVex.Model.Carton.Parse(carton))),
                         CreateParameter("@CARTONQTY"   ,   sum),
                         CreateParameter("@DELIVERYNO"  ,   line.DeliveryNo),
                         CreateParameter("@ORDERNO"     ,   line.OrderNumber),
                         CreateParameter("@PICKCONFSENT",   0),
                         CreateParameter("@SSCCNO"      ,   carton),
                         CreateParameter("@TIEBREAKER"  ,   "")
                        };

                        Adapter.ExecuteNonQuery(@"
                                    INSERT INTO   OSTDEF_CARTONASSIGN(  DELLINESYSID,  LINECODE,  CARTONNO,  CARTONQTY,  DELIVERYNO,  ORDERNO,  PICKCONFSENT,  SSCCNO,  TIEBREAKER) 
                                    VALUES (  @DELLINESYSID,  @LINECODE,  @CARTONNO,  @CARTONQTY,  @DELIVERYNO,  @ORDERNO,  @PICKCONFSENT,  @SSCCNO,  @TIEBREAKER);    ",
                            paramList);
                        
                    }
                }
            }
        }

        /// <summary>
        /// A zero quantity closes the delivery line instead of recording stock. The line is set to
        /// Picked, and its SDSP row in OSTDEF_BCR_COMPLETED_LINES drops it from the open-line
        /// queries used by GetData.
        /// </summary>
        private void InsertPicking(DrateVex.Model.DispatchPickLines v)
        {
            if(v.Qty == 0)
            {
                Adapter.ExecuteNonQuery("update salesdellines set linestatus = 'Picked'  where   SYSUNIQUEID = @id", CreateParameter("@id", v.HeaderId));
                Adapter.ExecuteNonQuery("insert into OSTDEF_BCR_COMPLETED_LINES (id,type) VALUES(@id,'SDSP')", CreateParameter("@id", v.HeaderId));
                return;
            }

            // Each non-zero pick is stored as an Item Code row carrying the scanned unit,
            // warehouse, location and tracking values, linked to the sales line through
            // SALESLINESYSID and to the delivery line through HEADERSYSUNIQUEID.
            var paramList = new DbParameter[]{ 
                            CreateParameter("@ORDERNUMBER"   , v.OrderNumber     ), CreateParameter("@DELIVERYNO"    , v.DeliveryNo  ), 
                            CreateParameter("@CODETYPE"      , "Item Code"       ), CreateParameter("@LINECODE"      , v.ItemCode    ), 
                            CreateParameter("@PICKUNIT"      , v.ItemUnit        ), CreateParameter("@PICKEDQTY"     , v.Qty         ), 
                            CreateParameter("@PICKEDDATE"    , v.PickDate        ), 
                            CreateParameter("@PICKWAREHOUSE" , v.Warehouse       ), 
                            CreateParameter("@PICKLOCATION"  , v.Location        ), 
                            CreateParameter("@SERIALNO"      , v.SerialNo        ), 
                            CreateParameter("@EXPIRYDATE"    , v.ExpiryDate      ), 
                            CreateParameter("@BATCHNO"       , v.BatchNo         ), 
                            CreateParameter("@REVISIONNO"    , v.RevisionNo      ), 
                            CreateParameter("@ITEMGRADE"     , v.ItemGrade       ), 
                            CreateParameter("@ITEMCOLOUR"    , v.ItemColour      ), 
                            CreateParameter("@ITEMSIZE"      , v.ItemSize        ), 
                            CreateParameter("@SALESLINESYSID", v.SalesLineId     ), 
                            CreateParameter("@HEADERSYSUNIQUEID", v.HeaderId     ) 
                            };


            Adapter.ExecuteNonQuery(@"                
                        INSERT INTO SALESDELLINESPICKED
                        (
                            ORDERNUMBER,  DELIVERYNO,  CODETYPE,  LINECODE,  PICKUNIT,  PICKEDQTY,  
                            PICKEDDATE,  PICKWAREHOUSE,  PICKLOCATION,  
                            SERIALNO,  EXPIRYDATE,  BATCHNO,  REVISIONNO,  ITEMGRADE,  ITEMCOLOUR,  ITEMSIZE,  
                            SALESLINESYSID, HEADERSYSUNIQUEID
                        ) 
                        VALUES 
                        (
                            @ORDERNUMBER,  @DELIVERYNO,  @CODETYPE,  @LINECODE,  @PICKUNIT,  @PICKEDQTY,  
                            @PICKEDDATE, @PICKWAREHOUSE,  @PICKLOCATION,  
                            @SERIALNO,  @EXPIRYDATE,  @BATCHNO,  @REVISIONNO,  @ITEMGRADE,  @ITEMCOLOUR,  @ITEMSIZE,  
                            @SALESLINESYSID, @HEADERSYSUNIQUEID
                        )", paramList);                              
        }

        /// <summary>
        /// Logs one uploaded line as it came. QTYONHAND is the item's AvailableQty at logging time,
        /// or 0 when the item is not found or the value is null.
        /// </summary>
        private void AspLogPicking(DrateVex.Model.DispatchPickLines v)
        {
            double qtyOnHand = 0.0;
            ItemMaster master = new ItemMasterAdapter(base.Adapter).Find(v.ItemCode);

            if (master != null && master.AvailableQty != null)
            {
                qtyOnHand = master.AvailableQty.Value;
            }

            // FIRSTENTRY and LASTENTRY both get PickDate. ENTRYTYPE is Manual only for PickEntry
            // "M" and null otherwise; COMPLETED is 1 for a zero quantity, matching the line close
            // done by InsertPicking.
            int result = Adapter.ExecuteNonQuery(@"INSERT INTO OSTDEF_BCR_PICKINGS ( ORDERNO, DELIVERYNO, LINECODE, REQUIREDQTY, PICKEDQTY,  REMAININGQTY,  LINESYSID,  FIRSTENTRY, LASTENTRY,  ENTRYTYPE, QTYONHAND, EMPLOYEE, BCR, CATEGORY, PICKID, COMPLETED) 
                                                      VALUES(@ORDERNO,@DELIVERYNO,@LINECODE,@REQUIREDQTY,@PICKEDQTY, @REMAININGQTY, @LINESYSID, @FIRSTENTRY,@LASTENTRY, @ENTRYTYPE,@QTYONHAND,@EMPLOYEE,@BCR,@CATEGORY,@PICKID,@COMPLETED)",
                CreateParameter("@ORDERNO", v.OrderNumber),
                CreateParameter("@DELIVERYNO", v.DeliveryNo),
                CreateParameter("@LINECODE", v.ItemCode),
                CreateParameter("@REQUIREDQTY", v.RequiredQty),
                CreateParameter("@PICKEDQTY", v.Qty),
                CreateParameter("@REMAININGQTY", v.RemainingQty),
                CreateParameter("@LINESYSID", v.HeaderId),
                CreateParameter("@FIRSTENTRY", v.PickDate),
                CreateParameter("@LASTENTRY", v.PickDate),
                CreateParameter("@ENTRYTYPE", v.PickEntry == "M" ? "Manual" : null),
                CreateParameter("@QTYONHAND", qtyOnHand),
                CreateParameter("@EMPLOYEE", v.Employee),
                CreateParameter("@BCR", v.Bcr),
                CreateParameter("@CATEGORY", v.Category),
                CreateParameter("@PICKID", v.Id),
                CreateParameter("@COMPLETED", (v.Qty == 0d) ? 1 : 0)
                );

            // An insert that reports no affected row is treated as a failure.
            if (result < 1)
            {
                throw new Exception(string.Format("Unable to insert OSTDEF_BCR_PICKINGS record for Item: {0} LineNumber: {1}", v.ItemCode, v.LineNumber));
            }
        }

        /// <summary>
        /// Rewrites each line in sdl, descriptor lines included, so required, remaining and
        /// free-to-pick all equal RequiredQty minus RemainingQty: required 10 with 3 remaining
        /// becomes 7, 7 and 7. Each update is followed by an audit row holding the old and new
        /// values.
        /// </summary>
        private void AdjustDeliveryLinesTable(IEnumerable<DrateVex.Model.SalesDelLines> sdl)
        {
            foreach (DrateVex.Model.SalesDelLines line in sdl)
            {
                // RemainingQty is nullable, and .Value throws InvalidOperationException when it is
                // null.
                var newValue = line.RequiredQty - line.RemainingQty.Value;

                // Matched by SYSUNIQUEID; no updated row raises before the audit insert is
                // attempted.
                int res = Adapter.ExecuteNonQuery("UPDATE SALESDELLINES SET REMAININGQTY = @remaining, REQUIREDQTY = @required, FREETOPICKQTY=@freetopick WHERE SYSUNIQUEID = @id",
                     CreateParameter("@remaining", newValue),
                     CreateParameter("@required", newValue),
                     CreateParameter("@freetopick", newValue),
                     CreateParameter("@id", line.SysUniqueId)
                    );

                if (res < 1)
                {
                    throw new Exception(string.Format("Unable to update AdjustDeliveryLinesTable record for Item: {0} LineNumber: {1}", line.LineCode, line.LineNumber));
                }


                // The description is cut to its first 100 characters, a null one written as empty
                // text; a failed audit insert raises after the update above has already run.
                res = Adapter.ExecuteNonQuery(@" insert into OSTDEF_BCR_DELLINES_UPDATES (
                                DELIVERYNO		 ,
                                LINECODE		 ,
                                LINEDESCRIPTION  ,
                                OLD_REQUIREDQTY  ,
                                NEW_REQUIREDQTY  ,
                                OLD_FREETOPICKQTY,
                                NEW_FREETOPICKQTY,
                                OLD_REMAININGQTY ,
                                NEW_REMAININGQTY ,
                                SALESDELLINESID)
                                VALUES(
                                        @delivery,
                                        @linecode,
                                        @linedesc,      
                                        @old_required,
                                        @new_required,  
                                        @old_freetopick,
                                        @new_freetopick,
                                        @old_remaining, 
                                        @new_remaining, 
                                        @id)"  
                          ,
                      CreateParameter("@delivery", line.DeliveryNo),
                      CreateParameter("@linecode", line.LineCode),
                      CreateParameter("@linedesc", (line.LineDescription??"").Substring(0, Math.Min(100, (line.LineDescription??"").Length))),
                      CreateParameter("@old_required", line.RequiredQty),
                      CreateParameter("@new_required", newValue),
                      CreateParameter("@old_freetopick", line.FreeTopicKQty),
                      CreateParameter("@new_freetopick", newValue),
                      CreateParameter("@old_remaining", line.RemainingQty.Value),
                      CreateParameter("@new_remaining", newValue),
                      CreateParameter("@id", line.SysUniqueId)

                );
                if (res < 1)
                {
                    throw new Exception(string.Format("Unable to insert OSTDEF_BCR_DELLINES_UPDATES log record for Item: {0} LineNumber:{1}", line.LineCode, line.LineNumber));
                }
                
                
            }

        }

        /// <summary>
        /// Stores measured volume and weight on the delivery named by v.OrderNo, each only when its
        /// text is non-empty, so either may be sent alone. double.Parse reads the text with the
        /// current culture and throws FormatException on text it cannot read.
        /// </summary>
        internal void UpdateOrderVolumetricInfo(VolumeInfo v)
        {
            string order;
            int delivery;
            DrateVex.Model.SalesDeliveryHeader.ParseFullOrderName(v.OrderNo, out order, out delivery);
            if (!string.IsNullOrEmpty(v.Volume))
            {
                Adapter.ExecuteNonQuery("update SALESDELIVERYHEADER set ActualVolume = @volume where ORDERNUMBER=@o and DELIVERYNO=@d"
                                    , CreateParameter("@volume", double.Parse(v.Volume))
                                    , CreateParameter("@o", order)
                                    , CreateParameter("@d", delivery)
                                    );
            }
            if (!string.IsNullOrEmpty(v.Weight))
            {
                Adapter.ExecuteNonQuery("update SALESDELIVERYHEADER set ActualWeight = @weight where ORDERNUMBER=@o and DELIVERYNO=@d"
                                    , CreateParameter("@weight", double.Parse(v.Weight))
                                    , CreateParameter("@o", order)
                                    , CreateParameter("@d", delivery)
                                    );
            }
        }

        #region Scanner Updates
        /// <summary>
        /// Sets the "17-Picked by Scanners" field to True, then fills "18-Pick Users" with each
        /// distinct employee and category pair from the delivery's pick log.
        /// </summary>
        private void UpdatePickedByAdditionalFieldsValrotor(int delivery, string order)
        {
            UpdateAdditionalField("17-Picked by Scanners", "True", delivery, order);
            var r = Adapter.ExecuteReader(
                " select distinct EMPLOYEE  ,CATEGORY from OSTDEF_BCR_PICKINGS where  DELIVERYNO = @d  AND ORDERNO = @o",
                CreateParameter("@d", delivery),
                CreateParameter("@o", order)
            );

            // Pairs are joined as EMPLOYEE:CATEGORY with commas between them, e.g.
            // E1:FROZEN,E2:<<DEFAULT>>; UpdateAdditionalField keeps only the first 30 characters.
            string info = "";
            while (r.Read())
            {
                if (info != "") info += ",";
                info += r["EMPLOYEE"] + ":" + r["CATEGORY"];
            }
            // The reader is closed before the next query runs through Adapter.
            r.Close();
            UpdateAdditionalField("18-Pick Users", info, delivery, order);

        }

        /// <summary>
        /// Resolves the caption to the header column assigned to it and writes value there; nothing
        /// happens when no column is assigned. The column name goes into the SQL text through
        /// string.Format, where a parameter cannot stand, so it is used only when it matches the
        /// plain identifier pattern; any other text is skipped silently.
        /// </summary>
        private void UpdateAdditionalField(string fieldName, string value, int delivery, string order)
        {
            string column = GetAdditionalFieldName(fieldName);
            if (string.IsNullOrEmpty(column)) return;
            if (!System.Text.RegularExpressions.Regex.IsMatch(column, "^[A-Za-z_][A-Za-z0-9_$]*$")) return;

            // The value is cut to 30 characters, so a 45-character user list keeps only its first
            // 30.
            Adapter.ExecuteNonQuery(
                string.Format(
                @"update SALESDELIVERYHEADER set {0} = @v where ORDERNUMBER=@o and DELIVERYNO=@d", 
                column),
                   CreateParameter("@v", value.Substring(0, Math.Min(value.Length, 30)))
                , CreateParameter("@o", order)
                , CreateParameter("@d", delivery)
             );
        }

        /// <summary>
        /// Returns FIELDASSIGNEDTO from the first Sales Deliveries row with this caption, or empty
        /// text when the reader is closed or yields no row.
        /// </summary>
        private string GetAdditionalFieldName(string fieldCaption)
        {
            IDataReader reader = Adapter.ExecuteReader(
                @"select FIELDASSIGNEDTO from ADDITIONALFIELDS where MODULENAME ='Sales Deliveries' AND ADDFIELDCAPTION = @i ",
                CreateParameter("@i", fieldCaption)
            );
            string column = "";
            if (!reader.IsClosed)
            {
                if (reader.Read())
                    column = reader["FIELDASSIGNEDTO"].ToString();
            }
            reader.Close();

            return column;
        }
        #endregion
        #endregion

        

    }
}
