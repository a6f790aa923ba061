/*
 * Exports every open purchase order that has open 'Item Code' lines, with its lines, allocations
 * and items, plus all locations and item references, into a new temporary SQLite file returned as
 * bytes. ProcessPickings takes such a file back, reads the picked receival lines for one order and
 * hands them to UserReceivedLinesHelper. The helper groups the lines by order and line number,
 * then writes them into the main database. For each order it creates a receipt, sets each line's
 * received quantity and allocations, and marks the receipt 'Updated'.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using DrateVex.Model;
using DrateVex.DbAdapter;
using OpenNETCF.ORM;

namespace DrateVex.ModelAdapter
{
    /// <summary>
    /// Every query runs through the shared Adapter from BaseAdapter, and the temporary SQLite
    /// stores exist only within a single call.
    /// </summary>
    internal class ReceiveAdapter : BaseAdapter
    {
        internal ReceiveAdapter(IDbAdapter a)
            : base(a)
        {
        }

        /// <summary>
        ///     purchases
        /// </summary>
        internal PurchaseHeader[] GetOpenPurchaseOrders()
        {
            // Keeps headers with status 'Open' or 'Receipts' that have at least one open line of
            // code type 'Item Code'. A header whose open lines are all of another code type is
            // left out.
            return Adapter.PopulateWithCondition<PurchaseHeader>(@"
                        (PurchaseHeader.OrderStatus='Open' or PurchaseHeader.OrderStatus = 'Receipts')  AND 
                        (       select count(*) from PurchaseLines where PurchaseLines.LineStatus = 'Open' AND 
                                PurchaseLines.OrderNumber = PurchaseHeader.OrderNumber AND PurchaseLines.CodeType = 'Item Code') 
                            > 0
            ");
        }

        internal ItemMaster[] GetItemsForOpenPurchaseOrders()
        {
            // Selects items whose code appears as LINECODE on an open 'Item Code' line of an
            // 'Open' or 'Receipts' order. An item used on several such lines is returned once,
            // because it is matched through IN.
            return Adapter.PopulateWithCondition<ItemMaster>(@"
                ItemCode in(

                select distinct LINECODE
                from PurchaseLines
                where 
                PurchaseLines.LineStatus = 'Open' AND  PurchaseLines.CodeType = 'Item Code'
                AND 
                PurchaseLines.OrderNumber in 
                (Select OrderNumber FROM PurchaseHeader where PurchaseHeader.OrderStatus='Open' or PurchaseHeader.OrderStatus = 'Receipts')
                ) 
            ");
        }

        internal PurchaseLines[] GetPurchaseLinesForOpenPurchaseOrders()
        {
            // Uses the same line and header filter as the item and allocation queries, so the
            // exported lines, items and allocations all describe one set of lines.
            return Adapter.PopulateWithCondition<PurchaseLines>(@"
                PurchaseLines.LineStatus = 'Open' AND  
                PurchaseLines.CodeType = 'Item Code' AND 
                PurchaseLines.OrderNumber in 
                (Select OrderNumber FROM PurchaseHeader where PurchaseHeader.OrderStatus='Open' or PurchaseHeader.OrderStatus = 'Receipts')
            ");
        }

        internal PurchaseAllocations[] GetPurchaseAllocationsForOpenPurchaseOrders()
        {
            // Allocations are tied to their purchase line by HEADERSYSUNIQUEID, which matches the
            // SYSUNIQUEID of the selected open lines.
            return Adapter.PopulateWithCondition<PurchaseAllocations>(@"
                HEADERSYSUNIQUEID in
                (select SYSUNIQUEID
                from PurchaseLines
                where 
                PurchaseLines.LineStatus = 'Open' AND  PurchaseLines.CodeType = 'Item Code'
                AND 
                PurchaseLines.OrderNumber in 
                (Select OrderNumber FROM PurchaseHeader where PurchaseHeader.OrderStatus='Open' or PurchaseHeader.OrderStatus = 'Receipts')
                )
               ");
        }

        internal byte[] GetData()
        {
            Logger.Debug( "GetOpenPurchaseOrdersData");
            // A new GUID gives each call its own file in the temp folder with a .tmp extension, so
            // concurrent exports do not share a file.
            string file = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Guid.NewGuid().ToString(), ".tmp"));
            // All four reads run against the main database before the SQLite file exists.
            PurchaseHeader[] openPurchases = GetOpenPurchaseOrders();
            ItemMaster[] items = GetItemsForOpenPurchaseOrders();
            PurchaseLines[] lines = GetPurchaseLinesForOpenPurchaseOrders();
            PurchaseAllocations[] allocations = GetPurchaseAllocationsForOpenPurchaseOrders();
            Logger.Debug( "Creating database");
            // Any file already at that path is removed, so GetStore starts from an empty database.
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            SQLiteDataStore store = GetStore(file);
            // All inserts, including the item references, run in one transaction that is committed
            // before the store is disposed.
            store.BeginTransaction();
            Logger.Debug( "Insert purchases");
            store.BulkInsert(openPurchases);
            Logger.Debug( "Insert items");
            store.BulkInsert(items);
            Logger.Debug( "Insert lines");
            store.BulkInsert(lines);
            Logger.Debug( "Insert allocations");
            store.BulkInsert(allocations);
            Logger.Debug( "Insert locations");
            // Locations are not filtered by order: the whole list from LocationAdapter.Get is
            // copied.
            store.BulkInsert(new LocationAdapter(Adapter).Get());
            Logger.Debug( "Insert item references");
            // Writes into the same store inside the open transaction, using the items already
            // exported.
            new ItemMasterAdapter(Adapter).FillItemReferences(store, items, false);
            store.Commit();
            // The store is disposed before its file is read back as bytes and deleted.
            store.Dispose();

            byte[] data = Adapter.GetBytesFromFile(file);
            File.Delete(file);
            return data;
        }

        internal void ProcessPickings(string po, byte[] data)
        {
            // The received bytes are written to their own uniquely named temp file, so the ORM can
            // open them as a database.
            string file = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Guid.NewGuid().ToString(), ".tmp"));
            File.WriteAllBytes(file, data);
            var work = new SQLiteDataStore(file) { ConnectionBehavior = ConnectionBehavior.Persistent };
            // Registers the entity types from this assembly, then creates or updates their tables
            // in the received file before any reading.
            work.DiscoverTypes(Assembly.GetExecutingAssembly());
            work.CreateOrUpdateStore();
            // Only rows whose OrderNumber equals po are read, so other orders in the file are
            // ignored. ToArray builds the array before the store is disposed.
            ReceivalPickLines[] newLines = work.Select<ReceivalPickLines>("OrderNumber", po, false).ToArray();
            work.Dispose();

            // This instance supplies only the adapter. ProcessReceivals builds a second instance
            // with the grouping constructor.
            var helper = new UserReceivedLinesHelper(Adapter);
            helper.ProcessReceivals(newLines);
            File.Delete(file);
        }

        /// <summary>
        /// Turns a flat list of picked receival lines into orders and line numbers, then writes
        /// receipts, received quantities and allocations.
        /// </summary>
        internal class UserReceivedLinesHelper : BaseAdapter
        {
            /// <summary>
            /// Keyed by order number. Only the grouping constructor fills it, so it stays empty for
            /// an instance made with the adapter-only constructor.
            /// </summary>
            private readonly Dictionary<string, Order> _orders = new Dictionary<string, Order>();

            internal UserReceivedLinesHelper(IDbAdapter a)
                : base(a)
            {
            }

            internal Order[] Orders
            {
                get { return _orders.Values.ToArray(); }
            }

            internal UserReceivedLinesHelper(IEnumerable<ReceivalPickLines> lines, IDbAdapter a) : base(a)
            {
                // group by orders and load records
                foreach (ReceivalPickLines line in lines)
                {
                    if (!_orders.ContainsKey(line.OrderNumber))
                    {
                        _orders[line.OrderNumber] = new Order(line.OrderNumber);
                    }
                    _orders[line.OrderNumber].Add(line);
                }
            }

            /// <summary>
            /// The parsed instance is used only for grouping, and all database calls go through
            /// this instance's adapter. Empty input creates no receipt.
            /// </summary>
            internal void ProcessReceivals(IEnumerable<ReceivalPickLines> lines)
            {
                var parsed = new UserReceivedLinesHelper(lines, Adapter);
                foreach (Order order in parsed.Orders)
                {

                    // Each order gets its own receipt. The receipt stays 'InProgress' while its
                    // lines are updated, and CloseReceipt runs only after the last line, so the
                    // next order's lookup cannot find it.
                    int receiptNumber = CreateNewReceipt(order);
                    foreach (LineNumber line in order.LineNumbers)
                    {
                        UpdateReceivedQuantities(receiptNumber, line);
                    }
                    CloseReceipt(receiptNumber);
                }
            }

            /// <summary>
            /// Changing the status to 'Updated' removes the receipt from the 'InProgress' lookup in
            /// CreateNewReceipt.
            /// </summary>
            private void CloseReceipt(int receiptNumber)
            {
                Adapter.ExecuteNonQuery(@"UPDATE PURCHASERECEIPTS set RECEIPTSTATUS = 'Updated' where RECEIPTNUMBER = @val",
                                        CreateParameter("@val", receiptNumber));
            }

            /// <summary>
            /// Copies the order number and supplier from the PURCHASEHEADER row. If no header
            /// matches, the insert adds nothing.
            /// </summary>
            private int CreateNewReceipt(Order order)
            {
                string insertCommand = @"
                              INSERT INTO PURCHASERECEIPTS
                              ( ORDERNUMBER, SUPPLIER ) 
                              select ORDERNUMBER, SUPPLIER FROM PURCHASEHEADER where ORDERNUMBER = @order
                            ";
                Adapter.ExecuteNonQuery(insertCommand, CreateParameter("@order", order.OrderNumber));

                string selectParmcommand = @"select max(RECEIPTNUMBER) FROM PURCHASERECEIPTS 
                               where ORDERNUMBER = @order and RECEIPTSTATUS ='InProgress'";
                // The receipt just inserted is found by order number and status 'InProgress'
                // rather than by a returned key; it has the highest number, so an older receipt
                // left 'InProgress' for the same order is passed over. CloseReceipt sets the
                // status to 'Updated', which takes the receipt out of this lookup before the next
                // order is handled.
                return (int)Adapter.ExecuteScallar(selectParmcommand, CreateParameter("@order", order.OrderNumber));
            }

            /// <summary>
            /// RECEIPTQTY is set to the total of all records for the line; records of 3 and 2 give
            /// 5. Rows of PURCHASERECEIPTLINES are only updated here, never inserted, so the
            /// receipt number and line number must already have a row.
            /// </summary>
            private void UpdateReceivedQuantities(int receiptNumber, LineNumber line)
            {
                Adapter.ExecuteNonQuery(@"Update PURCHASERECEIPTLINES SET RECEIPTQTY=@receivedQty 
                                        WHERE 
                                            RECEIPTNUMBER = @receiptNumber AND
                                            LINENUMBER = @lineNumber
                                ", CreateParameter("@receivedQty", line.Qty),
                                        CreateParameter("@receiptNumber", receiptNumber),
                                        CreateParameter("@lineNumber", line.Number));

                // The allocations are loaded and rewritten after the line total is stored, and
                // line.Qty is read before MergeLines changes the records' quantities.
                PurchaseReceiptAllocations[] currentAllocations = LoadReceiptLineAllocations(receiptNumber, line);
                ProcessAllocations(currentAllocations, line);
            }

            /// <summary>
            /// lines shoul contain all quantities in the lines
            /// </summary>
            private IEnumerable<ReceivalPickLines> MergeLines(IEnumerable<ReceivalPickLines> newLines)
            {
                // Each record is compared with the records already kept, and a match adds its
                // quantity to the kept record. This changes the Qty of an object also held by the
                // LineNumber, so LineNumber.Qty read after merging would count merged quantities
                // twice. For example, A=3 and B=2 become A=5, and the sum would read 7.
                var merged = new List<ReceivalPickLines>();
                foreach (ReceivalPickLines line in newLines)
                {
                    bool found = false;
                    foreach (ReceivalPickLines kept in merged)
                    {
                        if (kept.IsTheSame(line))
                        {
                            kept.Qty += line.Qty;
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        merged.Add(line);
                    }
                }
                return merged.ToArray();
            }

            /// <summary>
            /// A SysUniqueId other than zero means an existing allocation row, which is updated by
            /// its id. Zero means an allocation built in ProcessAllocations, which is inserted
            /// under the receipt line's HEADERSYSUNIQUEID.
            /// </summary>
            private void UpdateReceiptLineAllocations(PurchaseReceiptAllocations newAllocations)
            {
                if (Math.Abs(newAllocations.SysUniqueId - 0) > .000001)
                {
                    Adapter.ExecuteNonQuery(
                        @"
                                UPDATE  PURCHASERECEIPTALLOCATIONS  SET 
                                  RECEIPTQTY = @RECEIPTQTY,
                                  RECEIPTWAREHOUSE = @RECEIPTWAREHOUSE,
                                  RECEIPTLOCATION = @RECEIPTLOCATION,
                                  SERIALNO = @SERIALNO,
                                  EXPIRYDATE = @EXPIRYDATE,
                                  BATCHNO = @BATCHNO,
                                  REVISIONNO = @REVISIONNO,
                                  ITEMGRADE = @ITEMGRADE,
                                  ITEMCOLOUR = @ITEMCOLOUR,
                                  ITEMSIZE = @ITEMSIZE
                                WHERE 
                                    SYSUNIQUEID =@ID ",
                        CreateParameter("@RECEIPTQTY", newAllocations.ReceiptQty),
                        CreateParameter("@RECEIPTWAREHOUSE", newAllocations.ReceiptWarehouse),
                        CreateParameter("@RECEIPTLOCATION", newAllocations.ReceiptLocation),
                        CreateParameter("@SERIALNO", newAllocations.SerialNo),
                        CreateParameter("@EXPIRYDATE", newAllocations.ExpiryDate),
                        CreateParameter("@BATCHNO", newAllocations.BatchNo),
                        CreateParameter("@REVISIONNO", newAllocations.RevisionNo),
                        CreateParameter("@ITEMGRADE", newAllocations.ItemGrade),
                        CreateParameter("@ITEMCOLOUR", newAllocations.ItemColour),
                        CreateParameter("@ITEMSIZE", newAllocations.ItemSize),
                        CreateParameter("@ID", newAllocations.SysUniqueId)
                        );
                }
                else
                {
                    // -- insert new
                    Adapter.ExecuteNonQuery(@"
                            INSERT INTO 
                              PURCHASERECEIPTALLOCATIONS
                                   ( RECEIPTNUMBER, ORDERNUMBER, CODETYPE, LINECODE, ALLOCATIONTYPE, RECEIPTQTY, RECEIPTWAREHOUSE, RECEIPTLOCATION, SERIALNO, EXPIRYDATE, BATCHNO, REVISIONNO, ITEMGRADE, ITEMCOLOUR, ITEMSIZE, HEADERSYSUNIQUEID) 
                            VALUES (@RECEIPTNUMBER,@ORDERNUMBER,@CODETYPE,@LINECODE,@ALLOCATIONTYPE,@RECEIPTQTY,@RECEIPTWAREHOUSE,@RECEIPTLOCATION,@SERIALNO,@EXPIRYDATE,@BATCHNO,@REVISIONNO,@ITEMGRADE,@ITEMCOLOUR,@ITEMSIZE,@HEADERSYSUNIQUEID)
                     ",
                        CreateParameter("@RECEIPTNUMBER", newAllocations.ReceiptNumber),
                        CreateParameter("@ORDERNUMBER", newAllocations.OrderNumber),
                        CreateParameter("@CODETYPE", newAllocations.CodeType),
                        CreateParameter("@LINECODE", newAllocations.LineCode),
                        CreateParameter("@ALLOCATIONTYPE", newAllocations.AllocationType),
                        CreateParameter("@RECEIPTQTY", newAllocations.ReceiptQty),
                        CreateParameter("@RECEIPTWAREHOUSE", newAllocations.ReceiptWarehouse),
                        CreateParameter("@RECEIPTLOCATION", newAllocations.ReceiptLocation),
                        CreateParameter("@SERIALNO", newAllocations.SerialNo),
                        CreateParameter("@EXPIRYDATE", newAllocations.ExpiryDate),
                        CreateParameter("@BATCHNO", newAllocations.BatchNo),
                        CreateParameter("@REVISIONNO", newAllocations.RevisionNo),
                        CreateParameter("@ITEMGRADE", newAllocations.ItemGrade),
                        CreateParameter("@ITEMCOLOUR", newAllocations.ItemColour),
                        CreateParameter("@ITEMSIZE", newAllocations.ItemSize),
                        CreateParameter("@HEADERSYSUNIQUEID", newAllocations.HeaderSysUniqueId)
                        );
                }
            }

            /// <summary>
            /// The subquery finds the receipt line's SYSUNIQUEID for this receipt and line number.
            /// Allocations are then matched on that value through '='.
            /// </summary>
            private PurchaseReceiptAllocations[] LoadReceiptLineAllocations(int receiptNumber, LineNumber line)
            {
                var parms = new[]
                                {
                                    CreateParameter("@r", receiptNumber), CreateParameter("@n", line.Number)
                                };
                return Adapter.PopulateWithCondition<PurchaseReceiptAllocations>(
                "HEADERSYSUNIQUEID=(select PurchaseReceiptLines.SYSUNIQUEID from PurchaseReceiptLines where PurchaseReceiptLines.ReceiptNumber= @r AND PurchaseReceiptLines.LineNumber =@n)",
                                 parms);
            }

            /// <summary>
            /// Pairs merged records with existing allocations by position. With 2 existing
            /// allocations and 3 merged records, the first two are updated and a third is inserted.
            /// Existing allocations beyond the merged count are left unchanged. A new allocation
            /// copies its keys from currentAllocations[0], so at least one existing allocation is
            /// needed.
            /// </summary>
            private void ProcessAllocations(PurchaseReceiptAllocations[] currentAllocations, LineNumber line)
            {
                int i = 0;
                foreach (ReceivalPickLines item in MergeLines(line.Records))
                {
                    // Called for each record's location before that location is stored as the
                    // allocation's ReceiptLocation.
                    new LocationAdapter(Adapter).CheckAndCreatePalletLocation(item.Location);
                    PurchaseReceiptAllocations allocation;
                    if (i >= currentAllocations.Length)
                    {
                        allocation = new PurchaseReceiptAllocations
                                         {
                                             OrderNumber = currentAllocations[0].OrderNumber,
                                             CodeType = "Item Code",
                                             AllocationType = "Inventory",
                                             ReceiptNumber = currentAllocations[0].ReceiptNumber,
                                             LineCode = currentAllocations[0].LineCode,
                                             HeaderSysUniqueId = currentAllocations[0].HeaderSysUniqueId
                                         };
                    }
                    else
                    {
                        allocation = currentAllocations[i];
                    }
                    allocation.ReceiptQty = item.Qty;
                    allocation.BatchNo = item.BatchNo;
                    allocation.ExpiryDate = item.ExpiryDate;
                    allocation.ItemColour = item.ItemColour;
                    allocation.ItemGrade = item.ItemGrade;
                    allocation.ItemSize = item.ItemSize;
                    allocation.ReceiptLocation = item.Location;
                    allocation.ReceiptWarehouse = item.Warehouse;
                    allocation.RevisionNo = item.RevisionNo;
                    allocation.SerialNo = item.SerialNo;

                    // The counter is increased for every record, so it tracks which existing
                    // allocation the next record takes over.
                    i++;

                    UpdateReceiptLineAllocations(allocation);
                }
            }

            /// <summary>
            /// Holds one order's picked lines, keyed by line number, so that several scans of the
            /// same line end up in one LineNumber.
            /// </summary>
            internal class Order
            {
                private readonly Dictionary<int, LineNumber> _lines = new Dictionary<int, LineNumber>();

                internal Order(string orderNumber)
                {
                    OrderNumber = orderNumber;
                }

                internal string OrderNumber { get; private set; }

                internal LineNumber[] LineNumbers
                {
                    get { return _lines.Values.ToArray(); }
                }

                internal void Add(ReceivalPickLines line)
                {
                    if (!_lines.ContainsKey(line.LineNumber))
                    {
                        _lines[line.LineNumber] = new LineNumber();
                    }
                    _lines[line.LineNumber].Add(line);
                }
            }

            /// <summary>
            /// Each instance is created in Order.Add and receives a record straight away, so
            /// Records is never empty when Number is read.
            /// </summary>
            internal class LineNumber
            {
                private readonly List<ReceivalPickLines> _lines = new List<ReceivalPickLines>();

                internal ReceivalPickLines[] Records
                {
                    get { return _lines.ToArray(); }
                }

                internal int Number
                {
                    // Every record in the list shares this line number, because Order.Add groups
                    // them on it.
                    get { return Records[0].LineNumber; }
                }

                internal void Add(ReceivalPickLines line)
                {
                    _lines.Add(line);
                }

                internal double Qty
                {
                    get
                    {
                        // Sums the current Qty of the records. Read before MergeLines, this is the
                        // line's total received quantity.
                        return _lines.Select(a => a.Qty).Sum();
                    }
                }
            }
        }
    }
}
